/*
 * Data holders for a price change request and its reply. PriceRequest carries the item, unit,
 * requested PurchasePrice, status and attached files. PriceRequestResponse returns the request ID,
 * barcode, price and result fields.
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
    public class PriceRequest
    {
        public string RequestID;
        public string VendID;
        public string ReqDescr;
        public string InvtID;
        public string BarCode;
        public string UnitID;
        public int Status;
        public decimal PurchasePrice;
        public string RowStatus;
        public string DocPath;
        public string ReasonDescr;
        /// <summary>
        /// RequestType defaults to "Price", so an instance carries its request kind without being
        /// set.
        /// </summary>
        public string RequestType = "Price";
        public List<FileRawInv> Files = new List<FileRawInv>();
    }

    public class PriceRequestResponse
    {
        public string RequestID;
        public string BarCode;
        public decimal PurchasePrice;
        public int ResultType;
        public string ResultDescr;
    }
}
