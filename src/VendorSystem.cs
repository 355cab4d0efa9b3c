/*
 * Serves session-enabled JSON web methods that read and write ERP records through stored
 * procedures and queries. Most methods first call CheckLogin. They then either turn the JSON
 * request body into XML under a NewDataSet root or serialize posted objects the same way, pass
 * that XML to a named procedure, and answer through SendResult or SendError instead of a return
 * value. Read methods either rename the returned DataSet tables so the JSON carries readable keys,
 * or copy rows into typed objects whose child rows are matched by key. Upload methods decode
 * base64 file parts through SaveFile, which writes under fixed folders in a per-day subfolder and
 * leaves the written path in an instance field that the caller reads right after the call. GetFile
 * and GetFileERP send a stored file back as base64 only when IsInFileFolders places its path under
 * one of those same folders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using Infinity.Shared.C.Globals;
using Shared.Library;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VendorSystemService.Class;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Dynamic;

namespace VendorSystemService
{
    /// <summary>
    /// The instance fields below are written by SaveFile and read by the method that called it, so
    /// a SaveFile call and the read of its matching field belong together in one request's flow.
    /// </summary>
    public class VendorSystem : Ultimate
    {
        #region Global variable
        /// <summary>
        /// Full path of the last balance-close file written with doctype 1. SetVendBalanceClose
        /// sends it as the CloseFile value, or sends the empty initial value when no file part had
        /// a comma.
        /// </summary>
        private string closefilepathname = "";
        /// <summary>
        /// Path of the last invoice attachment written with doctype 0. SetInvoice clears it before
        /// each invoice, so an invoice with no saved file sends an empty AttachFileName.
        /// </summary>
        private string invoicefilepathname = "";
        /// <summary>
        /// Paths of the last image (doctype 2), doc (doctype 3) and ADoc (doctype 4) written by
        /// SaveFile. SetInvtRequest and SetInvtPrice copy them onto the request right after each
        /// save.
        /// </summary>
        private string invImgfilepathname = "";
        private string invDocfilepathname = "";
        private string invADocfilepathname = "";
        /// <summary>
        /// Base folders that SaveFile writes into, in a yyyyMMdd subfolder. They are also the only
        /// roots IsInFileFolders accepts when files are read back, so changing one moves both where
        /// uploads land and which files GetFile will serve.
        /// </summary>
        private static string invoicepath = @"C:\WebFiles\Invoice";
        private static string closefilepath = @"C:\WebFiles\Close";
        private static string invimgpath = @"C:\WebFiles\Inventory\Images";
        private static string invdocpath = @"C:\WebFiles\Inventory\Docs";
        private static string invadocpath = @"C:\WebFiles\Inventory\ADocs";

        #endregion

        #region Another class
        /// <summary>
        /// Request body shape for SetVendBalanceClose: base64 file parts plus name/value pairs. The
        /// pairs become the procedure's XML once the files are cleared.
        /// </summary>
        public class FilesRaw
        {
            public List<FileRaw> Files = new List<FileRaw>();
            /// <summary>
            /// Serialized under the JSON key BusinessObject, so when turned into XML each pair
            /// becomes its own BusinessObject element.
            /// </summary>
            public List<BusinessObjects> BusinessObject = new List<BusinessObjects>();
        }
        /// <summary>
        /// One uploaded file. FileData is split on its commas and only the text after the first
        /// comma is decoded as base64, as with a data URL; FileType becomes the saved file's
        /// extension.
        /// </summary>
        public class FileRaw
        {
            public string FileData;
            public string FileType; 
            public string FileImage;
        }
        /// <summary>
        /// Name/value pair. SetVendBalanceClose reads the VendID and EndDate pairs from the posted
        /// list and appends a CloseFile pair of its own.
        /// </summary>
        public class BusinessObjects
        {
            public string FieldName;
            public string Value;
        }
        #endregion

        #region Product

        /// <summary>
        /// Returns lookup data and reads no request body. The procedure gets an empty NewDataSet
        /// document, and its first three result tables are renamed ProductClass, MaterialTypes and
        /// InventoryColumns. A result with fewer than three tables throws on the indexer and is
        /// reported by the catch. Like the other web methods, it returns void and the JSON reply is
        /// written by SendResult or SendError.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void InventoryFields()
        {
            try
            {
                CGlobalsERP oGERP;
                // CheckLogin yields the ERP context used for the database call. When it fails, the
                // method answers with code 101 and touches no data.
                if (CheckLogin(out oGERP))
                {
                    CResult oret = ExecuteStoredProc(oGERP, "uspis_GET_InventoryFields", "SM", "<NewDataSet></NewDataSet>", "");
                    // A non-zero retType means the procedure reported a failure. The whole CResult
                    // is sent back unchanged so the caller sees its type and description.
                    if (oret.retType != 0)
                    {
                        SendResult(oret);
                        return;
                    }
                    // The as-cast gives null when retData is not a DataSet, which makes the next
                    // line throw and routes the request to the catch.
                    DataSet oDs = oret.retData as DataSet;
                    oDs.Tables[0].TableName = "ProductClass";
                    oDs.Tables[1].TableName = "MaterialTypes";
                    oDs.Tables[2].TableName = "InventoryColumns";

                    SendResult(oDs);

                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");


            }
            catch (Exception ex)
            {
                // The message of any exception, such as a missing table or column, reaches the
                // caller with code int.MaxValue.
                SendError(int.MaxValue, ex.Message);
            }
        }

        /// <summary>
        /// Passes the JSON request body, converted to XML, to the inventory procedure and returns
        /// the first result table under the key inInventory.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void InventoryInfo()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    String JsonBody = GetJsonBody();
                    // DeserializeXNode wraps the JSON object's properties as child elements of a
                    // NewDataSet root. For example, {"InvtID":"A1"} becomes
                    // <NewDataSet><InvtID>A1</InvtID></NewDataSet>.
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    // Self-closing elements with no content are removed before the call, so the
                    // procedure sees only the fields that carry content.
                    xml.Descendants().Where(e => e.IsEmpty).Remove();


                    CResult oret = ExecuteStoredProc(oGERP, "uspis_GET_InventoryVendorAPI", "SM", xml.ToString(), "");
                    if (oret.retType != 0)
                    {
                        SendResult(oret);
                        return;
                    }

                    DataSet oDs = oret.retData as DataSet;
                    // Only the first table is renamed; any further tables keep their default names
                    // in the JSON.
                    oDs.Tables[0].TableName = "inInventory";
                    SendResult(oDs);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }

        }
        #endregion

        #region Purchase Order

        /// <summary>
        /// Builds a list of Order objects instead of sending the raw DataSet. There is one Order
        /// per header row of the first table, and each holds the detail rows of the second table
        /// whose OrderNo equals the header's.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetOrders()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    List<Order> Orders = new List<Order>();
                    String JsonBody = GetJsonBody();

                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();
                    // The XML built from the body is the procedure's only input, so the filter
                    // fields the caller posts decide which orders come back.
                    CResult oret = ExecuteStoredProc(oGERP, "usppo_SEL_poOrder_LIST_ForVendorSystem", "IN", xml.ToString(), "");

                    if (oret.retType != 0)
                    {
                        SendResult(oret);
                        return;
                    }
                    DataSet oDs = oret.retData as DataSet;
                    oDs.Tables[0].TableName = "poOrder";
                    oDs.Tables[1].TableName = "poOrderItem";

                    // Header fields are copied as strings. Quantities and amounts are passed
                    // through CShared.ToDecimal, and ItemNo on the detail rows through
                    // CShared.ToInt.
                    foreach (DataRow dr in oDs.Tables[0].Rows)
                    {
                        Order order = new Order();
                        order.poOrder.OrderEmpCode = dr["OrderEmpCode"].ToString();
                        order.poOrder.OrderNo = dr["OrderNo"].ToString();
                        order.poOrder.Status = dr["Status"].ToString();
                        order.poOrder.StatusName = dr["StatusName"].ToString();
                        order.poOrder.VendID = dr["VendID"].ToString();
                        order.poOrder.VendorName = dr["VendorName"].ToString();
                        order.poOrder.ShipSiteID = dr["ShipSiteID"].ToString();
                        order.poOrder.ShipSiteName = dr["ShipSiteName"].ToString();
                        order.poOrder.OrderDate = dr["OrderDate"].ToString();
                        order.poOrder.ReqDate = dr["ReqDate"].ToString();
                        order.poOrder.OrderType = dr["OrderType"].ToString();
                        order.poOrder.OrderName = dr["OrderName"].ToString();
                        order.poOrder.TotalOrdUnitQty = CShared.ToDecimal(dr["TotalOrdUnitQty"].ToString());
                        order.poOrder.TotalOrdUnitAmt = CShared.ToDecimal(dr["TotalOrdUnitAmt"].ToString());
                        order.poOrder.OrderEmpCode = dr["OrderEmpCode"].ToString();
                        order.poOrder.OrderEmpFName = dr["OrderEmpFName"].ToString();
                        order.poOrder.BaseTotalOrdUnitQty = CShared.ToDecimal(dr["BaseTotalOrdUnitQty"].ToString());
                        order.poOrder.HexColor = dr["HexColor"].ToString();
                        // DataTable.Select takes a filter expression whose string literals use
                        // single quotes, so quotes inside the key are doubled. An OrderNo of O'1
                        // becomes the filter OrderNo = 'O''1'. A header with no matching detail
                        // rows gets no items added.
                        DataRow[] drSel = oDs.Tables[1].Select("OrderNo = '" + dr["OrderNo"].ToString().Replace("'", "''") + "'");
                        foreach (DataRow drs in drSel)
                        {
                            OrderItem orderitem = new OrderItem();
                            orderitem.OrderItemID = drs["OrderItemID"].ToString();
                            orderitem.OrderNo = drs["OrderNo"].ToString();
                            orderitem.ItemNo = CShared.ToInt(drs["ItemNo"].ToString());
                            orderitem.CpnyID = drs["CpnyID"].ToString();
                            orderitem.SiteID = drs["SiteID"].ToString();
                            orderitem.InvtID = drs["InvtID"].ToString();
                            orderitem.BarCode = drs["BarCode"].ToString();
                            orderitem.UnitID = drs["UnitID"].ToString();
                            orderitem.QtyPerUnit = CShared.ToDecimal(drs["QtyPerUnit"].ToString());
                            orderitem.UnitQty = CShared.ToDecimal(drs["UnitQty"].ToString());
                            orderitem.UnitPrice = CShared.ToDecimal(drs["UnitPrice"].ToString());
                            orderitem.UnitAmt = CShared.ToDecimal(drs["UnitAmt"].ToString());
                            orderitem.OrgPriceUnitID = drs["OrgPriceUnitID"].ToString();
                            orderitem.OrgPrice = CShared.ToDecimal(drs["OrgPrice"].ToString());
                            orderitem.BaseUnitID = drs["BaseUnitID"].ToString();
                            orderitem.BaseUnitQty = CShared.ToDecimal(drs["BaseUnitQty"].ToString());
                            orderitem.BaseUnitPrice = CShared.ToDecimal(drs["BaseUnitPrice"].ToString());
                            orderitem.BaseUnitAmt = CShared.ToDecimal(drs["BaseUnitAmt"].ToString());
                            orderitem.Descr = drs["Descr"].ToString();
                            order.poOrderItem.Add(orderitem);
                        }
                        Orders.Add(order);
                    }
                    // SendResult receives the typed list, so the JSON shape follows the Order and
                    // OrderItem classes rather than the table columns.
                    SendResult(Orders);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");


            }
            catch (Exception ex)
            {
                // If a column named in the mapping is absent from the result, the indexer throws
                // and the whole request ends here with no partial list sent.
                SendError(int.MaxValue, ex.Message);
            }
        }

        #endregion

        #region Purchase Returns
        /// <summary>
        /// Uses the same header/detail assembly as GetOrders for purchase returns. Headers come
        /// from the first table and items from the second, matched on PReturnNo.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetPurchaseReturns()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    List<PurchaseReturns> prs = new List<PurchaseReturns>();
                    String JsonBody = GetJsonBody();

                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();
                    // The result must hold at least two tables, because both are renamed and the
                    // second is searched for items.
                    CResult oret = ExecuteStoredProc(oGERP, "uspws_SELECT_wsPurchaseReturnInquiry_ForVendorSystem", "IN", xml.ToString(), "");

                    if (oret.retType != 0)
                    {
                        SendResult(oret);
                        return;
                    }
                    DataSet oDs = oret.retData as DataSet;
                    oDs.Tables[0].TableName = "wsPurchaseReturn";
                    oDs.Tables[1].TableName = "wsPurchaseReturnItem";

                    foreach (DataRow dr in oDs.Tables[0].Rows)
                    {
                        PurchaseReturns pr = new PurchaseReturns();
                        pr.wsPurchaseReturn.PReturnNo = dr["PReturnNo"].ToString();
                        pr.wsPurchaseReturn.CpnyID = dr["CpnyID"].ToString();
                        pr.wsPurchaseReturn.PerPost = dr["PerPost"].ToString();
                        pr.wsPurchaseReturn.TxnType = dr["TxnType"].ToString();
                        pr.wsPurchaseReturn.TxnDate = dr["TxnDate"].ToString();
                        pr.wsPurchaseReturn.TxnEmpCode = dr["TxnEmpCode"].ToString();
                        pr.wsPurchaseReturn.VendID = dr["VendID"].ToString();
                        pr.wsPurchaseReturn.VendorName = dr["VendorName"].ToString();
                        pr.wsPurchaseReturn.TotalUnitQty = CShared.ToDecimal(dr["TotalUnitQty"].ToString());
                        pr.wsPurchaseReturn.TotalUnitCost = CShared.ToDecimal(dr["TotalUnitCost"].ToString());
                        pr.wsPurchaseReturn.Status = dr["Status"].ToString();
                        pr.wsPurchaseReturn.StatusName = dr["StatusName"].ToString();
                        pr.wsPurchaseReturn.SourceType = dr["SourceType"].ToString();
                        pr.wsPurchaseReturn.SourceNo = dr["SourceNo"].ToString();
                        pr.wsPurchaseReturn.HexColor = dr["HexColor"].ToString();
                        // Items are matched on PReturnNo, with single quotes doubled inside the
                        // filter literal so a key containing a quote still forms a valid
                        // expression.
                        DataRow[] drSel = oDs.Tables[1].Select("PReturnNo = '" + dr["PReturnNo"].ToString().Replace("'", "''") + "'");
                        foreach (DataRow drs in drSel)
                        {
                            PurchaseReturnItem prItem = new PurchaseReturnItem();
                            prItem.PReturnItemID = drs["PReturnItemID"].ToString();
                            prItem.PReturnNo = drs["PReturnNo"].ToString();
                            prItem.ItemNo = CShared.ToInt(drs["ItemNo"].ToString());
                            prItem.PerPost = drs["PerPost"].ToString();
                            prItem.TxnDate = drs["TxnDate"].ToString();
                            prItem.SourceType = drs["SourceType"].ToString();
                            prItem.SourceNo = drs["SourceNo"].ToString();
                            prItem.SourceItemID = drs["SourceItemID"].ToString();
                            prItem.SourceItemNo = drs["SourceItemNo"].ToString();
                            prItem.VendID = drs["VendID"].ToString();
                            prItem.InvtID = drs["InvtID"].ToString();
                            prItem.InvtName = drs["InvtName"].ToString();
                            prItem.BarCode = drs["BarCode"].ToString();
                            prItem.SiteID = drs["SiteID"].ToString();
                            prItem.SiteName = drs["SiteName"].ToString();
                            prItem.BinCode = drs["BinCode"].ToString();
                            prItem.UnitID = drs["UnitID"].ToString();
                            prItem.QtyPerUnit = CShared.ToDecimal(drs["QtyPerUnit"].ToString());
                            prItem.UnitQty = CShared.ToDecimal(drs["UnitQty"].ToString());
                            prItem.UnitCost = CShared.ToDecimal(drs["UnitCost"].ToString());
                            prItem.UnitTotalCost = CShared.ToDecimal(drs["UnitTotalCost"].ToString());
                            prItem.ReturnTypeNo = drs["ReturnTypeNo"].ToString();
                            prItem.ReasonCD = drs["ReasonCD"].ToString();
                            prItem.Acct = drs["Acct"].ToString();
                            prItem.Sub = drs["Sub"].ToString();
                            prItem.BaseUnitID = drs["BaseUnitID"].ToString();
                            prItem.BaseUnitQty = CShared.ToDecimal(drs["BaseUnitQty"].ToString());
                            prItem.BaseUnitCost = CShared.ToDecimal(drs["BaseUnitCost"].ToString());
                            prItem.BaseUnitTotalCost = CShared.ToDecimal(drs["BaseUnitTotalCost"].ToString());
                            prItem.TxnCostID = drs["TxnCostID"].ToString();
                            pr.wsPurchaseReturnItem.Add(prItem);
                        }
                        prs.Add(pr);
                    }
                    // The list is sent even when empty, giving an empty JSON array when no return
                    // headers came back.
                    SendResult(prs);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");


            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region Purchase Price History
        /// <summary>
        /// Returns one entry per price row of the first table. Each entry carries the history rows
        /// of the second table matched on both InvtID and VendID.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetPurchasePriceHistory()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    List<PurchasePriceData> ppds = new List<PurchasePriceData>();
                    String JsonBody = GetJsonBody();

                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();
                    CResult oret = ExecuteStoredProc(oGERP, "uspws_SELECT_poPurchasePriceHistory_ForVendorSystem", "SM", xml.ToString(), "");
                    if (oret.retType != 0)
                    {
                        SendResult(oret);
                        return;
                    }
                    DataSet oDs = oret.retData as DataSet;
                    oDs.Tables[0].TableName = "poPurchasePrice";
                    oDs.Tables[1].TableName = "poPurchasePriceHistory";

                    foreach (DataRow dr in oDs.Tables[0].Rows)
                    {
                        PurchasePriceData ppd = new PurchasePriceData();
                        ppd.poPurchasePrice.BarCode = dr["BarCode"].ToString();
                        ppd.poPurchasePrice.InvtID = dr["InvtID"].ToString();
                        ppd.poPurchasePrice.InvtName = dr["InvtName"].ToString();
                        ppd.poPurchasePrice.VendID = dr["VendID"].ToString();
                        ppd.poPurchasePrice.VendName = dr["VendName"].ToString();
                        ppd.poPurchasePrice.UnitPrice = CShared.ToDecimal(dr["UnitPrice"].ToString());
                        ppd.poPurchasePrice.UnitID = dr["UnitID"].ToString();
                        // Both keys must match, joined with AND, and each key has its quotes
                        // doubled, so A'B becomes 'A''B' in the filter. The same item from two
                        // vendors therefore gets two separate histories.
                        DataRow[] drSel = oDs.Tables[1].Select("InvtID = '" + dr["InvtID"].ToString().Replace("'", "''") + "' AND VendID = '" + dr["VendID"].ToString().Replace("'", "''") + "'");
                        foreach (DataRow drs in drSel)
                        {
                            PurchasePriceHistory pph = new PurchasePriceHistory();
                            pph.PriceDate = drs["PriceDate"].ToString();
                            pph.FromDate = drs["FromDate"].ToString();
                            pph.ToDate = drs["ToDate"].ToString();
                            pph.VendPrice = CShared.ToDecimal(drs["VendPrice"].ToString());
                            pph.UnitPrice = CShared.ToDecimal(drs["UnitPrice"].ToString());
                            ppd.poPurchasePriceHistory.Add(pph);
                        }
                        ppds.Add(ppd);
                    }
                    // History rows are attached only to their own price row; a history row
                    // matching no price row is not sent.
                    SendResult(ppds);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");


            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region System Constants
        /// <summary>
        /// Takes ConstType from the request and sends back the CResult from GetSystemConstants as
        /// it is, whether or not it succeeded. No retType test is made here.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetConstants(string ConstType)
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    CResult oret = GetSystemConstants(oGERP, ConstType);
                    SendResult(oret);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }

        #endregion

        #region InvSites
        /// <summary>
        /// Calls the site procedure with an empty string rather than a NewDataSet document, and
        /// names the first table inSite on success.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetSites()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    // No request body is read, so the result depends only on the logged-in context
                    // held by oGERP.
                    CResult oret = ExecuteStoredProc(oGERP, "usppo_SELECT_SiteID_ForVendorSystem", "SM", "", "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        oDs.Tables[0].TableName = "inSite";
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region VendorBalance
        /// <summary>
        /// Copies each balance row into a VendorBalance.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetVendorBalance()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    String JsonBody = GetJsonBody();

                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();
                    // This call and the other procedure calls below are passed "IN", while some
                    // earlier ones are passed "SM"; the argument is handed to ExecuteStoredProc as
                    // given.
                    CResult oret = ExecuteStoredProc(oGERP, "uspms_SELECT_InvtBalance_ForVendorSystem", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        List<VendorBalance> vbs = new List<VendorBalance>();
                        // The count test only skips the loop. vbs is sent in both cases, so an
                        // empty table yields an empty JSON list rather than an error.
                        if (oDs.Tables[0].Rows.Count > 0)
                        {
                            VendorBalance vb;
                            foreach (DataRow dr in oDs.Tables[0].Rows)
                            {
                                vb = new VendorBalance();
                                vb.VendID = dr["VendID"].ToString();
                                vb.VendName = dr["VendName"].ToString();
                                vb.VendTypeID = dr["VendTypeID"].ToString();

                                vb.InvtID = dr["InvtID"].ToString();
                                vb.BarCode = dr["BarCode"].ToString();
                                vb.InvtName = dr["InvtName"].ToString();
                                vb.ClassID = dr["ClassID"].ToString();
                                vb.ClassName = dr["ClassName"].ToString();
                                vb.MaterialType = dr["MaterialType"].ToString();
                                vb.MaterialName = dr["MaterialName"].ToString();

                                vb.SiteID = dr["SiteID"].ToString();
                                vb.SiteName = dr["SiteName"].ToString();
                                vb.BalQty = CShared.ToDecimal(dr["BalQty"].ToString());
                                vb.BalCost = CShared.ToDecimal(dr["BalCost"].ToString());
                                vb.TotalQty = CShared.ToDecimal(dr["TotalQty"].ToString());
                                vb.TotalCost = CShared.ToDecimal(dr["TotalCost"].ToString());
                                vb.TotalVendCost = CShared.ToDecimal(dr["TotalVendCost"].ToString());
                                vbs.Add(vb);
                            }
                        }
                        // The typed list is sent in place of the DataSet, so the JSON keys follow
                        // VendorBalance.
                        SendResult(vbs);

                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region SalesInfo
        /// <summary>
        /// Builds Sales objects from the first table and attaches matching item rows from the
        /// second by SalesNo. Amounts here go through decimal.Parse, so an empty or non-numeric
        /// cell throws and the whole request ends in the catch. A DBNull cell turns into an empty
        /// string through ToString.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetSalesInfo()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {

                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    // The procedure must return at least two tables, because the item table is
                    // read by index for every sale.
                    CResult oret = ExecuteStoredProc(oGERP, "uspws_GET_psSales_ForVendorSystem", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;

                        List<Sales> sales = new List<Sales>();
                        foreach (DataRow dr in oDs.Tables[0].Rows)
                        {
                            Sales sale = new Sales();
                            if (oDs.Tables[0].Rows.Count > 0)
                            {
                                sale.TotalDueAmount = decimal.Parse(dr["TotalDueAmount"].ToString());
                                sale.TerminalID = dr["TerminalID"].ToString();
                                sale.TxnType = dr["TxnType"].ToString();
                                sale.SiteID = dr["SiteID"].ToString();
                                sale.SiteName = dr["SiteName"].ToString();
                                // NOAT is the due amount divided by 11, rounded to two places and
                                // stored as a string. A due amount of 1100 gives 100, and 250
                                // gives 22.7272… rounded to 22.73. NHAT is fixed at "0" for the
                                // header.
                                sale.NOAT = Math.Round(decimal.Parse(dr["TotalDueAmount"].ToString()) / 11, 2).ToString();
                                sale.NHAT = "0";
                                sale.SalesNo = dr["SalesNo"].ToString();
                                sale.SalesDate = dr["SalesDate"].ToString();
                            }

                            List<SalesItem> items = new List<SalesItem>();
                            // When the item table is empty, every sale gets an empty products
                            // list. Otherwise items are selected by the sale's SalesNo, with null
                            // treated as empty and quotes doubled.
                            if (oDs.Tables[1].Rows.Count > 0)
                            {
                                DataRow[] drSel = oDs.Tables[1].Select("SalesNo = '" + (sale.SalesNo ?? "").Replace("'", "''") + "'");
                                SalesItem item;
                                foreach (DataRow dritem in drSel)
                                {
                                    item = new SalesItem();
                                    item.Qty = decimal.Parse(dritem["Qty"].ToString());
                                    // InvtName is filled from the Descr column of the item row.
                                    item.InvtName = dritem["Descr"].ToString();
                                    item.StandardPrice = decimal.Parse(dritem["StandardPrice"].ToString());
                                    item.ItemDueAmount = decimal.Parse(dritem["ItemDueAmount"].ToString());
                                    // Item NOAT follows the same rule as the header but stays a
                                    // decimal, so an ItemDueAmount of 55 gives 5. Item NHAT is
                                    // read from the NHATAmt column instead of being fixed.
                                    item.NOAT = Math.Round(decimal.Parse(dritem["ItemDueAmount"].ToString()) / 11, 2);
                                    item.NHAT = decimal.Parse(dritem["NHATAmt"].ToString());

                                    item.InvtID = dritem["InvtID"].ToString();
                                    item.BarCode = dritem["BarCode"].ToString();
                                    items.Add(item);
                                }
                            }

                            sale.products = items;
                            sales.Add(sale);
                        }

                        // The list keeps the row order of the first table, with each sale's items
                        // in the order Select returned them.
                        SendResult(sales);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region Vendor
        /// <summary>
        /// Passes the body as XML to the vendor procedure and returns its first table as apVendor.
        /// Any later tables keep default names.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetVendors()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {

                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    // Failure sends the procedure's CResult back unchanged, as in the other read
                    // methods.
                    CResult oret = ExecuteStoredProc(oGERP, "usppo_GET_Vendors_ForVendorSystem", "SM", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        oDs.Tables[0].TableName = "apVendor";
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region APARTransaction
        /// <summary>
        /// Returns a single VendorAPARDoc. Its balances come from the first row of the first table,
        /// and it holds one Transaction per row of the second table. When the first table is empty,
        /// Rows[0] throws and the catch replies with int.MaxValue.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetDocs()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {

                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    // The result must hold two tables; a missing second table throws when renaming
                    // it.
                    CResult oret = ExecuteStoredProc(oGERP, "uspcm_ReportARAP_TxnForVendorSystem", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        oDs.Tables[0].TableName = "Doc";
                        oDs.Tables[1].TableName = "DocItem";

                        VendorAPARDoc vad = new VendorAPARDoc();
                        vad.CpnyID = oDs.Tables[0].Rows[0]["CpnyID"].ToString();
                        vad.VendID = oDs.Tables[0].Rows[0]["VendID"].ToString();
                        // Convert.ToDecimal on a string parses with the current culture and throws
                        // on an empty string, which is what a DBNull cell yields through ToString.
                        vad.BeginBalance = Convert.ToDecimal(oDs.Tables[0].Rows[0]["BeginBalance"].ToString());
                        vad.TotalTransactionAmt = Convert.ToDecimal(oDs.Tables[0].Rows[0]["TotalTransactionAmt"].ToString());
                        vad.EndBalance = Convert.ToDecimal(oDs.Tables[0].Rows[0]["EndBalance"].ToString());
                        vad.CrAmt = Convert.ToDecimal(oDs.Tables[0].Rows[0]["CrAmt"].ToString());
                        vad.DrAmt = Convert.ToDecimal(oDs.Tables[0].Rows[0]["DrAmt"].ToString());
                        vad.transactions = new List<Transaction>();

                        // Transactions keep the row order of the second table and are not matched
                        // against the header, so every detail row is included.
                        foreach (DataRow dr in oDs.Tables[1].Rows)
                        {
                            Transaction t = new Transaction();
                            t.DocNo = dr["DocNo"].ToString();
                            t.PerPost = dr["PerPost"].ToString();
                            t.DocType = dr["DocType"].ToString();
                            t.TxnDate = dr["TxnDate"].ToString();
                            t.TxnEmpCode = dr["TxnEmpCode"].ToString();
                            t.TotalAmt = Convert.ToDecimal(dr["TotalAmt"].ToString());
                            t.Acct = dr["Acct"].ToString();
                            t.Sub = dr["Sub"].ToString();
                            t.Status = dr["Status"].ToString();
                            t.StatusName = dr["StatusName"].ToString();
                            t.Descr = dr["Descr"].ToString();
                            t.BeginBalance = Convert.ToDecimal(dr["BeginBalance"].ToString());
                            t.CrAmt = Convert.ToDecimal(dr["CrAmt"].ToString());
                            t.DrAmt = Convert.ToDecimal(dr["DrAmt"].ToString());
                            t.EndBalance = Convert.ToDecimal(dr["EndBalance"].ToString());

                            vad.transactions.Add(t);
                        }

                        SendResult(vad);

                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region Invoice
        /// <summary>
        /// Handles a posted list of invoices one at a time. For each invoice it saves file parts
        /// when RowStatus is U, puts the saved path into AttachFileName, serializes the invoice to
        /// XML and calls the invoice procedure, adding one InvoiceResult per invoice. A procedure
        /// failure on one invoice does not stop the others. An exception stops the loop, and the
        /// results gathered so far are not sent.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SetInvoice(List<Invoice> invoices)
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    List<InvoiceResult> oinvrs = new List<InvoiceResult>();

                    foreach (var invoice in invoices)
                    {
                        // Cleared per invoice so AttachFileName never carries the path saved for
                        // the previous invoice.
                        invoicefilepathname = "";
                        // Files are written only for RowStatus "U". Invoices with any other status
                        // go to the procedure with an empty AttachFileName.
                        if (invoice.RowStatus == "U")
                        {
                            foreach (FileRawInv file in invoice.Files)
                            {
                                // FileData is split on commas, and only the part after the first
                                // comma is decoded, as in data:application/pdf;base64,AAAA. A
                                // value without a comma is skipped.
                                string[] filedata = file.FileData.Split(',');
                                if (filedata.Length > 1)
                                {
                                    // Each save replaces invoicefilepathname, so AttachFileName
                                    // holds the path of the last file saved. Every file for one
                                    // invoice is named InvoiceNo plus its own FileType.
                                    SaveFile(0, filedata[1], file.FileType, invoice.InvoiceNo);
                                }
                            }
                        }

                        invoice.AttachFileName = invoicefilepathname;

                        String JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(invoice);
                        // The serialized invoice becomes the value of a NewDataSet property, so
                        // DeserializeXNode, called without a root name, makes NewDataSet the root
                        // with the invoice's properties as children. Empty elements are not
                        // stripped on this path.
                        JSONString = "{ \"NewDataSet\":" + JSONString + "}";
                        var xml = JsonConvert.DeserializeXNode(JSONString);
                        string xmlstr = xml.ToString();

                        InvoiceResult oinvr;

                        // Each invoice is its own procedure call, so earlier invoices stay
                        // processed even if a later one fails.
                        CResult oret = ExecuteStoredProc(oGERP, "uspis_MOD_apInvoice", "IN", xmlstr, "");
                        if (oret.retType == 0)
                        {
                            DataSet oDs = oret.retData as DataSet;

                            oinvr = new InvoiceResult();
                            oinvr.Status = invoice.Status;
                            // On success, InvoiceNo is read from the first returned row rather
                            // than taken from the posted invoice. An empty result table makes
                            // Rows[0] throw into the catch.
                            oinvr.InvoiceNo = oDs.Tables[0].Rows[0]["InvoiceNo"].ToString();
                            oinvr.ResultType = oret.retType;
                            oinvr.ResultDescr = oret.retDesc;

                            oinvrs.Add(oinvr);
                        }
                        else
                        {
                            oinvr = new InvoiceResult();
                            oinvr.Status = invoice.Status;
                            // On failure, the posted InvoiceNo is echoed back together with the
                            // procedure's error type and text.
                            oinvr.InvoiceNo = invoice.InvoiceNo;
                            oinvr.ResultType = oret.retType;
                            oinvr.ResultDescr = oret.retDesc;
                            oinvrs.Add(oinvr);
                        }

                    }
                    SendResult(oinvrs);

                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }

        #endregion

        #region InvtRequest

        /// <summary>
        /// For each request, saves its file parts according to FileImage, writes the saved paths
        /// onto the request, serializes it to XML and calls the vendor-request procedure. One
        /// response per request is returned.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SetInvtRequest(List<InvtRequest> requests)
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    List<InvtRequestResponse> oresponses = new List<InvtRequestResponse>();
                    foreach (var request in requests)
                    {
                        // Unlike SetInvoice, files are saved for every request regardless of its
                        // status.
                        foreach (FileRawInv file in request.Files)
                        {
                            string[] filedata = file.FileData.Split(',');
                            if (filedata.Length > 1)
                            {
                                // FileImage picks the folder and the request field. Y goes to the
                                // image folder and PicturePath, D to the doc folder and DocPath,
                                // and A to the ADoc folder and ADocPath. Any other value saves
                                // nothing. All files are named BarCode plus FileType.
                                if (file.FileImage == "Y")
                                { 
                                    SaveFile(2, filedata[1], file.FileType, request.BarCode);
                                    // The field is copied right after SaveFile, while it still
                                    // holds this file's path.
                                    request.PicturePath = invImgfilepathname;
                                }
                                if (file.FileImage == "D")
                                {
                                    SaveFile(3, filedata[1], file.FileType, request.BarCode);
                                    request.DocPath = invDocfilepathname;
                                }
                                if (file.FileImage == "A")
                                {
                                    SaveFile(4, filedata[1], file.FileType, request.BarCode);
                                    request.ADocPath = invADocfilepathname;
                                }
                            }
                        }

                        String JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                        JSONString = "{ \"NewDataSet\":" + JSONString + "}";
                        // The request, now carrying its saved paths, becomes the XML under the
                        // NewDataSet root, in the same way as in SetInvoice.
                        var xml = JsonConvert.DeserializeXNode(JSONString);
                        string xmlstr = xml.ToString();

                        InvtRequestResponse oresponse = new InvtRequestResponse();

                        CResult oret = ExecuteStoredProc(oGERP, "uspis_MOD_apVendorRequest", "SM", xmlstr, "");
                        if (oret.retType == 0)
                        {
                            DataSet oDs = oret.retData as DataSet;

                            // On success the response is filled from the first returned row,
                            // including the PicturePath and DocPath the procedure returns. BoxQty
                            // goes through Convert.ToDecimal and throws on an empty cell.
                            oresponse.RequestID = oDs.Tables[0].Rows[0]["RequestID"].ToString();
                            oresponse.BarCode = oDs.Tables[0].Rows[0]["BarCode"].ToString();
                            oresponse.DescrEng = oDs.Tables[0].Rows[0]["DescrEng"].ToString();
                            oresponse.BoxQty = Convert.ToDecimal(oDs.Tables[0].Rows[0]["BoxQty"].ToString());
                            oresponse.ReasonDescr = oDs.Tables[0].Rows[0]["ReasonDescr"].ToString();
                            oresponse.SaveState = oDs.Tables[0].Rows[0]["SaveState"].ToString();
                            oresponse.PicturePath = oDs.Tables[0].Rows[0]["PicturePath"].ToString();
                            oresponse.DocPath = oDs.Tables[0].Rows[0]["DocPath"].ToString();
                            oresponse.ResultType = oret.retType;
                            oresponse.ResultDescr = oret.retDesc;
                        }
                        else
                        {
                            // On failure only the posted RequestID and the procedure's error type
                            // and text are set; the other response fields stay at their defaults.
                            oresponse.RequestID = request.RequestID;
                            oresponse.ResultType = oret.retType;
                            oresponse.ResultDescr = oret.retDesc;
                        }
                        oresponses.Add(oresponse);
                    }

                    SendResult(oresponses);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");

            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region InvtPrice

        /// <summary>
        /// Follows the same flow as SetInvtRequest against the same procedure. Here every file
        /// part, whatever its FileImage, is saved to the doc folder and its path stored in DocPath.
        /// The response carries RequestID, BarCode and PurchasePrice.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json)]
        public void SetInvtPrice(List<PriceRequest> requests)
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    List<PriceRequestResponse> opriceres = new List<PriceRequestResponse>();
                    foreach (var request in requests)
                    {
                        // A new response object is made per request and added to the list whether
                        // the call succeeded or failed.
                        PriceRequestResponse oprice = new PriceRequestResponse();
                        foreach (FileRawInv file in request.Files)
                        {
                            string[] filedata = file.FileData.Split(',');
                            if (filedata.Length > 1)
                            {
                                // Several files on one request are all named after BarCode, so
                                // DocPath ends up with the last one saved.
                                SaveFile(3, filedata[1], file.FileType, request.BarCode);
                                request.DocPath = invDocfilepathname;
                            }
                        }

                        String JSONString = Newtonsoft.Json.JsonConvert.SerializeObject(request);
                        JSONString = "{ \"NewDataSet\":" + JSONString + "}";
                        var xml = JsonConvert.DeserializeXNode(JSONString);
                        string xmlstr = xml.ToString();

                        CResult oret = ExecuteStoredProc(oGERP, "uspis_MOD_apVendorRequest", "SM", xmlstr, "");
                        if (oret.retType == 0)
                        {
                            DataSet oDs = oret.retData as DataSet;

                            oprice.RequestID = oDs.Tables[0].Rows[0]["RequestID"].ToString();
                            oprice.BarCode = oDs.Tables[0].Rows[0]["BarCode"].ToString();
                            // PurchasePrice is parsed with Convert.ToDecimal, so an empty cell in
                            // the returned row throws and ends the whole batch in the catch.
                            oprice.PurchasePrice = Convert.ToDecimal(oDs.Tables[0].Rows[0]["PurchasePrice"].ToString());
                            oprice.ResultType = oret.retType;
                            oprice.ResultDescr = oret.retDesc;
                        }
                        else
                        {
                            oprice.RequestID = request.RequestID;
                            oprice.ResultType = oret.retType;
                            oprice.ResultDescr = oret.retDesc;
                        }
                        opriceres.Add(oprice);
                    }
                    SendResult(opriceres);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");

            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region GET Invoice
        /// <summary>
        /// Passes the body as XML to the invoice read procedure and returns the first table as
        /// invoicelist.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetInvoice()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {

                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    CResult oret = ExecuteStoredProc(oGERP, "uspis_GET_apInvoice", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        oDs.Tables[0].TableName = "invoicelist";
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region Get InvtRequest
        /// <summary>
        /// Passes the body as XML to the vendor-request read procedure and returns the first table
        /// as apVendorRequest.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetVendorRequest()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {

                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    CResult oret = ExecuteStoredProc(oGERP, "uspis_Get_apVendorRequest", "SM", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        oDs.Tables[0].TableName = "apVendorRequest"; 
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region Get Vendor Unit
        /// <summary>
        /// Reads no request body: runs ExecuteQuery for SM_062 with an empty NewDataSet and returns
        /// the first table as inUnit.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetUnitID()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {                  
                    CResult oret = ExecuteQuery(oGERP, "SM_062", "SM", "<NewDataSet/>", "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        oDs.Tables[0].TableName = "inUnit";
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region Get Vendor InfoForInvoice
        /// <summary>
        /// Passes the body as XML to the invoice-info procedure and returns the first table as
        /// vendInfo.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetInfoForInvoice()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    CResult oret = ExecuteStoredProc(oGERP, "uspis_GET_InfoForInvoice", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        oDs.Tables[0].TableName = "vendInfo";
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region Polist Report
        /// <summary>
        /// Sends the body to ExecuteQuery rather than ExecuteStoredProc and returns the DataSet
        /// with its default table names, since none are renamed here.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetpoReportData()
        {

            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    CResult oret = ExecuteQuery(oGERP, "usppo_ReportPurchaseOrderItem_v2", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region Set Dashboard
        /// <summary>
        /// Reads dashboard data: the body goes to ExecuteQuery, and the resulting tables are
        /// renamed for JSON. Each of the first five names is set only when a table exists at that
        /// index.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void SetDashboard()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {

                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    CResult oret = ExecuteQuery(oGERP, "uspis_GET_dashBoardData", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        if (oDs.Tables.Count > 0) oDs.Tables[0].TableName = "totalvalue";
                        if (oDs.Tables.Count > 1) oDs.Tables[1].TableName = "salesandreceipts";
                        if (oDs.Tables.Count > 2) oDs.Tables[2].TableName = "topsales";
                        if (oDs.Tables.Count > 3) oDs.Tables[3].TableName = "topinventory";
                        if (oDs.Tables.Count > 4) oDs.Tables[4].TableName = "orderandreceipts";
                        // These two names are set after the fixed ones and counted from the end.
                        // With seven tables, index 4 becomes apvendor in place of
                        // orderandreceipts, index 5 becomes apvendcontract, and index 6 keeps its
                        // default name. With five tables they replace topsales and topinventory.
                        // With fewer than three tables the negative index throws into the catch.
                        oDs.Tables[oDs.Tables.Count - 3].TableName = "apvendor";
                        oDs.Tables[oDs.Tables.Count - 2].TableName = "apvendcontract";
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");

            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }

        #endregion

        #region VendorSales
        /// <summary>
        /// Names up to five tables hdr, aphdr, apdtl, invoicedtl and vendclose. Tables past the
        /// fifth keep default names, and a shorter set is sent as it came.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetVendorSales()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    CResult oret = ExecuteStoredProc(oGERP, "uspin_GET_VendorSales", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        if (oDs.Tables.Count > 0) oDs.Tables[0].TableName = "hdr";
                        if (oDs.Tables.Count > 1) oDs.Tables[1].TableName = "aphdr";
                        if (oDs.Tables.Count > 2) oDs.Tables[2].TableName = "apdtl";
                        if (oDs.Tables.Count > 3) oDs.Tables[3].TableName = "invoicedtl";
                        if (oDs.Tables.Count > 4) oDs.Tables[4].TableName = "vendclose";
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");

            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region GetDocForBalance
        /// <summary>
        /// Passes the body as XML to the balance-document procedure and names up to two tables hdr
        /// and dtl.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetDocForBalance()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    String JsonBody = GetJsonBody();
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    CResult oret = ExecuteStoredProc(oGERP, "uspin_GET_DocForBalance", "IN", xml.ToString(), "");
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        if (oDs.Tables.Count > 0) oDs.Tables[0].TableName = "hdr";
                        if (oDs.Tables.Count > 1) oDs.Tables[1].TableName = "dtl";
                        SendResult(oDs);
                    }
                    else
                    {
                        SendResult(oret);
                    }
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        #region SetVendBalanceClose
        /// <summary>
        /// Reads a FilesRaw body, takes VendID and EndDate from its pairs, and saves each file part
        /// under the close folder. It then adds the saved path as a CloseFile pair, clears the
        /// files and sends the remaining pairs as XML to the balance-close procedure. A procedure
        /// failure is answered with SendError code 102 and the procedure's description, not with
        /// the CResult.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void SetVendBalanceClose()
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {
                    String JsonBody = GetJsonBody();
                    // The body is deserialized into FilesRaw rather than converted straight to
                    // XML, so the file parts can be taken out before the procedure call.
                    FilesRaw fraw = JsonConvert.DeserializeObject<FilesRaw>(JsonBody);
                    string VendID = "";
                    string EndDate = "";
                    // Later pairs with the same FieldName overwrite earlier ones. EndDate has its
                    // dots removed, so 1.2.3 becomes 123. A null Value on the EndDate pair throws
                    // on Replace.
                    foreach (BusinessObjects bo in fraw.BusinessObject)
                    {
                        if(bo.FieldName == "VendID")
                        {
                            VendID = bo.Value;
                        }else if(bo.FieldName == "EndDate")
                            EndDate = bo.Value.Replace(".", "");
                    } 
                    foreach (FileRaw f in fraw.Files)
                    {
                        string[] filedata = f.FileData.Split(',');
                        if (filedata.Length > 1)
                        {
                            // The file name is VendID, an underscore and EndDate. If a pair was
                            // missing, its part is empty; for example, V1_ is used when no EndDate
                            // came.
                            SaveFile(1, filedata[1], f.FileType, VendID + "_" + EndDate);
                        }
                    }
                    // CloseFile takes closefilepathname, which holds the last close file written
                    // by this instance, or its empty initial value when nothing was saved.
                    BusinessObjects b = new BusinessObjects();
                    b.FieldName = "CloseFile";
                    b.Value = closefilepathname; 
                    fraw.BusinessObject.Add(b);
                    // Files are cleared before serializing so the base64 content is not placed in
                    // the procedure's XML.
                    fraw.Files.Clear();

                    JsonBody = JsonConvert.SerializeObject(fraw);
                    // The serialized FilesRaw becomes a NewDataSet root with one BusinessObject
                    // element per pair, each holding FieldName and Value children.
                    XDocument xml = JsonConvert.DeserializeXNode(JsonBody, "NewDataSet");
                    xml.Descendants().Where(e => e.IsEmpty).Remove();

                    CResult oret = ExecuteStoredProc(oGERP, "uspis_MOD_apVendBalanceClose", "IN", xml.ToString(), ""); 
                    if (oret.retType == 0)
                    {
                        DataSet oDs = oret.retData as DataSet;
                        // The rename is guarded by a count test, so an empty DataSet is still sent
                        // as a successful reply.
                        if (oDs.Tables.Count > 0) oDs.Tables[0].TableName = "apVendBalanceClose";
                        SendResult(oDs);
                    }
                    else
                        SendError(102, oret.retDesc);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");

            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }


        /// <summary>
        /// Decodes base64 text and writes it to the base folder, then a yyyyMMdd folder, then
        /// filename.filetype. doctype picks the base folder and the instance field that receives
        /// the full path: 0 invoice, 1 close, 2 image, 3 doc, 4 ADoc. Any other doctype writes
        /// nothing and updates no field. An existing file at the same path is replaced, and errors,
        /// including invalid base64, reach the caller.
        /// </summary>
        private void SaveFile(int doctype, string filedata, string filetype, string filename)
        {
            try
            {
                // Uses the local date. The check that follows resolves the date folder, and the
                // date folder joined with name.type, against the current directory. It throws
                // ArgumentException unless the second starts with the first plus a separator, so a
                // name such as ..\x or an absolute path is rejected before any write, while a\b
                // passes into a subfolder.
                string date = DateTime.Now.ToString("yyyyMMdd");
                // The file name stays inside the day's folder.
                if (!Path.GetFullPath(Path.Combine(date, filename + "." + filetype)).StartsWith(Path.GetFullPath(date) + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                    throw new ArgumentException("Файлын нэр буруу байна: " + filename + "." + filetype);
                byte[] file;
                FileInfo fileinfo;
                switch (doctype)
                {
                    case 0: //Invoice
                        // The field is set before decoding, so it already holds this path even if
                        // decoding or writing then throws.
                        invoicefilepathname = Path.Combine(invoicepath, date, filename + "." + filetype);
                        file = Convert.FromBase64String(filedata);
                        fileinfo = new FileInfo(invoicefilepathname);
                        // The test is made on the file path itself, so when no directory has that
                        // name Create runs. DirectoryInfo.Create does nothing when the folder
                        // already exists, which lets the day folder be made on its first file.
                        if (!Directory.Exists(invoicefilepathname))
                            fileinfo.Directory.Create();

                        // WriteAllBytes creates the file or overwrites one with the same name
                        // saved earlier that day.
                        File.WriteAllBytes(fileinfo.FullName, file);
                        break;

                    case 1: //Balance close
                        // Same steps under the close folder; SetVendBalanceClose reads
                        // closefilepathname once the save loop ends.
                        closefilepathname = Path.Combine(closefilepath, date, filename + "." + filetype);
                        file = Convert.FromBase64String(filedata);
                        fileinfo = new FileInfo(closefilepathname);
                        if (!Directory.Exists(closefilepathname))
                            fileinfo.Directory.Create();

                        File.WriteAllBytes(fileinfo.FullName, file);
                        break;
                    case 2: //Image
                        // Same steps under the image folder; SetInvtRequest copies the path into
                        // PicturePath.
                        invImgfilepathname = Path.Combine(invimgpath, date, filename + "." + filetype);
                        file = Convert.FromBase64String(filedata);
                        fileinfo = new FileInfo(invImgfilepathname);
                        if (!Directory.Exists(invImgfilepathname))
                            fileinfo.Directory.Create();

                        File.WriteAllBytes(fileinfo.FullName, file);
                        break;
                    case 3: //Doc
                        // Same steps under the doc folder, used by both SetInvtRequest and
                        // SetInvtPrice for DocPath.
                        invDocfilepathname = Path.Combine(invdocpath, date, filename + "." + filetype);
                        file = Convert.FromBase64String(filedata);
                        fileinfo = new FileInfo(invDocfilepathname);
                        if (!Directory.Exists(invDocfilepathname))
                            fileinfo.Directory.Create();

                        File.WriteAllBytes(fileinfo.FullName, file);
                        break;
                    case 4: //ADoc
                        // Same steps under the ADoc folder; SetInvtRequest copies the path into
                        // ADocPath.
                        invADocfilepathname = Path.Combine(invadocpath, date, filename + "." + filetype);
                        file = Convert.FromBase64String(filedata);
                        fileinfo = new FileInfo(invADocfilepathname);
                        if (!Directory.Exists(invADocfilepathname))
                            fileinfo.Directory.Create();

                        File.WriteAllBytes(fileinfo.FullName, file);
                        break;
                }
            }
            catch (Exception)
            {
                // Rethrows the exception unchanged so the calling web method's catch reports it
                // with its original message.
                throw;
            }
        }
        #endregion

        #region Get File 

        /// <summary>
        /// After CheckLogin, returns the file at filepath as base64 along with its extension. This
        /// happens only if IsInFileFolders places the path under one of the five upload folders and
        /// the file exists; otherwise the reply is code 500 with a not-found message.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetFile(string filepath)
        {
            try
            {
                CGlobalsERP oGERP;
                if (CheckLogin(out oGERP))
                {

                    // The folder test runs before File.Exists, so no existence check is made for
                    // paths outside the upload folders.
                    if (!IsInFileFolders(filepath) || !File.Exists(filepath))
                    {
                        SendError(500, "Файл олдсонгүй!.");
                        return;
                    }

                    // GetExtension keeps the dot, giving .pdf for example, or an empty string when
                    // the name has no extension.
                    string ext = Path.GetExtension(filepath);
                    // The whole file is read into memory before encoding. Base64 text is about
                    // four thirds of the byte count, so 3 MB of file becomes about 4 MB of JSON
                    // text.
                    byte[] fileBytes = System.IO.File.ReadAllBytes(filepath);
                    string FileBase64 = Convert.ToBase64String(fileBytes);
                    FileResponse oFileResponse = new FileResponse();
                    oFileResponse.File = FileBase64;
                    oFileResponse.Format = ext;

                    SendResult(oFileResponse);
                }
                else
                    SendError(101, "Нэвтэрч чадсангүй!.");

            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Gives the same response as GetFile but makes no CheckLogin call, so the folder test and
        /// the existence test are the only conditions before the read.
        /// </summary>
        [WebMethod(EnableSession = true)]
        [System.Web.Script.Services.ScriptMethod(ResponseFormat = System.Web.Script.Services.ResponseFormat.Json, UseHttpGet = true)]
        public void GetFileERP(string filepath)
        {
            try 
            {
                if (!IsInFileFolders(filepath) || !File.Exists(filepath))
                {
                    SendError(500, "Файл олдсонгүй!.");
                    return;
                }

                string ext = Path.GetExtension(filepath);
                byte[] fileBytes = System.IO.File.ReadAllBytes(filepath);
                string FileBase64 = Convert.ToBase64String(fileBytes);
                FileResponse oFileResponse = new FileResponse();
                oFileResponse.File = FileBase64;
                oFileResponse.Format = ext;

                SendResult(oFileResponse); 
            }
            catch (Exception ex)
            {
                SendError(int.MaxValue, ex.Message);
            }
        }

        /// <summary>
        /// Resolves filepath to a full path, with relative paths taken against the current
        /// directory and .. segments collapsed. It accepts the path only when it starts, ignoring
        /// case, with one of the five base folders plus a trailing separator. Null, empty and paths
        /// that GetFullPath rejects give false.
        /// </summary>
        private static bool IsInFileFolders(string filepath)
        {
            if (string.IsNullOrEmpty(filepath))
                return false;
            try
            {
                string full = Path.GetFullPath(filepath);
                foreach (string basePath in new[] { invoicepath, closefilepath, invimgpath, invdocpath, invadocpath })
                {
                    // Trimming and then adding one separator leaves each root with exactly one
                    // trailing separator. That separator blocks prefix matches, so
                    // C:\WebFiles\InvoiceOld\a.pdf does not match the root C:\WebFiles\Invoice\.
                    string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            catch (Exception)
            {
                // An exception from GetFullPath, such as one for a path with invalid characters,
                // counts as outside the folders, so the callers answer not found.
                return false;
            }
            return false;
        }
    }
}
