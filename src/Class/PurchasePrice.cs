/*
 * Groups an item's current purchase price with its price history. PurchasePriceData owns one
 * PurchasePrice and a list of PurchasePriceHistory entries, both created on construction so
 * neither is null by default.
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
    public class PurchasePriceData
    {
        public PurchasePrice poPurchasePrice = new PurchasePrice();
        public List<PurchasePriceHistory> poPurchasePriceHistory = new List<PurchasePriceHistory>();
    }

    public class PurchasePrice
    {
        public string BarCode;
        public string InvtID;
        public string InvtName;
        public string VendID;
        public string VendName;
        public decimal UnitPrice;
        public string UnitID;
    }

    public class PurchasePriceHistory
    {
        /// <summary>
        /// Dates are plain strings, so nothing here enforces a date format or that FromDate comes
        /// before ToDate.
        /// </summary>
        public string PriceDate;
        public string FromDate;
        public string ToDate;
        public decimal VendPrice;
        public decimal UnitPrice;
    }
}
