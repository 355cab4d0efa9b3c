/*
 * Data holders for an item request and its reply. InvtRequest carries the requested item's
 * description, unit, price, status and document fields plus attached files. InvtRequestResponse
 * echoes a subset of those fields with ResultType and ResultDescr. Both reuse FileRawInv for their
 * files.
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
    public class InvtRequest
    {
        public string RequestID;
        public string VendID;
        public string CpnyID;
        public string ReqDate;
        public string ReqDescr;
        public string InvtID;
        public string Descr;
        public string DescrEng;
        public decimal BoxQty;
        public string UnitID;
        public string MaterialType;
        public string BarCode;
        public decimal PurchasePrice;
        public string SolveDate;
        public string SolveEmpCode;
        public int Status;
        public int Reason;
        public string RowStatus;
        public string ReasonDescr;
        public string SaveState;
        public string PicturePath;
        public string DocPath;
        public string ADocPath;
        /// <summary>
        /// RequestType defaults to "Item", unlike PriceRequest's "Price", so an instance names its
        /// request kind without being set.
        /// </summary>
        public string RequestType = "Item";
        public List<FileRawInv> Files = new List<FileRawInv>();
    }

    public class InvtRequestResponse
    {
        public string RequestID;
        public string BarCode;
        public string DescrEng;
        public decimal BoxQty;
        public string ReasonDescr;
        public string SaveState;
        public string PicturePath;
        public string DocPath;
        /// <summary>
        /// Unlike Invoice, ResultType and ResultDescr have no initializer here, so they start at 0
        /// and null.
        /// </summary>
        public int ResultType;
        public string ResultDescr;
        public List<FileRawInv> Files = new List<FileRawInv>();
    }
}
