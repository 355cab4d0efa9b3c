// Stand-in for the ERP's client library and application server (Infinity.SM.C.Admin, Infinity.SM.Entity): the logged user's row of Users.xml.
using System.Data;
using Infinity.Shared.C.Globals;
using Infinity.Shared.C.Security;
using Infinity.SM.Entity;

namespace Infinity.SM.Entity
{
    public class CSysUser
    {
        public string EmpCode { get; set; }
        public string EmpFLName { get; set; }
    }
}

namespace Infinity.SM.C.Admin
{
    public class CSysUserCont
    {
        public CSysUserCont(CGlobalsERP globals) { }

        public CResult GetEntity(string userID)
        {
            DataRow row = CUserAccess.FindUser(userID);
            if (row == null) return new CResult(1, userID + ": хэрэглэгч олдсонгүй.", null);
            return new CResult(0, "", new CSysUser { EmpCode = CUserAccess.Column(row, "EmpCode"), EmpFLName = CUserAccess.Column(row, "EmpFLName") });
        }
    }
}
