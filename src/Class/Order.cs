/*
 * Models a purchase order as one OrderHeader plus a list of OrderItem lines, both created on
 * construction so neither starts null. The header holds order totals and status. Each item holds
 * quantities, prices and amounts in its own unit and in a base unit.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web;
using System.Web.Services;
using Infinity.Shared.C.Security;
using System.Linq.Expressions;
using Infinity.Shared.C.Globals;

namespace VendorSystemService.Class
{
    public class Order
    {
        /// <summary>
        /// poOrder and poOrderItem are independent objects. Nothing here ties an item's OrderNo to
        /// the header's OrderNo or keeps the header totals in step with the lines.
        /// </summary>
        public OrderHeader poOrder = new OrderHeader();
        public List<OrderItem> poOrderItem = new List<OrderItem>();
    }
    public class OrderHeader
    {
        public string OrderNo;
        public string Status;
        public string StatusName;
        public string VendID;
        public string VendorName;
        public string ShipSiteID;
        public string ShipSiteName;
        public string OrderDate;
        public string ReqDate;
        public string OrderType;
        public string OrderName;
        public decimal TotalOrdUnitQty;
        public decimal TotalOrdUnitAmt;
        public string OrderEmpCode;
        public string OrderEmpFName;
        public decimal BaseTotalOrdUnitQty;
        public string HexColor;
    }
    public class OrderItem
    {
        public string OrderItemID;
        public string OrderNo;
        public int ItemNo;
        public string CpnyID;
        public string SiteID;
        public string InvtID;
        public string BarCode;
        public string UnitID;
        /// <summary>
        /// QtyPerUnit sits beside both UnitQty and BaseUnitQty, but this class does no conversion
        /// between them.
        /// </summary>
        public decimal QtyPerUnit;
        public decimal UnitQty;
        public decimal UnitPrice;
        public decimal UnitAmt;
        public string OrgPriceUnitID;
        public decimal OrgPrice;
        public string BaseUnitID;
        public decimal BaseUnitQty;
        public decimal BaseUnitPrice;
        public decimal BaseUnitAmt;
        public string Descr;
    }
}
