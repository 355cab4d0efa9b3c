// Stand-in for the ERP's client library and application server (Infinity.Shared.C.Security): login against Users.xml in the ERP_DATA folder.
using System.Data;
using System.Linq;
using Shared.Library;
using Infinity.Shared.C.Globals;

namespace Infinity.Shared.C.Security
{
    public class CUserAccess
    {
        private readonly CGlobalsERP _globals;

        public CUserAccess(CGlobalsERP globals)
        {
            _globals = globals;
        }

        internal static DataRow FindUser(string userID)
        {
            return ErpData.Read("Users").Tables[0].Rows.Cast<DataRow>()
                .FirstOrDefault(r => CShared.ToStr(r["UserID"]).Trim() == (userID ?? "").Trim());
        }

        public CResult Login(string progID, string companyID, string siteID, string terminalNo, System.DateTime systemDate,
            string user, string password, EnumConnectionMode mode)
        {
            DataRow row = FindUser(user);
            if (row == null || CShared.ToStr(row["Password"]) != password)
                return new CResult(1, "Хэрэглэгчийн нэр эсвэл нууц үг буруу байна.", null);

            _globals.UserID = CShared.ToStr(row["UserID"]);
            return new CResult
            {
                retParams = new object[]
                {
                    Column(row, "SiteNameMon"), Column(row, "SiteNameEng"), Column(row, "IsLocked"),
                    systemDate.ToString("yyyy-MM-dd"), Column(row, "LastDate")
                }
            };
        }

        public CResult Logout(string userID)
        {
            return new CResult();
        }

        internal static string Column(DataRow row, string name)
        {
            return row.Table.Columns.Contains(name) ? CShared.ToStr(row[name]) : "";
        }
    }
}
