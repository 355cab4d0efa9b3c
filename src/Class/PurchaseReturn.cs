/*
 * Models a purchase return as one PurchaseReturn header plus a list of PurchaseReturnItem lines,
 * held together by PurchaseReturns, whose two members are created on construction. The header
 * carries totals, status and a source reference. Each line carries source item, site, bin, unit,
 * cost and account fields, with quantity and cost in both its own unit and a base unit.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Web;
using System.Web.Services;
using Infinity.Shared.C.Security;
using Infinity.Shared.C.Globals;
using System.ComponentModel.Design;

namespace VendorSystemService.Class
{
    public class PurchaseReturns
    {
        /// <summary>
        /// Nothing here links a line's PReturnNo to the header or sums the lines into TotalUnitQty
        /// and TotalUnitCost, so callers must keep them consistent.
        /// </summary>
        public PurchaseReturn wsPurchaseReturn = new PurchaseReturn();
        public List<PurchaseReturnItem> wsPurchaseReturnItem = new List<PurchaseReturnItem>();
    }
    public class PurchaseReturn
    {
        public string PReturnNo;
        public string CpnyID;
        public string PerPost;
        public string TxnType;
        public string TxnDate;
        public string TxnEmpCode;
        public string VendID;
        public string VendorName;
        public decimal TotalUnitQty;
        public decimal TotalUnitCost;
        public string Status;
        public string StatusName;
        public string SourceType;
        public string SourceNo;
        public string HexColor;
    }
    public class PurchaseReturnItem
    {
        public string PReturnItemID;
        public string PReturnNo;
        public int ItemNo;
        public string PerPost;
        public string TxnDate;
        public string SourceType;
        public string SourceNo;
        public string SourceItemID;
        /// <summary>
        /// SourceItemNo is a string while ItemNo is an int, so the two item numbers cannot be
        /// compared directly.
        /// </summary>
        public string SourceItemNo;
        public string VendID;
        public string InvtID;
        public string InvtName;
        public string BarCode;
        public string SiteID;
        public string SiteName;
        public string BinCode;
        public string UnitID;
        public decimal QtyPerUnit;
        public decimal UnitQty;
        public decimal UnitCost;
        public decimal UnitTotalCost;
        public string ReturnTypeNo;
        public string ReasonCD;
        public string Acct;
        public string Sub;
        public string BaseUnitID;
        public decimal BaseUnitQty;
        public decimal BaseUnitCost;
        public decimal BaseUnitTotalCost;
        public string TxnCostID;
    }
}
