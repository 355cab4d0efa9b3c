/*
 * Data holders for a sale. Sales carries the header, site and a list of SalesItem lines.
 * SalesPayment describes one payment by type, currency, amount, card and auth code.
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
    public class Sales
    {
        public string SalesNo;
        public string SalesDate;
        public decimal TotalDueAmount;
        public string TerminalID;
        public string TxnType;
        /// <summary>
        /// products has no initializer, unlike the lists in the other classes, so it stays null
        /// until assigned.
        /// </summary>
        public List<SalesItem> products;
        public string SiteID;
        public string SiteName;
        /// <summary>
        /// NOAT and NHAT are strings on Sales but decimals on SalesItem.
        /// </summary>
        public string NOAT;
        public string NHAT;
    }
    public class SalesItem
    {
        public string InvtID;
        public string InvtName;
        public string BarCode;
        public decimal Qty;
        public decimal StandardPrice;
        public decimal ItemDueAmount;
        public decimal NOAT;
        public decimal NHAT;
    }
    public class SalesPayment
    {
        public string PaymentTypeID;
        public string PaymentTypeName;
        public string CurrencyID;
        public decimal PaymentAmount;
        public string CardID;
        public string AuthCode;
    }
}
