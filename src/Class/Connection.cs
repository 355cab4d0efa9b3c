/*
 * Holds a remote IP and port pair, both as plain strings with no validation.
 */
using System.Data.SqlClient;
using Infinity.Shared.C.Security;
using Infinity.Shared.C.Globals;

namespace VendorSystemService.Class
{
    public class Connection
    {
        public string remoteip { get; set; }
        public string remoteport { get; set; }
    }
}
