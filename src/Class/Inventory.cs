/*
 * Plain data holder for one inventory item record, with public fields only; strings start null and
 * Price starts at zero until assigned.
 */
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using Infinity.Shared.C.Security;
using System.Linq.Expressions;
using Infinity.Shared.C.Globals;
using Newtonsoft.Json;
using VendorSystemService.Class;

namespace VendorSystemService.Class
{
    public class Inventory
    {
        public string InvtID;
        public string BaseUnitID;
        public string BarCode;
        public string Descr;
        public string MaterialType;
        public string CategoryName;
        public string ClassID;
        public string ClassName;
        public string VendID;
        public decimal Price;
        public string CpnyID;
        /// <summary>
        /// Result and transaction status text sit beside the item data, so one instance carries
        /// both a record and its outcome.
        /// </summary>
        public string ResultDescr;
        public string TranStatusName;
        public string TranStatus;
    }
}
