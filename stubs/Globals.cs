// Stand-in for the ERP's client library and application server (Infinity.Shared.C.Globals).
// The application server's answers are files in the folder that the environment variable ERP_DATA names.
using System;
using System.Data;
using System.IO;
using Infinity.SM.Entity;

namespace Infinity.Shared.C.Globals
{
    public enum EnumConnectionMode { HTTP }

    public class CResult
    {
        public int retType;
        public string retDesc = "";
        public object retData;
        public object retParams;

        public CResult() { }

        public CResult(int retType, string retDesc, object retData)
        {
            this.retType = retType;
            this.retDesc = retDesc;
            this.retData = retData;
        }
    }

    public class CLoggedTerminal
    {
        public string SiteID { get; set; }
        public string TerminalNo { get; set; }
        public string SiteNameMon { get; set; }
        public string SiteNameEng { get; set; }
        public bool IsLocked { get; set; }
        public string CurrentDate { get; set; }
        public string LastDate { get; set; }
    }

    public class CGlobalsERP
    {
        public EnumConnectionMode ConnectionMode { get; set; }
        public CRemote Remote { get; private set; }
        public string AppName { get; set; }
        public string ProgID { get; set; }
        public string VersionID { get; set; }
        public string CompanyID { get; set; }
        public string UserID { get; set; }
        public DateTime SystemDate { get; set; } = DateTime.Today;
        public CLoggedTerminal LoggedTerminal { get; set; }
        public CSysUser LoggedSysuser { get; set; }

        public void Init(bool local)
        {
            Remote = new CRemote();
        }
    }

    public class CRemote
    {
        public string IP { get; set; }
        public int Port { get; set; }
        public int TimeOutSeconds { get; set; }
        public string Key { get; set; }
        public bool IsLogged { get; set; }

        /// <summary>Keeps the address without dialling it; answers "" when the data folder is there.</summary>
        public string Connect(string ip, int port)
        {
            IP = ip;
            Port = port;
            string folder = ErpData.Folder;
            return !string.IsNullOrEmpty(folder) && Directory.Exists(folder) ? "" : "Серверт холбогдож чадсангүй: ERP_DATA (" + folder + ") олдсонгүй.";
        }

        public void Disconnect()
        {
            IsLogged = false;
        }

        public CResult Execute(string assemblyName, string className, string methodName, string key, int timeOut, object[] args, EnumConnectionMode mode)
        {
            try
            {
                switch (methodName)
                {
                    case "ExecuteStoredProcedure": return Answer((string)args[0], (string)args[1]);
                    case "ExecuteQuery": return Answer((string)args[0], (string)args[2]);
                    case "GetListConstants": return new CResult(0, "", ErpData.Read("Constants"));
                    case "GetReportStream":
                        return new CResult { retParams = new object[] { File.ReadAllBytes(ErpData.PathOf((string)args[1])) } };
                }
                return new CResult(1, className + "." + methodName + ": unknown method", null);
            }
            catch (Exception ex)
            {
                return new CResult(1, ex.Message, null);
            }
        }

        /// <summary>The DataSet in name.xml; without that file, the parameters read back as a DataSet.</summary>
        private static CResult Answer(string name, string xmlParams)
        {
            if (File.Exists(ErpData.PathOf(name + ".xml"))) return new CResult(0, "", ErpData.Read(name));
            DataSet ds = new DataSet();
            ds.ReadXml(new StringReader(xmlParams));
            return new CResult(0, "", ds);
        }
    }

    internal static class ErpData
    {
        public static string Folder { get { return Environment.GetEnvironmentVariable("ERP_DATA"); } }

        public static string PathOf(string fileName)
        {
            return Path.Combine(Folder, fileName);
        }

        public static DataSet Read(string name)
        {
            DataSet ds = new DataSet();
            ds.ReadXml(PathOf(name + ".xml"));
            return ds;
        }
    }
}
