using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Networking;
using DataSql;

namespace MySql
{
    /// <summary>
    /// Sends SQL operations as form posts to the PHP file from Data, one coroutine per call. Public
    /// methods return false without sending when inputs fail checks. True only means the coroutine
    /// started, and the result comes later through the callback, whose bool is true on error.
    /// </summary>
    public class MySqlHandler : MonoBehaviour
    {
        /// <summary>
        /// handler data
        /// </summary>
        public MySqlData Data;

        /// <summary>
        /// debug connexion
        /// </summary>
        public MySqlConnection DebugConnectionInfo;

        /// <summary>
        /// if we want to use contrainted connexion
        /// </summary>
        public bool UseCustomConnectionInfo;

        /// <summary>
        /// contrainted connexion
        /// </summary>
        public MySqlConnection CustomConnectionInfo;

        /// <summary>
        ///if we want to use php connexion
        /// </summary>
        public bool UsePHPInternalConnectionInfo;

        /// <summary>
        /// verbose
        /// </summary>
        public bool DebugLog;

        // static instance
        private static MySqlHandler mInstance;

        // time limit of the request (sec)
        private const int TIMEOUT = 60;

        /// <summary>
        /// Picks the Debug method used by Log.
        /// </summary>
        private enum eLog
        {
            STANDARD,
            WARNING,
            ERROR
        }

        /// <summary>
        /// Prepended with no space, so messages read "[MySqlHandler]Get request send".
        /// </summary>
        private const string LOGHEADER = "[MySqlHandler]";
        /// <summary>
        /// char used to split requests
        /// </summary>
        public const char CHAR_SEPARATOR = ';';
        /// <summary>
        /// char used to split requests
        /// </summary>
        public const char REQUESTCHAR_SEPARATOR = '#';
        /// <summary>
        /// char used to split requests
        /// </summary>
        public const char ERRORCHAR_SEPARATOR = '~';
        /// <summary>
        /// handler instance accessor
        /// </summary>
        public static MySqlHandler Get
        {
            // Null until some instance has run Awake.
            get { return mInstance; }
        }

        /// <summary>
        /// The first instance to wake becomes the singleton; any later one removes itself.
        /// </summary>
        private void Awake()
        {
            // singleton
            if (mInstance != null && mInstance != this)
            {
                // Destroys only this component; its GameObject and other components stay.
                Destroy(this);
                // Return so the duplicate never touches mInstance or the scene lifetime.
                return;
            }

            if (mInstance == null)
            {
                mInstance = this;
            }

            // DontDestroyOnLoad applies to root objects only, so a parented handler is unloaded
            // with its scene.
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        #region PublicFunctions

        /// <summary>
        /// Make a select SQL request
        /// </summary>
        /// <param name="columns">columns</param>
        /// <param name="tables">table</param>
        /// <param name="callback">callback</param>
        /// <param name="condition">condition</param>
        public bool GetData(List<string> columns, List<string> tables, Action<List<string>, bool> callback, string condition = null)
        {
            // source check
            if (tables == null || tables.Count <= 0)
            {
                // Nothing is sent and the callback is never called when this returns false.
                Log("Error: table is empty", eLog.ERROR);
                return false;
            }

            string tablesFormated;
            // Tables are joined with commas and no spaces, e.g. ["a","b"] gives "a,b".
            tablesFormated = GenerateStrFormatted(tables);
            string columnsFormated;
            // Null or empty columns become "*".
            columnsFormated = GenerateColumnsFormatted(columns);
            // send request
            StartCoroutine(GetData(columnsFormated, tablesFormated, callback, condition));
            // Condition is passed through as written; null or empty omits the field.
            return true;
        }

        /// <summary>
        /// Make a multi request
        /// </summary>
        /// <param name="requests">request list</param>
        /// <param name="callback">callback</param>
        /// <returns>resquest worked</returns>
        public bool MultiRequest(List<Request> requests, Action<List<Response>, bool> callback)
        {
            // instanciate local reusable variable
            string strCondition, strValues, strColumns, strTables, customRequest;
            // instanciate requests list 
            List<MySqlData.eFctParameters> fctParameters = new List<MySqlData.eFctParameters>();
            // Six parallel lists: index i in each describes the same request. Every accepted
            // request adds exactly one entry to each list to keep them aligned.
            List<string> columns = new List<string>();
            List<string> tables = new List<string>();
            List<string> values = new List<string>();
            List<string> conditions = new List<string>();
            List<string> customRequests = new List<string>();
            // for each request
            foreach (Request request in requests)
            {
                // if custom, just custom request
                if (request.FctParameter == MySqlData.eFctParameters.CUSTOM)
                {
                    // A CUSTOM request whose CustomRequest is null is dropped without a log.
                    if (GetCustom(request, out customRequest))
                    {
                        fctParameters.Add(request.FctParameter);
                        // Empty placeholders keep the other lists aligned with customRequests.
                        columns.Add("");
                        customRequests.Add(customRequest);
                        values.Add("");
                        conditions.Add("");
                        tables.Add("");
                    }
                }
                // else, check and get datas
                else if (GetColumns(request, out strColumns) && GetValues(request, out strValues) && GetCondition(request, out strCondition) && GetTables(request, out strTables))
                {
                    // Reached only when all four checks pass, in this order; GetValues relies on
                    // GetColumns having validated UPDATE columns first. A failing request is
                    // dropped, not the batch, so later indices shift and no longer match the input
                    // list.
                    fctParameters.Add(request.FctParameter);
                    columns.Add(strColumns);
                    tables.Add(strTables);
                    conditions.Add(strCondition);
                    values.Add(strValues);
                    customRequests.Add("");
                }
            }

            // check if result non empty
            if (fctParameters == null || fctParameters.Count <= 0)
            {
                // Every request was rejected or the list was empty. The requests list itself must
                // not be null.
                Log("Warning: no request to send", eLog.WARNING);
                return false;
            }

            // if all worked, we send them
            StartCoroutine(MultiRequest(fctParameters, columns, tables, values, conditions, customRequests, callback));
            return true;
        }

        /// <summary>
        /// Make a INSERT SQL request
        /// </summary>
        /// <param name="Values">Values</param>
        /// <param name="Table">table</param>
        /// <param name="columns">columns</param>
        /// <param name="callback">callback</param>
        public bool SaveData(List<string> columns, List<string> values, string table, Action<string, bool> callback)
        {
            // init vars format
            string columnsFormated = "";
            // Columns stay "" when none are given, so the server receives a values-only insert.
            string valuesFormated = "";
            // source check
            if (values == null || values.Count == 0)
            {
                Log("Error: values is empty", eLog.ERROR);
                return false;
            }
            // if no columns aren't specifified
            if (columns == null || columns.Count == 0)
            {
                // format values
                valuesFormated = GenerateValuesFormatted(values, 0);
            }
            // if columns given
            else
            {
                // check correct number of same length columns and values
                if (values.Count % columns.Count != 0)
                {
                    // Values fill whole rows: 2 columns and 6 values make 3 rows, while 5 values
                    // are rejected.
                    Log("Error: number of value not correspond to number of columns", eLog.ERROR);
                    return false;
                }
                // format values and columns
                columnsFormated = "(" + GenerateStrFormatted(columns) + ")";
                // Columns are sent in parentheses, e.g. "(a,b)"; the value count picks the row
                // split.
                valuesFormated = GenerateValuesFormatted(values, columns.Count);
            }

            // send request
            StartCoroutine(SaveData(columnsFormated, valuesFormated, table, callback));
            return true;
        }

        /// <summary>
        /// Make a DELETE SQL request
        /// </summary>
        /// <param name="Table">table</param>
        /// <param name="conditions">conditions</param>
        /// <param name="callback">callback</param>
        public bool DeleteData(string table, string conditions, Action<string, bool> callback = null)
        {
            // source check
            if (string.IsNullOrEmpty(table))
            {
                // Conditions may be null or empty; the Condition field is then omitted.
                Log("Error: table is empty", eLog.ERROR);
                return false;
            }

            // send request
            StartCoroutine(RemoveData(table, conditions, callback));
            return true;
        }

        /// <summary>
        /// Make a UPDATE SQL request
        /// </summary>
        /// <param name="Table">table</param>
        /// <param name="columns">columns</param>
        /// <param name="values">values</param>
        /// <param name="condition">condition</param>
        /// <param name="callback">callback</param>
        public bool UpdateData(List<string> columns, List<string> values, string table, string condition = null, Action<string, bool> callback = null)
        {
            // init vars format
            string valuesFormattes = "";
            // source check
            if (columns == null || columns.Count == 0)
            {
                Log("Error: columns is empty", eLog.ERROR);
                return false;
            }
            if (values == null || values.Count == 0)
            {
                Log("Error: values is empty", eLog.ERROR);
                return false;
            }
            // Values pair with columns by index.
            if (columns.Count != values.Count)
            {
                Log("Error: columns and values not the same size", eLog.ERROR);
                return false;
            }
            if (string.IsNullOrEmpty(table))
            {
                Log("Error: table is empty", eLog.ERROR);
                return false;
            }

            // format values
            valuesFormattes = GenerateValuesFormatted(columns, values);

            // send request
            StartCoroutine(UpdateData(valuesFormattes, table, condition, callback));
            return true;
        }

        /// <summary>
        /// Perform a custom request
        /// </summary>
        /// <param name="customRequest">custom request</param>
        /// <param name="callback">callback</param>
        public bool CustomRequest(string customRequest, Action<List<string>, bool> callback = null)
        {
            // source check
            if (string.IsNullOrEmpty(customRequest))
            {
                // The text is sent to the server unchanged.
                Log("Error: custom request is empty", eLog.ERROR);
                return false;
            }

            // send request
            StartCoroutine(CustomRequestExec(customRequest, callback));
            return true;
        }

        /// <summary>
        /// Make a CREATE SQL request
        /// </summary>
        /// <param name="Table">table</param>
        /// <param name="columns">columns</param>
        /// <param name="types">types</param>
        /// <param name="options">options</param>
        /// <param name="callback">callback</param>
        public bool CreateTable(List<string> columns, List<string> types, string table, Action<string, bool> callback = null, Dictionary<int, string> options = null)
        {
            // source check
            if (string.IsNullOrEmpty(table))
            {
                Log("Error: table is empty", eLog.ERROR);
                return false;
            }
            if (columns == null || columns.Count == 0)
            {
                Log("Error: columns is empty", eLog.ERROR);
                return false;
            }
            if (types == null || types.Count == 0)
            {
                Log("Error: types is empty", eLog.ERROR);
                return false;
            }
            // Types pair with columns by index. Options are keyed by column index, e.g. {0:
            // "PRIMARY KEY"}.
            if (columns.Count != types.Count)
            {
                Log("Error: columns and types not the same size", eLog.ERROR);
                return false;
            }

            // E.g. [id, name], [INT, TEXT], {0: "PRIMARY KEY"} gives "id INT PRIMARY KEY,name
            // TEXT".
            string columnsFormatted = GenerateColumnsFormatted(columns, types, options);

            // send request
            StartCoroutine(CreateTable(table, columnsFormatted, callback));
            return true;
        }

        /// <summary>
        /// Make a DROP SQL request
        /// </summary>
        /// <param name="Table">table</param>
        /// <param name="conditions">conditions</param>
        /// <param name="callback">callback</param>
        public bool DropTable(string table, Action<string, bool> callback = null)
        {
            // source check
            if (string.IsNullOrEmpty(table))
            {
                Log("Error: table is empty", eLog.ERROR);
                return false;
            }

            // send request
            StartCoroutine(EraseTable(table, callback));
            return true;
        }

        #endregion

        #region Requests Monos

        /// <summary>
        /// Make an sql select query
        /// </summary>
        /// <param name="columns">columns</param>
        /// <param name="table">table</param>
        /// <param name="callback">callback</param>
        /// <param name="condition">condition</param>
        /// <returns>nothing</returns>
        IEnumerator GetData(string columns, string table, Action<List<string>, bool> callback, string condition = null)
        {
            // StartCoroutine runs this up to the first yield right away, so the form is built
            // during the public call.
            string phpPath = Data.GetUrlPhpFile();

            // construct request
            WWWForm form = new WWWForm();

            // (debug or not)
            if (!UsePHPInternalConnectionInfo)
            {
                // Credentials go in the form only when the server is not using its own connection.
                AddCustomConnection(form);
            }

            // The operation name sent is whatever Data maps SELECT to.
            form.AddField("Request", Data.GetFctParameters(MySqlData.eFctParameters.SELECT));
            form.AddField("Columns", columns);
            form.AddField("Tables", table);
            if (!string.IsNullOrEmpty(condition))
            {
                form.AddField("Condition", condition);
            }

            Log("Get request send");
            // The response is read inside the using block, before the request is disposed.
            using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
            {
                // Request and wait for the desired answer
                www.timeout = TIMEOUT;
                // Waits up to TIMEOUT (60 s), after which a network error is reported.
                yield return www.SendWebRequest();
                CheckResponse(www, callback);
            }
        }

        /// <summary>
        /// Make an sql multi query
        /// </summary>
        /// <param name="fctParameters">functions</param>
        /// <param name="columns">columns</param>
        /// <param name="tables">tables</param>
        /// <param name="values">values</param>
        /// <param name="conditions">conditions</param>
        /// <param name="customRequests">custom request</param>
        /// <param name="callback">callback</param>
        /// <returns>nothing</returns>
        IEnumerator MultiRequest(List<MySqlData.eFctParameters> fctParameters, List<string> columns, List<string> tables, List<string> values, List<string> conditions, List<string> customRequests, Action<List<Response>, bool> callback)
        {
            string phpPath = Data.GetUrlPhpFile();

            // construct request
            WWWForm form = new WWWForm();

            // (debug or not)
            if (!UsePHPInternalConnectionInfo)
            {
                AddCustomConnection(form);
            }

            //adding string format and values for each
            for (int i = 0; i < columns.Count; i++)
            {
                // Fields carry the request index, e.g. Request0, Columns0, Tables1.
                form.AddField("Request" + i, Data.GetFctParameters(fctParameters[i]));
                // Entries from the public MultiRequest are never null, so each field is sent,
                // empty when unused.
                if (columns[i] != null)
                {
                    form.AddField("Columns" + i, columns[i]);
                }
                if (tables[i] != null)
                {
                    form.AddField("Tables" + i, tables[i]);
                }
                if (values[i] != null)
                {
                    form.AddField("Values" + i, values[i]);
                }
                if (conditions[i] != null)
                {
                    form.AddField("Condition" + i, conditions[i]);
                }
                if (customRequests[i] != null)
                {
                    form.AddField("CustomRequest" + i, customRequests[i]);
                }
            }
            // The unsuffixed Request field marks the whole post as MULTI. The loop count comes
            // from columns.Count, so every list must be at least as long.
            form.AddField("Request", Data.GetFctParameters(MySqlData.eFctParameters.MULTI));

            Log("Get request send");
            using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
            {
                // Request and wait for the desired answer
                www.timeout = TIMEOUT;
                yield return www.SendWebRequest();
                CheckResponse(www, callback);
            }
        }

        /// <summary>
        /// Make an sql insert query
        /// </summary>
        /// <param name="columns">varaibles</param>
        /// <param name="values">values</param>
        /// <param name="table">table</param>
        /// <param name="callback">callback</param>
        /// <returns>nothing</returns>
        IEnumerator SaveData(string columns, string values, string table, Action<string, bool> callback)
        {
            string phpPath = Data.GetUrlPhpFile();

            // construct request
            WWWForm form = new WWWForm();

            // (debug or not)
            if (!UsePHPInternalConnectionInfo)
            {
                AddCustomConnection(form);
            }

            //adding string columns and values for each
            form.AddField("Request", Data.GetFctParameters(MySqlData.eFctParameters.INSERT));
            // Columns may be "", and values are already quoted and escaped.
            form.AddField("Columns", columns);
            form.AddField("Values", values);
            form.AddField("Table", table);

            Log("Save request send");
            using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
            {
                // Request and wait for the desired answer
                www.timeout = TIMEOUT;
                yield return www.SendWebRequest();
                CheckResponse(www, callback);
            }
        }

        /// <summary>
        /// Make an sql delete query
        /// </summary>
        /// <param name="table">table</param>
        /// <param name="condition">condition</param>
        /// <param name="callback">callback</param>
        /// <returns>nothing</returns>
        IEnumerator RemoveData(string table, string condition, Action<string, bool> callback)
        {
            string phpPath = Data.GetUrlPhpFile();

            // construct request
            WWWForm form = new WWWForm();

            // (debug or not)
            if (!UsePHPInternalConnectionInfo)
            {
                AddCustomConnection(form);
            }

            //adding string unique id for DELETE request
            form.AddField("Request", Data.GetFctParameters(MySqlData.eFctParameters.DELETE));
            form.AddField("Table", table);
            // Without a condition no Condition field is sent.
            if (!string.IsNullOrEmpty(condition))
            {
                form.AddField("Condition", condition);
            }

            Log("Delete request send");
            using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
            {
                // Request and wait for the desired answer
                www.timeout = TIMEOUT;
                yield return www.SendWebRequest();
                CheckResponse(www, callback);
            }
        }

        /// <summary>
        /// Make an sql update query
        /// </summary>
        /// <param name="values">variables</param>
        /// <param name="table">table</param>
        /// <param name="condition">condition</param>
        /// <param name="callback">callback</param>
        /// <returns>nothing</returns>
        IEnumerator UpdateData(string values, string table, string condition, Action<string, bool> callback)
        {
            string phpPath = Data.GetUrlPhpFile();

            // construct request
            WWWForm form = new WWWForm();

            // (debug or not)
            if (!UsePHPInternalConnectionInfo)
            {
                AddCustomConnection(form);
            }

            form.AddField("Request", Data.GetFctParameters(MySqlData.eFctParameters.UPDATE));
            form.AddField("Table", table);
            form.AddField("Values", values);
            // Without a condition no Condition field is sent.
            if (!string.IsNullOrEmpty(condition))
            {
                form.AddField("Condition", condition);
            }

            Log("Update request send");
            using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
            {
                // Request and wait for the desired answer
                www.timeout = TIMEOUT;
                yield return www.SendWebRequest();
                CheckResponse(www, callback);
            }
        }

        /// <summary>
        /// Make an sql custom query
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="callback">callback</param>
        /// <returns>nothing</returns>
        IEnumerator CustomRequestExec(string request, Action<List<string>, bool> callback)
        {
            string phpPath = Data.GetUrlPhpFile();

            // construct request
            WWWForm form = new WWWForm();

            // (debug or not)
            if (!UsePHPInternalConnectionInfo)
            {
                AddCustomConnection(form);
            }

            form.AddField("Request", Data.GetFctParameters(MySqlData.eFctParameters.CUSTOM));
            // The text is sent to the server unchanged.
            form.AddField("CustomRequest", request);

            Log("Custom request send");
            using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
            {
                // Request and wait for the desired answer
                www.timeout = TIMEOUT;
                yield return www.SendWebRequest();
                CheckResponse(www, callback);
            }

            // The extra yield only ends the coroutine one frame after the callback.
            yield return null;
        }

        /// <summary>
        /// Make an sql create query
        /// </summary>
        /// <param name="table">table</param>
        /// <param name="columns">columns</param>
        /// <param name="callback">callback</param>
        /// <returns>nothing</returns>
        IEnumerator CreateTable(string table, string columns, Action<string, bool> callback)
        {
            string phpPath = Data.GetUrlPhpFile();

            // construct request
            WWWForm form = new WWWForm();

            // (debug or not)
            if (!UsePHPInternalConnectionInfo)
            {
                AddCustomConnection(form);
            }

            form.AddField("Request", Data.GetFctParameters(MySqlData.eFctParameters.CREATE));
            form.AddField("Table", table);
            form.AddField("Columns", columns);

            Log("Create request send");
            using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
            {
                // Request and wait for the desired answer
                www.timeout = TIMEOUT;
                yield return www.SendWebRequest();
                CheckResponse(www, callback);
            }

            // The extra yield only ends the coroutine one frame after the callback.
            yield return null;
        }

        /// <summary>
        /// Make an sql erase query
        /// </summary>
        /// <param name="table">table</param>
        /// <param name="callback">caallback</param>
        /// <returns>nothing</returns>
        IEnumerator EraseTable(string table, Action<string, bool> callback)
        {
            string phpPath = Data.GetUrlPhpFile();

            // construct request
            WWWForm form = new WWWForm();

            // (debug or not)
            if (!UsePHPInternalConnectionInfo)
            {
                AddCustomConnection(form);
            }

            form.AddField("Request", Data.GetFctParameters(MySqlData.eFctParameters.DROP));
            form.AddField("Table", table);

            Log("Drop request send");
            using (UnityWebRequest www = UnityWebRequest.Post(phpPath, form))
            {
                // Request and wait for the desired answer
                www.timeout = TIMEOUT;
                yield return www.SendWebRequest();
                CheckResponse(www, callback);
            }

            yield return null;
        }

        #endregion

        #region ConnectionDatasToForm

        /// <summary>
        /// add the custom connection to the form, or the debug one when the custom one is not used
        /// </summary>
        /// <param name="form">form</param>
        void AddCustomConnection(WWWForm form)
        {
            // The custom connection wins when set; otherwise the debug one is sent.
            if (UseCustomConnectionInfo)
            {
                SetCustomConnection(form);
            }
            else
            {
                SetDebugConection(form);
            }
        }

        /// <summary>
        /// Set debug connection
        /// </summary>
        /// <param name="form">formt</param>
        void SetDebugConection(WWWForm form)
        {
            // Field names must match SetCustomConnection so the server reads either set the same
            // way.
            form.AddField("CustomConnection", DebugConnectionInfo.GetDataSourceName());
            form.AddField("User", DebugConnectionInfo.User);
            form.AddField("Pwd", DebugConnectionInfo.Pwd);
        }

        /// <summary>
        /// Set custom connection
        /// </summary>
        /// <param name="form">form</param>
        void SetCustomConnection(WWWForm form)
        {
            form.AddField("CustomConnection", CustomConnectionInfo.GetDataSourceName());
            form.AddField("User", CustomConnectionInfo.User);
            form.AddField("Pwd", CustomConnectionInfo.Pwd);
        }
        #endregion

        #region Response

        // check insert/delete/update/erase query response
        /// <summary>
        /// Basic response check
        /// </summary>
        /// <param name="www">web request</param>
        /// <param name="callback">callback</param>
        void CheckResponse(UnityWebRequest www, Action<string, bool> callback)
        {
            // get response
            string response = www.downloadHandler.text;
            if (www.isNetworkError)
            {
                // Error
                Log(www.error, eLog.ERROR);
                // The callback is optional. Logging happens only when DebugLog is set.
                if (callback != null)
                {
                    callback(www.error, true);
                }
            }

            else if (www.isHttpError)
            {
                // Error
                Log(response, eLog.ERROR);
                if (callback != null)
                {
                    callback(response, true);
                }
            }

            else
            {
                // Valid
                Log("Success : " + response);
                if (callback != null)
                {
                    callback(response, false);
                }
            }

        }

        /// <summary>
        /// Check Select result
        /// </summary>
        /// <param name="www">web request</param>
        /// <param name="callback">callback</param>
        void CheckResponse(UnityWebRequest www, Action<List<string>, bool> callback)
        {
            // get response
            string response = www.downloadHandler.text;
            List<string> fctResponse = new List<string>();
            // The list holds the network error message in one entry.
            if (www.isNetworkError)
            {
                // Error
                Log(www.error, eLog.ERROR);
                fctResponse.Add(www.error);
                if (callback != null)
                {
                    callback(fctResponse, true);
                }
            }
            else if (www.isHttpError)
            {
                // Error
                Log(response, eLog.ERROR);
                // An HTTP error with an empty body gives an empty list, still flagged as an error.
                if (!string.IsNullOrEmpty(response))
                {
                    fctResponse.Add(response);
                }
                if (callback != null)
                {
                    callback(fctResponse, true);
                }
            }

            else
            {
                // Valid
                Log("Success : " + response);

                // split each text gathered
                if (!string.IsNullOrEmpty(response))
                {
                    // Pieces are split on ';' and empty pieces dropped, e.g. "a;;b;" gives
                    // ["a","b"], so empty values vanish and positions shift. An empty body gives
                    // an empty list with no error.
                    fctResponse = SplitData(response, CHAR_SEPARATOR);
                }
                if (callback != null)
                {
                    callback(fctResponse, false);
                }
            }
        }

        /// <summary>
        /// Check multi request result
        /// </summary>
        /// <param name="www">web request</param>
        /// <param name="callback">callback</param>
        void CheckResponse(UnityWebRequest www, Action<List<Response>, bool> callback)
        {
            // get response
            string response = www.downloadHandler.text;
            // On network or HTTP error the callback gets one Response holding the message.
            List<string> fctResponse;
            List<Response> fctResultats = new List<Response>();
            bool error = false;

            // if there a network error
            if (www.isNetworkError)
            {
                Log(www.error, eLog.ERROR);
                fctResultats.Add(new Response(www.error, true));
                if (callback != null)
                {
                    callback(fctResultats, true);
                }
            }
            // if the server answered an error status
            else if (www.isHttpError)
            {
                Log(response, eLog.ERROR);
                fctResultats.Add(new Response(response, true));
                if (callback != null)
                {
                    callback(fctResultats, true);
                }
            }
            // else, split results
            else
            {
                // responses are splited by # then by ~
                List<string> rcvResults = SplitData(response, REQUESTCHAR_SEPARATOR);

                // E.g. "r1a;r1b~ok#r2~error" gives Response("r1a;r1b", ["r1a","r1b"], false) and
                // Response("r2", true), with the overall flag true.
                foreach (string rcvResult in rcvResults)
                {
                    if (!string.IsNullOrEmpty(rcvResult))
                    {
                        // Only a second piece exactly equal to "error" (case-sensitive) marks a
                        // failure; the rest of the pieces are ignored.
                        List<string> rcvError = SplitData(rcvResult, ERRORCHAR_SEPARATOR);
                        bool errorBool;

                        if (rcvError.Count > 1 && rcvError[1].Equals("error"))
                        {
                            error = true;
                            errorBool = true;
                        }
                        else
                        {
                            errorBool = false;
                        }
                        fctResponse = SplitData(rcvError[0], CHAR_SEPARATOR);
                        // A single piece is kept only as StringResult with a null list;
                        // GetListResult handles that case.
                        if (fctResponse.Count > 1)
                        {

                            fctResultats.Add(new Response(rcvError[0], fctResponse, errorBool));
                        }
                        else
                        {
                            fctResultats.Add(new Response(fctResponse[0], errorBool));
                        }
                    }
                }

                if (callback != null)
                {
                    // The overall flag is true if any sub-result was flagged. An empty body gives
                    // an empty list and false.
                    callback(fctResultats, error);
                }
            }
        }

        #endregion

        #region MySqlGenerator

        /// <summary>
        /// create column format
        /// </summary>
        /// <param name="columns">columns</param>
        /// <returns>(format)</returns>
        string GenerateColumnsFormatted(List<string> columns)
        {
            // if no columns return select all
            if (columns == null || columns.Count == 0)
            {
                // "*" selects every column.
                return "*";
            }
            // else create it
            return GenerateStrFormatted(columns);
        }

        /// <summary>
        /// format creation request
        /// </summary>
        /// <param name="columns">columns format</param>
        /// <param name="types">types format</param>
        /// <param name="options">options format</param>
        /// <returns>(full format)</returns>
        string GenerateColumnsFormatted(List<string> columns, List<string> types, Dictionary<int, string> options)
        {
            // Needs at least one column and at least as many types as columns; gives e.g. "id INT
            // PRIMARY KEY,name TEXT".
            string columnsFormatted = "";
            string option = "";

            // format all columns without last one
            for (int i = 0; i < columns.Count - 1; i++)
            {
                columnsFormatted += columns[i] + " " + types[i];
                // A column with no option just gets its trailing comma.
                if (options != null && options.TryGetValue(i, out option))
                {
                    columnsFormatted += " " + option + ",";
                }
                else
                {
                    columnsFormatted += ",";
                }
            }

            //format last column
            columnsFormatted += columns[columns.Count - 1] + " " + types[types.Count - 1];
            // The last column takes no trailing comma.
            if (options != null && options.TryGetValue(columns.Count - 1, out option))
            {
                columnsFormatted += " " + option;
            }

            return columnsFormatted;
        }

        /// <summary>
        /// format list for sql requests with as a string
        /// </summary>
        /// <param name="columns">columns</param>
        /// <returns>("column , column1)</returns>
        string GenerateStrFormatted(List<string> columns)
        {
            // empty if no columns
            if (columns == null || columns.Count == 0)
            {
                return "";
            }

            // E.g. ["a","b","c"] gives "a,b,c", with no spaces or quoting.
            string strFormated = "";

            // add all columns without last one
            for (int i = 0; i < columns.Count - 1; i++)
            {
                strFormated += columns[i] + ",";
            }

            //add last one 
            strFormated += columns[columns.Count - 1];
            return strFormated;
        }

        /// <summary>
        /// generate inset values format
        /// </summary>
        /// <param name="values">values</param>
        /// <param name="columnCount">where "," are deleted</param>
        /// <returns>(value,value,value1,value1)</returns>
        string GenerateValuesFormatted(List<string> values, int columnCount)
        {
            // Invariant: the text always ends with an opening quote ready for the next value, and
            // a null removes it. With columnCount 2, ["a","b","c","d"] gives ("a","b"),("c","d").
            // With columnCount 0 all values form one row, and ["a",null] gives ("a",null). Values
            // must hold at least one entry.
            string valuesFormatted = "(\"";

            // The last value is appended after the loop.
            for (int i = 0; i < values.Count - 1; i++)
            {
                // a row that ended on null has no closing quote
                string rowSeparator = i != 0 && values[i - 1] == null ? "),(" : "\"),(";
                //if (not first) and (columnCount 1 )
                if (i != 0 && columnCount == 1)
                {
                    // One value per row: the value is left unclosed, and the next separator closes
                    // it.
                    valuesFormatted += rowSeparator + (values[i] == null ? "null" : "\"" + EscapeValue(values[i]));
                }
                //else if (not first) and (columnCount non-null)
                else if (i != 0 && columnCount != 0 && i % columnCount == 0)
                {
                    // The first column of a new row closes the previous row and opens this one.
                    valuesFormatted += rowSeparator + (values[i] == null ? "null,\"" : "\"" + EscapeValue(values[i]) + "\",\"");
                }
                // else if (columnCount non null) and (last column of a row)
                else if (columnCount != 0 && i % columnCount == columnCount - 1)
                {
                    //no closing quote; a null drops the opening one
                    valuesFormatted = values[i] == null ? valuesFormatted.Substring(0, valuesFormatted.Length - 1) + "null" : valuesFormatted + EscapeValue(values[i]);
                }
                // else if values null
                else if (values[i] == null)
                {
                    //delete last quotes
                    valuesFormatted = valuesFormatted.Substring(0, valuesFormatted.Length - 1);
                    valuesFormatted += "null,\"";
                }
                else
                {
                    // A plain value closes its quote and opens the next.
                    valuesFormatted += EscapeValue(values[i]) + "\",\"";
                }
            }

            // one value per row: open the last row
            if (columnCount == 1 && values.Count > 1)
            {
                // E.g. ["a","b","c"] gives ("a"),("b"),("c"); the loop left "b" unclosed.
                valuesFormatted += values[values.Count - 2] == null ? "),(\"" : "\"),(\"";
            }

            // if last null
            // add last one
            if (values[values.Count - 1] == null)
            {
                //delete last quotes
                valuesFormatted = valuesFormatted.Substring(0, valuesFormatted.Length - 1);
                // The trailing opening quote is dropped, so the null is written bare.
                valuesFormatted += "null)";
            }
            else
            {
                // Closes both the final value and the row.
                valuesFormatted += EscapeValue(values[values.Count - 1]) + "\")";
            }

            return valuesFormatted;
        }
        /// <summary>
        /// generate update values 
        /// </summary>
        /// <param name="columns">columns</param>
        /// <param name="values">values</param>
        /// <returns>full format</returns>
        string GenerateValuesFormatted(List<string> columns, List<string> values)
        {
            // Columns and values must be equal in length and non-empty. E.g. [a, b], ["1", null]
            // gives a = "1", b = null.
            string valuesFormatted = "";
            // The last pair is added after the loop, with no trailing comma.
            for (int i = 0; i < columns.Count - 1; i++)
            {
                //format all, no "," for last one
                if (values[i] == null)
                {
                    valuesFormatted += columns[i] + " = null, ";
                }
                else
                {
                    valuesFormatted += columns[i] + " = \"" + EscapeValue(values[i]) + "\", ";
                }
            }

            //last one
            if (values[values.Count - 1] == null)
            {
                valuesFormatted += columns[columns.Count - 1] + " = null";
            }
            else
            {
                valuesFormatted += columns[columns.Count - 1] + " = \"" + EscapeValue(values[values.Count - 1]) + "\"";
            }

            return valuesFormatted;
        }

        /// <summary>
        /// escape a value placed between double quotes
        /// </summary>
        /// <param name="value">value</param>
        /// <returns>escaped value</returns>
        string EscapeValue(string value)
        {
            if (value == null)
            {
                return value;
            }
            // Backslashes are doubled first so the ones added before quotes are not doubled again.
            // E.g. a"b\ gives a\"b\\.
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        #endregion

        #region Tools

        /// <summary>
        /// Verbose function
        /// </summary>
        /// <param name="msg">messgae</param>
        void Log(string msg, eLog typeLog = eLog.STANDARD)
        {
            // When DebugLog is off every message is suppressed, errors included.
            if (!DebugLog)
            {
                return;
            }
            switch (typeLog)
            {
                case eLog.WARNING:
                    Debug.LogWarning(LOGHEADER + msg);
                    return;

                case eLog.ERROR:
                    Debug.LogError(LOGHEADER + msg);
                    return;

                default:
                    Debug.Log(LOGHEADER + msg);
                    return;

            }
        }

        /// <summary>
        /// split a string data recieved from php request
        /// </summary>
        /// <param name="str">string splited</param>
        /// <param name="c">delimiter</param>
        /// <returns>dsplitted string</returns>
        List<string> SplitData(string str, char c)
        {
            // Empty pieces are dropped, e.g. "a;;b" gives ["a","b"]; str must not be null.
            return str.Split(c).ToList().Where(s => !string.IsNullOrEmpty(s)).ToList();
        }

        /// <summary>
        /// get custom value of a request
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="custom">custom</param>
        /// <returns>request worked</returns>
        bool GetCustom(Request request, out string custom)
        {
            custom = request.CustomRequest;

            // True for any non-CUSTOM request; a CUSTOM one needs a non-null text, and an empty
            // string passes.
            return request.FctParameter != MySqlData.eFctParameters.CUSTOM || request.CustomRequest != null;
        }

        /// <summary>
        /// get tables 
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="tables">tables</param>
        /// <returns>tables</returns>
        bool GetTables(Request request, out string tables)
        {
            // Stays "" when the check fails.
            tables = "";

            // source check
            if (request.Tables == null || request.Tables.Count <= 0)
            {
                Log("Error: table is empty for " + (request.ToString()), eLog.ERROR);
                return false;
            }

            tables = GenerateStrFormatted(request.Tables);
            return true;
        }

        /// <summary>
        /// get columns for a request
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="columns">columns</param>
        /// <returns>number of valid colomns</returns>
        bool GetColumns(Request request, out string columns)
        {
            // init tmp vars
            List<string> toVerifColumn = request.Columns;
            columns = "";

            // ERROR CHECKS
            if (request.FctParameter == MySqlData.eFctParameters.UPDATE)
            {
                // UPDATE needs columns whatever the values are.
                if (toVerifColumn == null || toVerifColumn.Count == 0)
                {
                    Log("Error: columns is empty for " + request.ToString(), eLog.ERROR);
                    return false;
                }
                // Counts are compared only when values exist; missing values are rejected later by
                // GetValues.
                if (request.Values != null && toVerifColumn.Count != request.Values.Count)
                {
                    Log("Error: columns and values not the same size for " + request.ToString(), eLog.ERROR);
                    return false;
                }

            }

            // if create table
            if (request.FctParameter == MySqlData.eFctParameters.CREATE)
            {
                if (request.Values == null || request.Values.Count == 0)
                {
                    Log("Error: types (values) is empty for " + request.ToString(), eLog.ERROR);
                    return false;
                }
                // For CREATE the Values list carries the column types, and batch entries take no
                // options.
                columns = GenerateColumnsFormatted(toVerifColumn, request.Values, null);
                return true;
            }


            // if no columns are given
            if (toVerifColumn == null || toVerifColumn.Count == 0)
            {
                // Gives "*", including for INSERT without columns.
                columns = GenerateColumnsFormatted(toVerifColumn);
                return true;
            }

            // if insert
            if (request.FctParameter == MySqlData.eFctParameters.INSERT)
            {
                // check size
                if (request.Values != null && request.Values.Count % toVerifColumn.Count != 0)
                {
                    // Values fill whole rows: 2 columns and 6 values make 3 rows.
                    Log("Error: number of value not correspond to number of columns for " + request.ToString(), eLog.ERROR);
                    return false;
                }
                // Insert columns are wrapped, e.g. "(a,b)".
                columns = "(" + GenerateColumnsFormatted(toVerifColumn) + ")";
                return true;
            }

            // Other operations get the bare list, e.g. "a,b".
            columns = GenerateColumnsFormatted(toVerifColumn);
            return true;
        }

        /// <summary>
        /// get value for a request
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="values">values</param>
        /// <returns>number of valid colomns</returns>
        bool GetValues(Request request, out string values)
        {
            // init tmp vars
            List<string> toVerifValues = request.Values;
            List<string> toVerifColumn = request.Columns;
            values = "";

            if (request.FctParameter == MySqlData.eFctParameters.INSERT)
            {
                // source check
                if (toVerifValues == null || toVerifValues.Count == 0)
                {
                    Log("Error: values is empty for " + request.ToString(), eLog.ERROR);
                    return false;
                }

                // if no columns aren't specifified
                if (toVerifColumn == null || request.Columns.Count == 0)
                {
                    // format values
                    values = GenerateValuesFormatted(toVerifValues, 0);
                    // No columns: all values go into one row.
                    return true;
                }
                // else 
                // check correct number of same length columns and values
                if (toVerifValues.Count % toVerifColumn.Count != 0)
                {
                    Log("Error: number of value not correspond to number of columns for " + request.ToString(), eLog.ERROR);
                    return false;
                }
                // format values and columns
                values = GenerateValuesFormatted(toVerifValues, toVerifColumn.Count);
                // The row width is the column count.
                return true;
            }

            // Relies on GetColumns having run first, so UPDATE columns are non-empty and match the
            // value count.
            if (request.FctParameter == MySqlData.eFctParameters.UPDATE)
            {
                // source check
                if (toVerifValues == null || toVerifValues.Count == 0)
                {
                    Log("Error: values is empty for " + request.ToString(), eLog.ERROR);
                    return false;
                }

                // format values
                values = GenerateValuesFormatted(request.Columns, toVerifValues);
                return true;
            }

            // if create table
            if (request.FctParameter == MySqlData.eFctParameters.CREATE)
            {
                if (toVerifValues == null || toVerifValues.Count == 0)
                {
                    Log("Error: types (values) is empty for " + request.ToString(), eLog.ERROR);
                    return false;
                }
            }

            // SELECT, DELETE, DROP and CREATE leave values as "".
            return true;
        }

        /// <summary>
        /// get condition for a request
        /// </summary>
        /// <param name="request">request</param>
        /// <param name="condition">condition</param>
        /// <returns>number of valid colomns</returns>
        bool GetCondition(Request request, out string condition)
        {
            // Never fails; a null or empty condition becomes "".
            condition = "";

            if (!string.IsNullOrEmpty(request.Condition))
            {
                condition = request.Condition;
            }

            return true;
        }

        #endregion
    }
}
