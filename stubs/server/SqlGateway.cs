// Part of the stand-in for the PHP server (see Program.cs): Index.php, the SQL gateway that
// src/MySql/MySqlHandler.cs talks to, and CheckAuthentification.php. The SQL text is built from
// the form fields exactly as the client sends them and run on MariaDB.
//
// Answers (read by MySqlHandler.CheckResponse and DataManager):
//   Select        rows "f|f|f" joined by ";" (NULL is an empty field); no row: empty body
//   Insert        the new id (LAST_INSERT_ID, the first id of a multi-row insert)
//   Update, Delete, Create, Drop: "ok"
//   a failing single request: HTTP 500 with the error message
//   Multi         one segment per sub-request, joined by "#": rows as above, "no error" for a
//                 select without rows, the id or "ok" for the others, "<message>~error" on error

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using MySqlConnector;

namespace VrEditor.Server
{
    public class SqlGateway
    {
        #region Constants

        private const string ROW_SEPARATOR = ";";
        private const string FIELD_SEPARATOR = "|";
        private const string REQUEST_SEPARATOR = "#";
        private const string ERROR_MARK = "~error";
        private const string NO_ROW = "no error";
        private const string DONE = "ok";

        // The client quotes every value with double quotes, escapes with backslashes and writes
        // "||" for OR: none of STRICT_*, ANSI_QUOTES, PIPES_AS_CONCAT, NO_BACKSLASH_ESCAPES.
        private const string SESSION_SETUP = "SET SESSION sql_mode = ''";

        private const string AUTH_QUERY =
            "SELECT `id`, `display_name`, `user_nicename`, `user_login`, `user_pass`, `user_email`, `user_status`, `user_url` " +
            "FROM `user` WHERE `user_login` = @login AND `user_pass` = SHA2(@pwd, 256) LIMIT 1";

        #endregion

        #region Fields

        private readonly string mConnectionString;

        #endregion

        #region Types

        /// <summary>
        /// One request as the form gives it.
        /// </summary>
        private class SqlRequest
        {
            public string Kind;
            public string Columns;
            public string Tables;
            public string Values;
            public string Condition;
            public string Custom;
        }

        /// <summary>
        /// What one statement gave: rows (when it returned a result set) or the last insert id.
        /// </summary>
        private class SqlResult
        {
            public bool HasResultSet;
            public List<string> Rows = new List<string>();
            public long LastInsertId;
        }

        #endregion

        #region Construction

        public SqlGateway(string connectionString)
        {
            MySqlConnectionStringBuilder builder = new MySqlConnectionStringBuilder(connectionString);
            // zero dates read as DateTime.MinValue instead of throwing
            builder.ConvertZeroDateTime = true;
            // TINYINT columns come back as numbers ("0"/"1"), as PHP prints them
            builder.TreatTinyAsBoolean = false;
            // values the client wrote may contain "@": never read them as parameters
            builder.AllowUserVariables = true;
            mConnectionString = builder.ConnectionString;
        }

        #endregion

        #region Index.php

        public Reply HandleIndex(FormData form, out string detail)
        {
            string kind = form.Get("Request") ?? "";
            detail = kind;

            if (kind.Equals("Multi", StringComparison.OrdinalIgnoreCase))
            {
                return HandleMulti(form, out detail);
            }

            SqlRequest request = new SqlRequest();
            request.Kind = kind;
            request.Columns = form.Get("Columns");
            request.Tables = form.Get("Table") ?? form.Get("Tables");
            request.Values = form.Get("Values");
            request.Condition = form.Get("Condition");
            request.Custom = form.Get("CustomRequest");

            string sql;
            try
            {
                sql = BuildSql(request);
            }
            catch (ArgumentException e)
            {
                detail += " " + e.Message;
                return Reply.Text(400, e.Message);
            }

            try
            {
                using (MySqlConnection connection = Open())
                {
                    SqlResult result = Execute(connection, sql);
                    detail += " " + Describe(request.Kind, result);
                    return Reply.Text(200, FormatSingle(request.Kind, result));
                }
            }
            catch (MySqlException e)
            {
                detail += " error: " + e.Message + " | " + sql;
                return Reply.Text(500, e.Message);
            }
        }

        /// <summary>
        /// Sub-requests Request0, Request1... until one is missing; each runs on its own and
        /// gives one segment, so an error in one does not stop the others.
        /// </summary>
        private Reply HandleMulti(FormData form, out string detail)
        {
            List<string> segments = new List<string>();
            StringBuilder kinds = new StringBuilder();

            using (MySqlConnection connection = Open())
            {
                for (int i = 0; form.Has("Request" + i); i++)
                {
                    SqlRequest request = new SqlRequest();
                    request.Kind = form.Get("Request" + i);
                    request.Columns = form.Get("Columns" + i);
                    request.Tables = form.Get("Tables" + i) ?? form.Get("Table" + i);
                    request.Values = form.Get("Values" + i);
                    request.Condition = form.Get("Condition" + i);
                    request.Custom = form.Get("CustomRequest" + i);

                    string sql = null;
                    try
                    {
                        sql = BuildSql(request);
                        SqlResult result = Execute(connection, sql);
                        segments.Add(FormatMultiSegment(request.Kind, result));
                        kinds.Append(' ').Append(request.Kind).Append('(').Append(Describe(request.Kind, result)).Append(')');
                    }
                    catch (Exception e) when (e is MySqlException || e is ArgumentException)
                    {
                        segments.Add(CleanMessage(e.Message) + ERROR_MARK);
                        kinds.Append(' ').Append(request.Kind).Append("(error: ").Append(e.Message).Append(" | ").Append(sql).Append(')');
                    }
                }
            }

            detail = "Multi x" + segments.Count + kinds.ToString();
            return Reply.Text(200, string.Join(REQUEST_SEPARATOR, segments));
        }

        /// <summary>
        /// The SQL text of a request, built from its fields as the PHP gateway does.
        /// </summary>
        private static string BuildSql(SqlRequest request)
        {
            string kind = request.Kind ?? "";
            string where = string.IsNullOrWhiteSpace(request.Condition) ? "" : " WHERE " + request.Condition;

            if (kind.Equals("Custom", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(request.Custom))
                {
                    throw new ArgumentException("empty custom request");
                }
                return request.Custom;
            }

            if (string.IsNullOrWhiteSpace(request.Tables))
            {
                throw new ArgumentException("no table");
            }

            switch (kind.ToLowerInvariant())
            {
                case "select":
                    string columns = string.IsNullOrWhiteSpace(request.Columns) ? "*" : request.Columns;
                    return "SELECT " + columns + " FROM " + request.Tables + where;
                case "insert":
                    if (string.IsNullOrWhiteSpace(request.Values))
                    {
                        throw new ArgumentException("no values");
                    }
                    return "INSERT INTO " + request.Tables + " " + (request.Columns ?? "") + " VALUES " + request.Values;
                case "update":
                    if (string.IsNullOrWhiteSpace(request.Values))
                    {
                        throw new ArgumentException("no values");
                    }
                    return "UPDATE " + request.Tables + " SET " + request.Values + where;
                case "delete":
                    return "DELETE FROM " + request.Tables + where;
                case "create":
                    return "CREATE TABLE " + request.Tables + " (" + request.Columns + ")";
                case "drop":
                    return "DROP TABLE " + request.Tables;
                default:
                    throw new ArgumentException("unknown request '" + kind + "'");
            }
        }

        private static string FormatSingle(string kind, SqlResult result)
        {
            if (result.HasResultSet)
            {
                return string.Join(ROW_SEPARATOR, result.Rows);
            }
            if (kind.Equals("Insert", StringComparison.OrdinalIgnoreCase))
            {
                return result.LastInsertId.ToString(CultureInfo.InvariantCulture);
            }
            if (kind.Equals("Custom", StringComparison.OrdinalIgnoreCase))
            {
                // read as a list of rows: no rows
                return "";
            }
            return DONE;
        }

        private static string FormatMultiSegment(string kind, SqlResult result)
        {
            if (result.HasResultSet)
            {
                return result.Rows.Count == 0 ? NO_ROW : string.Join(ROW_SEPARATOR, result.Rows);
            }
            if (kind.Equals("Insert", StringComparison.OrdinalIgnoreCase))
            {
                return result.LastInsertId.ToString(CultureInfo.InvariantCulture);
            }
            return DONE;
        }

        private static string Describe(string kind, SqlResult result)
        {
            if (result.HasResultSet)
            {
                return result.Rows.Count + " rows";
            }
            if (kind.Equals("Insert", StringComparison.OrdinalIgnoreCase))
            {
                return "id " + result.LastInsertId;
            }
            return DONE;
        }

        /// <summary>
        /// An error message that survives the client's splitting on '#', ';' and '~'.
        /// </summary>
        private static string CleanMessage(string message)
        {
            StringBuilder clean = new StringBuilder();
            foreach (char c in message ?? "")
            {
                clean.Append(c == '#' || c == ';' || c == '~' || c == '|' || c == '\r' || c == '\n' ? ' ' : c);
            }
            string text = clean.ToString().Trim();
            return text.Length == 0 ? "sql error" : text;
        }

        #endregion

        #region CheckAuthentification.php

        /// <summary>
        /// Login and Pwd checked with a parameterised query. Right: 200 and the user row
        /// (id|display_name|user_nicename|user_login|user_pass|user_email|user_status|user_url);
        /// wrong or missing: 401.
        /// </summary>
        public Reply HandleAuthentification(FormData form, out string detail)
        {
            string login = form.Get("Login");
            string pwd = form.Get("Pwd");
            detail = "login=" + login;
            if (string.IsNullOrEmpty(login) || pwd == null)
            {
                detail += " refused";
                return Reply.Text(401, "wrong login or password");
            }

            using (MySqlConnection connection = Open())
            using (MySqlCommand command = new MySqlCommand(AUTH_QUERY, connection))
            {
                command.Parameters.AddWithValue("@login", login);
                command.Parameters.AddWithValue("@pwd", pwd);
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        detail += " ok";
                        return Reply.Text(200, ReadRow(reader));
                    }
                }
            }
            detail += " refused";
            return Reply.Text(401, "wrong login or password");
        }

        #endregion

        #region Database

        private MySqlConnection Open()
        {
            MySqlConnection connection = new MySqlConnection(mConnectionString);
            connection.Open();
            using (MySqlCommand command = new MySqlCommand(SESSION_SETUP, connection))
            {
                command.ExecuteNonQuery();
            }
            return connection;
        }

        private static SqlResult Execute(MySqlConnection connection, string sql)
        {
            SqlResult result = new SqlResult();
            using (MySqlCommand command = new MySqlCommand(sql, connection))
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                if (reader.FieldCount > 0)
                {
                    result.HasResultSet = true;
                    while (reader.Read())
                    {
                        result.Rows.Add(ReadRow(reader));
                    }
                }
                reader.Close();
                result.LastInsertId = command.LastInsertedId;
            }
            return result;
        }

        private static string ReadRow(MySqlDataReader reader)
        {
            string[] fields = new string[reader.FieldCount];
            for (int i = 0; i < fields.Length; i++)
            {
                fields[i] = FormatValue(reader.GetValue(i));
            }
            return string.Join(FIELD_SEPARATOR, fields);
        }

        /// <summary>
        /// A value as PHP would print it: NULL empty, dates "yyyy-MM-dd HH:mm:ss" (with ".fff" when
        /// there are milliseconds), numbers in the invariant culture.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null || value is DBNull)
            {
                return "";
            }
            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                string format = date.Ticks % TimeSpan.TicksPerSecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff";
                return date.ToString(format, CultureInfo.InvariantCulture);
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (value is byte[])
            {
                return Encoding.UTF8.GetString((byte[])value);
            }
            if (value is float)
            {
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            IFormattable formattable = value as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }
            return value.ToString();
        }

        #endregion
    }
}
