/*
 * Flat record for one combination of vendor, item and site, with balance and total figures for
 * quantity and cost. It has fields only, and its numeric fields start at zero.
 */
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Web;
using System.Web.Services;
using Infinity.Shared.C.Security;
using Infinity.Shared.C.Globals;
using System.ComponentModel.Design;

namespace VendorSystemService.Class
{
    public class VendorBalance
    {
        public string VendID;
        public string VendName;
        public string VendTypeID;
        public string InvtID;
        public string BarCode;
        public string InvtName;
        public string ClassID;
        public string ClassName;
        public string MaterialType;
        public string MaterialName;
        public string SiteID;
        public string SiteName;
        /// <summary>
        /// BalCost, TotalCost and TotalVendCost are separate fields, and none is computed from
        /// another here.
        /// </summary>
        public decimal BalQty;
        public decimal BalCost;
        public decimal TotalQty;
        public decimal TotalCost;
        public decimal TotalVendCost;
    }
}
