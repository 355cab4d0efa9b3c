/*
 * Handles JSON web methods that sign a user in to a remote application server and return a bearer
 * token, plus protected helpers for later token-checked requests that run remote queries, stored
 * procedures and reports. Login and RemoteLogin follow the same path. ReadConfig loads the config
 * file, InitGlobals builds a session object, and AppServerLogin connects and signs in. The session
 * is then stored in HttpRuntime.Cache under a random hex token, and when that cache entry is
 * removed the user is logged out and disconnected. CheckLogin later finds that session again from
 * the Bearer header. Every reply goes through SendResponse, which closes the response, so callers
 * return right after any Send call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Script.Services;
using System.Web.Services;
using System.Threading;
using Shared.Library;
using Infinity.Shared.C.Globals;
using Infinity.Shared.C.Security;
using Infinity.SM.C.Admin;
using Newtonsoft.Json;
using DevExpress.XtraReports.UI;
using Infinity.SM.Entity;

namespace VendorSystemService
{
    /// <summary>
    /// Script-callable web service; each web method writes its own JSON reply and returns void.
    /// </summary>
    [WebService(Namespace = "http://tempuri.org/")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    public class Ultimate : System.Web.Services.WebService
    {
        /// <summary>
        /// Sent as VersionID by the parameterless InitGlobals; RemoteLogin uses the version
        /// supplied by the caller instead.
        /// </summary>
        private readonly string mVersion = "2.0.0.7";
        /// <summary>
        /// Filled by ReadConfig; row 0 of table 0 supplies Server, Port, CpnyID and ConnExpireMin,
        /// and RemoteLogin also scans every row for a matching server and port.
        /// </summary>
        private readonly DataSet _ERPConfig = new DataSet();
        /// <summary>
        /// Static, so once LoadConstants fills it every instance and request shares it; it stays
        /// null when the load returns no data, so the next GetSystemConstants call tries again.
        /// </summary>
        private static DataTable _Constants;

        /// <summary>
        /// Expects a Basic header; the text is split at the first colon only, so "user:pa:ss" gives
        /// user "user" and password "pa:ss".
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json)]
        public void Login()
        {
            try
            {
                string authorization = Context.Request.Headers["Authorization"];
                if (string.IsNullOrEmpty(authorization) || !authorization.StartsWith("Basic "))
                {
                    SendError(401, "Unauthorized");
                    return;
                }
                // Remove(0, 6) strips "Basic "; malformed base64, or a value with no colon (which
                // leaves authParts[1] out of range), throws and is reported as 500 by the catch.
                authorization = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Remove(0, 6)));
                string[] authParts = authorization.Split(new[] { ':' }, 2);

                string bearer, usr = authParts[0], pwd = authParts[1];
                int expireMin;

                // A missing config file or an empty first table yields 404 before any connection
                // is attempted.
                if (ReadConfig())
                {
                    CGlobalsERP globals = InitGlobals();

                    string rel = AppServerLogin(globals, usr, pwd);
                    if (rel != "success")
                    {
                        SendError(401, rel);
                        return;
                    }

                    // A token is created only after a successful login, so each cache entry holds
                    // a logged-in session.
                    bearer = GenerateToken();

                    // With ConnExpireMin 30 the entry slides for 30 minutes and expires_in is
                    // 1800; with 0 or less there is no sliding expiry and expires_in is reported
                    // as zero or negative.
                    expireMin = Shared.Library.CShared.ToInt(_ERPConfig.Tables[0].Rows[0]["ConnExpireMin"]);
                    // Each cache read in CheckLogin restarts the sliding window, and NotRemovable
                    // keeps memory pressure from evicting the entry. The callback runs whenever
                    // the entry leaves the cache and logs the user out and disconnects the remote
                    // link.
                    HttpRuntime.Cache.Add(bearer, globals, null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration, expireMin > 0 ? TimeSpan.FromMinutes(expireMin) : System.Web.Caching.Cache.NoSlidingExpiration,
                        System.Web.Caching.CacheItemPriority.NotRemovable, (key, value, reason) =>
                        {
                            if (value != null)
                            {
                                CGlobalsERP expired = value as CGlobalsERP;
                                new CUserAccess(expired).Logout(expired.UserID);
                                expired.Remote.Disconnect();
                            }
                        });
                }
                else
                {
                    SendError(404, "Not Found");
                    return;
                }

                // expireMin is always assigned here, because the only path that skips the
                // assignment returns first.
                SendResponse(new { access_token = bearer, token_type = "bearer", expires_in = expireMin * 60 });
            }
            catch (Exception ex)
            {
                SendError(500, ex.Message);
            }
        }

        /// <summary>
        /// Same flow as Login, but the server, port, company and version come from the query
        /// string. The server and port must match one row of the config.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [ScriptMethod(ResponseFormat = ResponseFormat.Json, UseHttpGet = true)]
        public void RemoteLogin(string cpnyid, string remoteip, int remoteport, string version)
        {
            try
            {
                string authorization = Context.Request.Headers["Authorization"];
                if (string.IsNullOrEmpty(authorization) || !authorization.StartsWith("Basic "))
                {
                    SendError(401, "Unauthorized");
                    return;
                }
                authorization = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Remove(0, 6)));
                string[] authParts = authorization.Split(new[] { ':' }, 2);

                string bearer, usr = authParts[0], pwd = authParts[1];
                int expireMin;

                if (ReadConfig())
                {
                    // A row matches only if its Server text equals remoteip exactly and its Port,
                    // converted to int, equals remoteport.
                    if (!_ERPConfig.Tables[0].Rows.Cast<DataRow>().Any(r => r["Server"].ToString() == remoteip && Convert.ToInt32(r["Port"]) == remoteport))
                    {
                        SendError(401, "Unauthorized");
                        return;
                    }

                    // The company and version are used exactly as supplied and are not checked
                    // against the config.
                    CGlobalsERP globals = InitGlobals(cpnyid, remoteip, remoteport, version);

                    string rel = AppServerLogin(globals, usr, pwd);
                    if (rel != "success")
                    {
                        SendError(401, rel);
                        return;
                    }

                    bearer = GenerateToken();

                    // The expiry always comes from the first config row, even when a different row
                    // matched.
                    expireMin = Shared.Library.CShared.ToInt(_ERPConfig.Tables[0].Rows[0]["ConnExpireMin"]);
                    HttpRuntime.Cache.Add(bearer, globals, null,
                        System.Web.Caching.Cache.NoAbsoluteExpiration, expireMin > 0 ? TimeSpan.FromMinutes(expireMin) : System.Web.Caching.Cache.NoSlidingExpiration,
                        System.Web.Caching.CacheItemPriority.NotRemovable, (key, value, reason) =>
                        {
                            if (value != null)
                            {
                                CGlobalsERP expired = value as CGlobalsERP;
                                new CUserAccess(expired).Logout(expired.UserID);
                                expired.Remote.Disconnect();
                            }
                        });
                }
                else
                {
                    SendError(404, "Not Found");
                    return;
                }

                SendResponse(new { access_token = bearer, token_type = "bearer", expires_in = expireMin * 60 });
            }
            catch (Exception ex)
            {
                SendError(500, ex.Message);
            }
        }

        /// <summary>
        /// Returns true with the cached session. Every false path has already sent an error
        /// response, so the caller should just return.
        /// </summary>
        protected bool CheckLogin(out CGlobalsERP globals)
        {
            globals = null;

            try
            {
                // The config is read first, so a missing config gives 404 even when the token is
                // valid.
                if (!ReadConfig())
                {
                    SendError(404, "Not Found");
                    return false;
                }

                string authorization = Context.Request.Headers["Authorization"];
                if (string.IsNullOrEmpty(authorization) || !authorization.StartsWith("Bearer "))
                {
                    SendError(401, "Unauthorized");
                    return false;
                }

                // Remove(0, 7) strips "Bearer ". A PDF token from GenerateReport maps to a byte
                // array, so the cast gives null and the request gets 401.
                globals = HttpRuntime.Cache[authorization.Remove(0, 7)] as CGlobalsERP;
                if (globals == null)
                {
                    SendError(401, "Unauthorized");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                SendError(500, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads the whole request body as UTF-8. Disposing the reader and stream means the body
        /// can be read only once per request.
        /// </summary>
        protected string GetJsonBody()
        {
            string body;
            using (Stream stream = Context.Request.InputStream)
            {
                using (StreamReader stmReader = new StreamReader(stream, Encoding.UTF8)) body = stmReader.ReadToEnd();
            }
            return body;
        }

        /// <summary>
        /// Returns the constants of one ConstType as a table named after that type, with four
        /// columns. It returns retType 1 with a message when the constants cannot be loaded.
        /// </summary>
        protected CResult GetSystemConstants(CGlobalsERP globals, string ConstType)
        {
            if (_Constants == null) LoadConstants(globals);
            if (_Constants == null) return new CResult(1, "Тогтмолын мэдээллийг авахад алдаа гарлаа.", null);

            Thread.Sleep(300);
            // Single quotes are doubled so the value stays one literal in the Select filter
            // (O'Neil becomes 'O''Neil'), and a null type is treated as an empty string.
            var rows = _Constants.Select("ConstType = '" + (ConstType ?? "").Replace("'", "''") + "'");
            // CopyToDataTable throws on an empty row set, so Clone supplies an empty table with
            // the same schema; distinct is false, so duplicate rows are kept.
            return new CResult(0, "", ((rows.Length != 0) ? rows.CopyToDataTable() : _Constants.Clone())
                .DefaultView.ToTable(ConstType, false,
                "ConstKey", "ValueNum", "ValueStr1", "ValueStr2"));
        }

        /// <summary>
        /// Adds a Permission element with the screen, user and company to the parameters, then runs
        /// the named procedure remotely with the arguments procedure, parameters, module.
        /// </summary>
        protected CResult ExecuteStoredProc(CGlobalsERP globals, string ProcName, string ModuleId,
            string XmlParams = "<NewDataSet/>", string ScreenID = "")
        {
            // The empty-dataset test ignores spaces and case, so "<NewDataSet />" also matches.
            // Otherwise every "</NewDataSet>" is replaced, and parameters without that closing tag
            // are passed on with no Permission element.
            if (XmlParams.Replace(" ", "").ToUpper() == "<NEWDATASET/>")
                XmlParams = string.Format("<NewDataSet><Permission><ScreenID>{0}</ScreenID><UserID>{1}</UserID><CpnyID>{2}</CpnyID></Permission></NewDataSet>", ScreenID, globals.UserID, globals.CompanyID);

            else XmlParams = XmlParams.Replace("</NewDataSet>", string.Format("<Permission><ScreenID>{0}</ScreenID><UserID>{1}</UserID><CpnyID>{2}</CpnyID></Permission></NewDataSet>", ScreenID, globals.UserID, globals.CompanyID));

            CResult res = globals.Remote.Execute("Infinity.Shared.S.Txn", "MobileServer", "ExecuteStoredProcedure", "", 200, new object[] { ProcName, XmlParams, ModuleId }, globals.ConnectionMode);
            Thread.Sleep(300);
            return res;
        }

        /// <summary>
        /// Like ExecuteStoredProc, but the Permission element also carries the user's name and
        /// employee code from LoggedSysuser, which AppServerLogin sets. The remote argument order
        /// here is query, module, parameters.
        /// </summary>
        protected CResult ExecuteQuery(CGlobalsERP globals, string QueryID, string ModuleId,
            string XmlParams = "<NewDataSet/>", string ScreenID = "")
        {
            string xmlPermission = "<Permission><ScreenID>" + ScreenID + "</ScreenID><UserID>" + globals.UserID + "</UserID><UserName>" + globals.LoggedSysuser.EmpFLName + "</UserName><EmpCode>" + globals.LoggedSysuser.EmpCode + "</EmpCode><CpnyID>" + globals.CompanyID + "</CpnyID></Permission></NewDataSet>";

            if (XmlParams.Replace(" ", "").ToUpper() == "<NEWDATASET/>") XmlParams = "<NewDataSet>" + xmlPermission;
            else XmlParams = XmlParams.Replace("</NewDataSet>", xmlPermission);

            var res = globals.Remote.Execute("Infinity.Shared.S.Txn", "MobileServer", "ExecuteQuery", "", 200,
                        new object[] { QueryID, ModuleId, XmlParams }, globals.ConnectionMode);
            Thread.Sleep(300);

            return res;
        }

        /// <summary>
        /// Wraps the query id in a QueryDetail element and runs SS_GET_QueryDetail in module SM
        /// with an empty screen id.
        /// </summary>
        protected CResult GetQueryDetail(CGlobalsERP globals, string QueryID)
        {
            string XmlParams = "<NewDataSet><QueryDetail><QueryID>" + QueryID + "</QueryID></QueryDetail></NewDataSet>";
            return ExecuteQuery(globals, "SS_GET_QueryDetail", "SM", XmlParams);
        }

        /// <summary>
        /// Runs three remote steps in order: read the report's metadata, run its data procedure,
        /// and fetch its layout. It then renders a PDF, caches the bytes for five minutes under a
        /// new token, and sends that token.
        /// </summary>
        protected void GenerateReport(CGlobalsERP globals, string ReportID, string Suffix, string XmlParam)
        {
            CResult res = ExecuteQuery(globals, "SS_RPT_GetReport", "SM",
                "<NewDataSet><BusinessObject><ReportID>" + ReportID + "</ReportID></BusinessObject></NewDataSet>");

            // Remote failures pass through SendResult, which reports them as 400 with the remote
            // description.
            if (res.retType != 0)
            {
                SendResult(res);
                return;
            }

            DataSet reportData, reportTemplate;
            string rtnFileName, rtnDataObj, rtnModule;

            reportData = res.retData as DataSet;

            if (reportData == null || reportData.Tables.Count == 0)
            {
                // These local lookup failures use int.MaxValue as error_code, unlike the 400 that
                // SendResult uses.
                SendError(int.MaxValue, "Тайлангийн мэдээллийг авахад алдаа гарлаа.");
                return;
            }

            if (reportData.Tables[0].Rows.Count == 0)
            {
                SendError(int.MaxValue, "< " + ReportID + " > кодтой тайлангийн мэдээлэл олдсонгүй.");
                return;
            }

            // ReportName plus Suffix forms the file name sent to GetReportStream, ObjName is the
            // data procedure and ModuleName is its module.
            rtnFileName = reportData.Tables[0].Rows[0]["ReportName"] + Suffix;
            rtnDataObj = reportData.Tables[0].Rows[0]["ObjName"].ToString();
            rtnModule = reportData.Tables[0].Rows[0]["ModuleName"].ToString();

            // XmlParam goes through ExecuteStoredProc, so the Permission element is added to it as
            // well.
            res = ExecuteStoredProc(globals, rtnDataObj, rtnModule, XmlParam);

            if (res.retType != 0)
            {
                SendResult(res);
                return;
            }

            // The metadata DataSet is replaced by the procedure output, which becomes the report's
            // data source.
            reportData = res.retData as DataSet;

            res = globals.Remote.Execute("Infinity.Shared.S.Txn", "MobileServer", "GetReportStream", "",
                200, new object[] { ReportID, rtnFileName, "N", "SM" }, globals.ConnectionMode);
            Thread.Sleep(300);

            if (res.retType != 0)
            {
                SendResult(res);
                return;
            }

            // The layout bytes arrive as the first element of retParams.
            using (MemoryStream reader = new MemoryStream((byte[])((object[])res.retParams)[0]))
            {
                XtraReport XRpt = new XtraReport();
                XRpt.LoadLayout(reader);
                // Gives the layout the physical path of ~/avatars as a hidden string parameter
                // named avatarUrl.
                XRpt.Parameters.Add(new DevExpress.XtraReports.Parameters.Parameter { Name = "avatarUrl", Type = typeof(string), Value = Server.MapPath("~/avatars"), Visible = false });
                XRpt.DataSource = reportData;

                XRpt.CreateDocument();

                using (MemoryStream mStream = new MemoryStream())
                {
                    XRpt.ExportToPdf(mStream);

                    string bearer = GenerateToken();
                    // Absolute five-minute expiry with no callback. The token looks like a login
                    // token, but CheckLogin rejects it because the cached value is a byte array.
                    HttpRuntime.Cache.Add(bearer, mStream.ToArray(), null, DateTime.Now.AddMinutes(5),
                        System.Web.Caching.Cache.NoSlidingExpiration,
                        System.Web.Caching.CacheItemPriority.NotRemovable, null);

                    // The token is serialized as a bare JSON string, not inside the ResponseData
                    // envelope.
                    SendResponse(bearer);
                }

            }
        }

        /// <summary>
        /// Wraps the code and description in a ResponseData whose data stays null.
        /// </summary>
        protected void SendError(int error_code, string description)
        {
            SendResponse(new ResponseData(error_code, description));
        }

        /// <summary>
        /// A CResult with a nonzero retType becomes 400 with its retDesc, and a successful one
        /// sends retData with the default 200 "Success". Any other object is sent as data
        /// unchanged.
        /// </summary>
        protected void SendResult(object data)
        {
            ResponseData rd = new ResponseData();
            var res = data as CResult;
            if (res != null)
            {
                if (res.retType != 0)
                {
                    rd.error_code = 400;
                    rd.description = res.retDesc;
                }
                else rd.data = res.retData;
            }
            else rd.data = data;

            SendResponse(rd);
        }

        #region Private methods
        /// <summary>
        /// Returns false when bin/ERPConfig.xml is absent or its first table has no rows; callers
        /// turn false into 404.
        /// </summary>
        private bool ReadConfig()
        {
            string filePath = Path.Combine(Server.MapPath("~/bin"), "ERPConfig.xml");
            if (!File.Exists(filePath)) return false;

            _ERPConfig.ReadXml(filePath);

            if (_ERPConfig.Tables.Count == 0 || _ERPConfig.Tables[0].Rows.Count == 0) return false;

            return true;
        }

        /// <summary>
        /// Builds an HTTP-mode session from config row 0. AppServerLogin later relies on Remote.IP,
        /// Remote.Port, ProgID, CompanyID and LoggedTerminal being set here.
        /// </summary>
        private CGlobalsERP InitGlobals()
        {
            CGlobalsERP globals = new CGlobalsERP { ConnectionMode = EnumConnectionMode.HTTP };
            globals.Init(false);
            globals.Remote.IP = _ERPConfig.Tables[0].Rows[0]["Server"].ToString();
            globals.Remote.Port = Convert.ToInt32(_ERPConfig.Tables[0].Rows[0]["Port"]);
            globals.AppName = "InfinityERP";
            globals.Remote.TimeOutSeconds = 10000000;
            globals.Remote.Key = "<REMOTE_KEY>";
            globals.ProgID = "ERP";
            globals.VersionID = mVersion;
            globals.CompanyID = _ERPConfig.Tables[0].Rows[0]["CpnyID"].ToString();
            // The empty site and terminal are passed on to the login call in AppServerLogin.
            globals.LoggedTerminal = new CLoggedTerminal { SiteID = "", TerminalNo = "" };

            return globals;
        }

        /// <summary>
        /// Same settings as the other overload, but the endpoint, company and version come from the
        /// caller.
        /// </summary>
        private CGlobalsERP InitGlobals(string cpnyid, string remoteip, int remoteport, string version)
        {
            CGlobalsERP globals = new CGlobalsERP { ConnectionMode = EnumConnectionMode.HTTP };
            globals.Init(false);
            globals.Remote.IP = remoteip;
            globals.Remote.Port = remoteport;
            globals.AppName = "InfinityERP";
            globals.Remote.TimeOutSeconds = 10000000;
            globals.Remote.Key = "<REMOTE_KEY>";
            globals.ProgID = "ERP";
            globals.VersionID = version;
            globals.CompanyID = cpnyid;
            globals.LoggedTerminal = new CLoggedTerminal { SiteID = "", TerminalNo = "" };

            return globals;
        }

        /// <summary>
        /// Returns "success" or an error text, which the callers send with 401. An empty string
        /// from Connect means the connection succeeded; any other text is returned as the error.
        /// </summary>
        private string AppServerLogin(CGlobalsERP globals, string uname, string pass)
        {
            string rel = globals.Remote.Connect(globals.Remote.IP, globals.Remote.Port);
            if (rel == "")
            {
                CUserAccess userAccess = new CUserAccess(globals);
                CResult res = userAccess.Login(globals.ProgID, globals.CompanyID, globals.LoggedTerminal.SiteID, globals.LoggedTerminal.TerminalNo,
                    globals.SystemDate, uname, pass, globals.ConnectionMode);
                if (res.retType != 0) return res.retDesc;

                // Trimmed so the entity lookup and the permission XML get the id without padding.
                globals.UserID = globals.UserID.Trim();
                // retParams positions 0 to 4 hold the site names, the locked flag, and the current
                // and last dates, converted through CShared.
                globals.LoggedTerminal.SiteNameMon = CShared.ToStr(((object[])res.retParams)[0]);
                globals.LoggedTerminal.SiteNameEng = CShared.ToStr(((object[])res.retParams)[1]);
                globals.LoggedTerminal.IsLocked = CShared.ToBool(((object[])res.retParams)[2]);
                globals.LoggedTerminal.CurrentDate = CShared.ToStr(((object[])res.retParams)[3]);
                globals.LoggedTerminal.LastDate = CShared.ToStr(((object[])res.retParams)[4]);

                // The session is marked logged in before the user entity is fetched, so a failed
                // fetch still returns its description.
                globals.Remote.IsLogged = true;

                CSysUserCont sysUsrCont = new CSysUserCont(globals);
                res = sysUsrCont.GetEntity(globals.UserID);
                if (res.retType != 0) return res.retDesc;

                globals.LoggedSysuser = (CSysUser)res.retData;
            }
            else return rel;

            return "success";
        }

        /// <summary>
        /// Writes the 16 GUID bytes as two lowercase hex digits each, giving 32 characters; byte
        /// 0x0A becomes "0a". Bytes follow ToByteArray order, not the GUID's usual text order.
        /// </summary>
        private string GenerateToken()
        {
            byte[] barr = Guid.NewGuid().ToByteArray();
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < barr.Length; i++) builder.Append(barr[i].ToString("x2"));
            return builder.ToString();
        }

        private void LoadConstants(CGlobalsERP globals)
        {
            CResult res = globals.Remote.Execute("Infinity.Shared.S.Globals", "CGlobals", "GetListConstants", "", 200, new object[0], globals.ConnectionMode);
            // Only the first table of the returned DataSet is kept; null retData leaves _Constants
            // unchanged.
            if (res.retData != null) _Constants = (res.retData as DataSet).Tables[0];
        }

        private void SendResponse(object data)
        {
            // Serialized with Newtonsoft, so ResponseData's lowercase property names become the
            // JSON field names.
            string json = JsonConvert.SerializeObject(data);
            byte[] dataBytes = Encoding.UTF8.GetBytes(json);
            // The length counts UTF-8 bytes, not characters; each Cyrillic letter in a message
            // takes two bytes.
            Context.Response.AppendHeader("content-length", dataBytes.Length.ToString());
            Context.Response.ContentType = "application/json; charset=utf-8";
            Context.Response.BinaryWrite(dataBytes);
            Context.Response.Flush();
            // Closing ends the response, so nothing written afterwards reaches the client.
            Context.Response.Close();
        }
        #endregion
    }

    /// <summary>
    /// JSON envelope for results and errors, defaulting to code 200 and description "Success".
    /// </summary>
    internal class ResponseData
    {
        public int error_code { get; set; } = 200;

        public string description { get; set; } = "Success";

        public ResponseData()
        {

        }

        public ResponseData(int error_code, string description)
        {
            this.error_code = error_code;
            this.description = description;
        }

        /// <summary>
        /// Stays null for error replies; on success it holds the result data.
        /// </summary>
        public object data { get; set; }
    }
}
