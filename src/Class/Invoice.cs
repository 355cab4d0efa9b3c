/*
 * Data holders for invoice submission. Invoice carries the header, amount and attached files.
 * InvoiceResult returns an invoice number with status and result. FileRawInv holds one file's
 * data, image and type as strings.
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
    public class Invoice
    {
        public string VendID;
        public string InvoiceNo;
        public string InvDate;
        public string FromDate;
        public string ToDate;
        public string InvNos;
        public string Note;
        public string AttachFileName;
        public int Status;
        public decimal InvAmount;
        public string RowStatus;
        public string ContNo;
        /// <summary>
        /// ResultType starts at 0 and ResultDescr as an empty string, so a new instance carries no
        /// result text until set.
        /// </summary>
        public int ResultType = 0;
        public string ResultDescr = "";
        /// <summary>
        /// Files starts as an empty list rather than null, so callers can add to it or iterate it
        /// without a null check unless it is reassigned.
        /// </summary>
        public List<FileRawInv> Files = new List<FileRawInv>();
    }

    public class InvoiceResult
    {
        public string InvoiceNo;
        public int Status;
        public int ResultType = 0;
        public string ResultDescr = "";
    }

    public class FileRawInv
    {
        public string FileData;
        public string FileImage;
        public string FileType;
    }
}
