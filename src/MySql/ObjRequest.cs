/*
 * Request carries the parts of one SQL operation: its kind, columns, tables, values, condition or
 * raw query text, each left null unless given. Response pairs a reply string with an error flag
 * and, when the reply was split, the list of its pieces. GetListResult turns either form of reply
 * into a list.
 */
using DataSql;
using System.Collections.Generic;

namespace MySql
{
    public class Request
    {
        public MySqlData.eFctParameters FctParameter;
        public List<string> Columns;
        public List<string> Tables;
        public List<string> Values;
        public string Condition;
        public string CustomRequest;

        /// <summary>
        /// Each optional argument defaults to null, so callers pass only the parts their operation
        /// needs.
        /// </summary>
        public Request(MySqlData.eFctParameters fctparameter, List<string> columns = null, List<string> tables = null, List<string> values = null, string condition = null, string customResquest = null)
        {
            FctParameter = fctparameter;
            Columns = columns;
            Tables = tables;
            Values = values;
            Condition = condition;
            CustomRequest = customResquest;
        }

        /// <summary>
        /// The parameterless form builds a SELECT with no columns, tables, values, condition or
        /// query text.
        /// </summary>
        public Request()
        {
            FctParameter = MySqlData.eFctParameters.SELECT;
            Columns = null;
            Tables = null;
            Values = null;
            Condition = null;
            CustomRequest = null;
        }
    }

    public class Response
    {
        public bool Error;
        public string StringResult;
        public List<string> ListStringRestult;

        /// <summary>
        /// For an unsplit reply the list stays null, so GetListResult falls back to StringResult.
        /// </summary>
        public Response(string response, bool error)
        {
            Error = error;
            StringResult = response;
            ListStringRestult = null;
        }

        public Response(string response, List<string> splitresponse, bool error)
        {
            Error = error;
            StringResult = response;
            ListStringRestult = splitresponse;
        }

        public string GetResult()
        {
            return StringResult;
        }
        /// <summary>
        /// Returns the split list when it is set. Otherwise a reply of exactly "no error" gives an
        /// empty list, and any other text becomes a one-item list, so "x" gives ["x"].
        /// </summary>
        public List<string> GetListResult()
        {
            if (ListStringRestult != null)
            {
                return ListStringRestult;
            }
            // if no response, send back empty list
            if (StringResult.Equals("no error"))
            {
                return new List<string>();
            }

            List<string> errors = new List<string>();
            errors.Add(StringResult);
            return errors;
        }
    }

}
