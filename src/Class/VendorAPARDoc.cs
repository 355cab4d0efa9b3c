/*
 * Holds a vendor's balance summary for a company, with begin, end, credit and debit amounts, plus
 * a list of Transaction rows that each carry their own document fields and running balances.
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
    public class VendorAPARDoc
    {
        public string CpnyID;
        public string VendID;
        public decimal BeginBalance;
        public decimal TotalTransactionAmt;
        public decimal EndBalance;
        public decimal CrAmt;
        public decimal DrAmt;
        /// <summary>
        /// transactions has no initializer, so it is null until assigned. Nothing here checks that
        /// the rows add up to the summary amounts.
        /// </summary>
        public List<Transaction> transactions;
    }
    public class Transaction
    {
        public string DocNo;
        public string PerPost;
        public string DocType;
        public string TxnDate;
        public string TxnEmpCode;
        public decimal TotalAmt;
        public string Acct;
        public string Sub;
        public string Status;
        public string StatusName;
        public string Descr;
        public decimal BeginBalance;
        public decimal CrAmt;
        public decimal DrAmt;
        public decimal EndBalance;
    }
}
