using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;

namespace VendorSystemService.Tests
{
    /// <summary>
    /// The "service" collection makes every test here share one ServiceFixture, and so one service
    /// process and one data folder. xUnit runs the tests of one collection one after another. The
    /// tests depend on that, because each Answers call replaces the answer files of the test before
    /// it.
    /// </summary>
    [Collection("service")]
    public class JobTests
    {
        /// <summary>
        /// This is the description that GetFile and GetFileERP return for a path outside their
        /// folders or for a file that is not there. The tests below assert it with error code 500.
        /// </summary>
        private const string NotFound = "Файл олдсонгүй!.";
        /// <summary>
        /// These are space-separated column lists for Row. A test overrides only the columns it
        /// checks and leaves every other column as "1", so all the columns the service reads are
        /// present.
        /// </summary>
        private const string OrderColumns = "OrderNo Status StatusName VendID VendorName ShipSiteID ShipSiteName OrderDate ReqDate OrderType OrderName TotalOrdUnitQty TotalOrdUnitAmt OrderEmpCode OrderEmpFName BaseTotalOrdUnitQty HexColor";
        private const string OrderItemColumns = "OrderItemID OrderNo ItemNo CpnyID SiteID InvtID BarCode UnitID QtyPerUnit UnitQty UnitPrice UnitAmt OrgPriceUnitID OrgPrice BaseUnitID BaseUnitQty BaseUnitPrice BaseUnitAmt Descr";
        private const string ReturnColumns = "PReturnNo CpnyID PerPost TxnType TxnDate TxnEmpCode VendID VendorName TotalUnitQty TotalUnitCost Status StatusName SourceType SourceNo HexColor";
        private const string ReturnItemColumns = "PReturnItemID PReturnNo ItemNo PerPost TxnDate SourceType SourceNo SourceItemID SourceItemNo VendID InvtID InvtName BarCode SiteID SiteName BinCode UnitID QtyPerUnit UnitQty UnitCost UnitTotalCost ReturnTypeNo ReasonCD Acct Sub BaseUnitID BaseUnitQty BaseUnitCost BaseUnitTotalCost TxnCostID";
        private const string PriceColumns = "BarCode InvtID InvtName VendID VendName UnitPrice UnitID";
        private const string HistoryColumns = "PriceDate FromDate ToDate VendPrice UnitPrice InvtID VendID";
        private const string BalanceColumns = "VendID VendName VendTypeID InvtID BarCode InvtName ClassID ClassName MaterialType MaterialName SiteID SiteName BalQty BalCost TotalQty TotalCost TotalVendCost";
        private const string SaleColumns = "TotalDueAmount TerminalID TxnType SiteID SiteName SalesNo SalesDate";
        private const string SaleItemColumns = "SalesNo Qty Descr StandardPrice ItemDueAmount NHATAmt InvtID BarCode";
        private const string DocColumns = "CpnyID VendID BeginBalance TotalTransactionAmt EndBalance CrAmt DrAmt";
        private const string DocItemColumns = "DocNo PerPost DocType TxnDate TxnEmpCode TotalAmt Acct Sub Status StatusName Descr BeginBalance CrAmt DrAmt EndBalance";

        private readonly ServiceFixture _fx;
        /// <summary>
        /// This is the day folder, in the form yyyyMMdd, that the saved-file paths asserted below
        /// contain.
        /// </summary>
        private readonly string _today = DateTime.Now.ToString("yyyyMMdd");

        public JobTests(ServiceFixture fx) => _fx = fx;

        /// <summary>One row of a table as DataSet XML: each column holds "1" unless set as Name=value.</summary>
        private static string Row(string table, string columns, string set = "")
        {
            var values = columns.Split(' ').ToDictionary(c => c, c => "1");
            // Each Name=value item overrides a column or adds a new one. A value cannot contain a
            // space. Only the text between the first and second '=' is kept.
            foreach (var pair in set.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(s => s.Split('=')))
                values[pair[0]] = pair[1];
            // Values are written without XML escaping, so they must be plain text.
            return "<" + table + ">" + string.Concat(values.Select(v => $"<{v.Key}>{v.Value}</{v.Key}>")) + "</" + table + ">";
        }

        /// <summary>
        /// NewDataSet is the element name a DataSet uses when it has no name of its own. Rows of
        /// different element names inside it become separate tables.
        /// </summary>
        private static string Ds(params string[] rows) => "<NewDataSet>" + string.Concat(rows) + "</NewDataSet>";

        /// <summary>
        /// The base64 payload is the UTF-8 bytes of type itself, so File("pdf") uploads a file
        /// whose content is the text "pdf". The image argument fills FileImage, which
        /// SetInvtRequest uses to choose a folder.
        /// </summary>
        private static string File(string type, string image = "") =>
            $"{{\"FileData\":\"data:x;base64,{Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(type))}\",\"FileType\":\"{type}\",\"FileImage\":\"{image}\"}}";

        /// <summary>
        /// GetFileERP is sent with no Authorization header (auth null). GetFile is sent with the
        /// sample user's bearer token (auth ""). So AssertSaved checks files through a call made
        /// without any token.
        /// </summary>
        private JsonNode GetFile(string method, string path) =>
            _fx.Call(method, query: "?filepath=" + Uri.EscapeDataString(path), auth: method == "GetFileERP" ? null : "");

        private void AssertSaved(string path, string type)
        {
            // The saved file must come back with its bytes in File, which is compared as base64 of
            // the type text, and with Format equal to "." plus the type.
            JsonNode file = GetFile("GetFileERP", path)["data"];
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(type)), (string)file["File"]);
            Assert.Equal("." + type, (string)file["Format"]);
        }

        [Fact]
        public void Login_GivesBearerToken_AndRefusesWrongOrMissingCredentials()
        {
            // A correct login gives a 32-character bearer token that expires in 1800 seconds.
            JsonNode ok = _fx.Login("demo", "demo123");
            Assert.Equal(32, ((string)ok["access_token"]).Length);
            Assert.Equal("bearer", (string)ok["token_type"]);
            Assert.Equal(1800, (int)ok["expires_in"]);

            JsonNode wrong = _fx.Login("demo", "nope");
            Assert.Equal(401, (int)wrong["error_code"]);
            Assert.Equal("Хэрэглэгчийн нэр эсвэл нууц үг буруу байна.", (string)wrong["description"]);

            JsonNode none = _fx.Call("Login", verb: HttpMethod.Post, auth: null);
            Assert.Equal(401, (int)none["error_code"]);
            Assert.Equal("Unauthorized", (string)none["description"]);
        }

        [Fact]
        public void RemoteLogin_CompanyFromQueryReachesLaterErpCalls()
        {
            // RemoteLogin takes the company, the ERP server address and the version from the
            // query, and the credentials from the Basic header.
            JsonNode login = _fx.Call("RemoteLogin", "{}", "?cpnyid=07&remoteip=127.0.0.1&remoteport=8000&version=1.2",
                auth: ServiceFixture.Basic("demo", "demo123"));
            string token = (string)login["access_token"];
            Assert.NotNull(token);

            // A second RemoteLogin by the same user to another port is refused with 401 and no
            // token, while the first session still stands.
            JsonNode otherServer = _fx.Call("RemoteLogin", "{}", "?cpnyid=07&remoteip=127.0.0.1&remoteport=9000&version=1.2",
                auth: ServiceFixture.Basic("demo", "demo123"));
            Assert.Equal(401, (int)otherServer["error_code"]);
            Assert.Null(otherServer["access_token"]);

            // With all answers cleared, GetVendors' procedure gets its own parameters back. So
            // apVendor shows the VendID from the body, and Permission shows company "07" from the
            // RemoteLogin query and the user. This proves the remote session's company reaches
            // later ERP calls.
            _fx.Answers();
            JsonNode data = _fx.Call("GetVendors", "{\"VendID\":\"V9\"}", auth: "Bearer " + token)["data"];
            Assert.Equal("V9", (string)data["apVendor"][0]["VendID"]);
            Assert.Equal("07", (string)data["Permission"][0]["CpnyID"]);
            Assert.Equal("demo", (string)data["Permission"][0]["UserID"]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("Bearer 0123456789abcdef")]
        public void AnyMethod_WithoutKnownBearerToken_AnswersUnauthorized(string auth)
        {
            // A null auth sends no header, and the other value is a token the service never
            // issued. Both must give the same 401.
            JsonNode res = _fx.Call("GetSites", auth: auth);
            Assert.Equal(401, (int)res["error_code"]);
            Assert.Equal("Unauthorized", (string)res["description"]);
        }

        [Theory]
        [InlineData("InventoryFields", "uspis_GET_InventoryFields", "ProductClass,MaterialTypes,InventoryColumns")]
        [InlineData("InventoryInfo", "uspis_GET_InventoryVendorAPI", "inInventory")]
        [InlineData("GetSites", "usppo_SELECT_SiteID_ForVendorSystem", "inSite")]
        [InlineData("GetVendors", "usppo_GET_Vendors_ForVendorSystem", "apVendor")]
        [InlineData("GetInvoice", "uspis_GET_apInvoice", "invoicelist")]
        [InlineData("GetVendorRequest", "uspis_Get_apVendorRequest", "apVendorRequest")]
        [InlineData("GetInfoForInvoice", "uspis_GET_InfoForInvoice", "vendInfo")]
        [InlineData("GetUnitID", "SM_062", "inUnit")]
        [InlineData("GetpoReportData", "usppo_ReportPurchaseOrderItem_v2", "T0")]
        [InlineData("SetDashboard", "uspis_GET_dashBoardData", "totalvalue,salesandreceipts,topsales,topinventory,orderandreceipts,apvendor,apvendcontract,T7")]
        [InlineData("GetVendorSales", "uspin_GET_VendorSales", "hdr,aphdr,apdtl,invoicedtl,vendclose")]
        [InlineData("GetDocForBalance", "uspin_GET_DocForBalance", "hdr,dtl")]
        public void TableMethods_HandOnTheErpTablesUnderTheirNames(string method, string answer, string names)
        {
            // For n names, the answer holds tables T0 to Tn-1, each with one row whose Value is
            // its index. For GetSites, the file holds <T0><Value>0</Value></T0>, and data must be
            // {"inSite":[{"Value":"0"}]}.
            int count = names.Split(',').Length;
            _fx.Answers((answer, Ds(Enumerable.Range(0, count).Select(i => Row("T" + i, "Value", "Value=" + i)).ToArray())));

            JsonObject data = _fx.Call(method)["data"].AsObject();
            // The keys must be exactly the given names in the given order. That shows the method
            // names the ERP tables by their position.
            Assert.Equal(names.Split(','), data.Select(t => t.Key));
            // Each table's first Value must equal its index, read as a string, which proves which
            // table went under which name.
            Assert.Equal(Enumerable.Range(0, count).Select(i => i.ToString()), data.Select(t => (string)t.Value[0]["Value"]));
        }

        [Fact]
        public void GetOrders_EachOrderHoldsItsOwnLines()
        {
            // The items are listed A1, B1, A2. So the lines must be matched to orders by OrderNo
            // and not by position, and they keep their order within each order.
            _fx.Answers(("usppo_SEL_poOrder_LIST_ForVendorSystem", Ds(
                Row("o", OrderColumns, "OrderNo=A TotalOrdUnitAmt=150.5"), Row("o", OrderColumns, "OrderNo=B"),
                Row("i", OrderItemColumns, "OrderNo=A ItemNo=1"), Row("i", OrderItemColumns, "OrderNo=B ItemNo=1"),
                Row("i", OrderItemColumns, "OrderNo=A ItemNo=2"))));

            JsonArray orders = _fx.Call("GetOrders", "{\"VendID\":\"V1\"}")["data"].AsArray();
            // TotalOrdUnitAmt must come back as a JSON number, because the cast to decimal needs
            // one.
            Assert.Equal(150.5m, (decimal)orders[0]["poOrder"]["TotalOrdUnitAmt"]);
            Assert.Equal(new[] { 1, 2 }, orders[0]["poOrderItem"].AsArray().Select(i => (int)i["ItemNo"]));
            Assert.All(orders[0]["poOrderItem"].AsArray(), i => Assert.Equal("A", (string)i["OrderNo"]));
            Assert.Equal("B", (string)orders[1]["poOrderItem"].AsArray().Single()["OrderNo"]);
        }

        [Fact]
        public void GetPurchaseReturns_EachReturnHoldsItsOwnLines()
        {
            // The lines are listed R2 first. Each return must still get only the lines with its
            // PReturnNo, and the returns keep the order of the header rows.
            _fx.Answers(("uspws_SELECT_wsPurchaseReturnInquiry_ForVendorSystem", Ds(
                Row("r", ReturnColumns, "PReturnNo=R1"), Row("r", ReturnColumns, "PReturnNo=R2"),
                Row("i", ReturnItemColumns, "PReturnNo=R2 UnitCost=7.25"), Row("i", ReturnItemColumns, "PReturnNo=R1"))));

            JsonArray returns = _fx.Call("GetPurchaseReturns")["data"].AsArray();
            Assert.Equal("R1", (string)returns[0]["wsPurchaseReturnItem"].AsArray().Single()["PReturnNo"]);
            JsonNode line = returns[1]["wsPurchaseReturnItem"].AsArray().Single();
            Assert.Equal("R2", (string)line["PReturnNo"]);
            Assert.Equal(7.25m, (decimal)line["UnitCost"]);
        }

        [Fact]
        public void GetPurchasePriceHistory_MatchesHistoryByItemAndVendor()
        {
            // History rows are matched on both InvtID and VendID. The I2/V1 row belongs to neither
            // price row, and the two I1/V1 rows (10, then 11) stay in their order.
            _fx.Answers(("uspws_SELECT_poPurchasePriceHistory_ForVendorSystem", Ds(
                Row("p", PriceColumns, "InvtID=I1 VendID=V1"), Row("p", PriceColumns, "InvtID=I1 VendID=V2"),
                Row("h", HistoryColumns, "InvtID=I1 VendID=V1 VendPrice=10"), Row("h", HistoryColumns, "InvtID=I1 VendID=V2 VendPrice=20"),
                Row("h", HistoryColumns, "InvtID=I2 VendID=V1 VendPrice=30"), Row("h", HistoryColumns, "InvtID=I1 VendID=V1 VendPrice=11"))));

            JsonArray prices = _fx.Call("GetPurchasePriceHistory")["data"].AsArray();
            Assert.Equal(new[] { 10m, 11m }, prices[0]["poPurchasePriceHistory"].AsArray().Select(h => (decimal)h["VendPrice"]));
            Assert.Equal(new[] { 20m }, prices[1]["poPurchasePriceHistory"].AsArray().Select(h => (decimal)h["VendPrice"]));
        }

        [Fact]
        public void GetConstants_GivesTheRowsOfOneTypeWithItsFourColumns()
        {
            const string columns = "ConstType ConstKey ValueNum ValueStr1 ValueStr2";
            _fx.Answers(("Constants", Ds(Row("c", columns, "ConstType=UNIT ConstKey=KG"), Row("c", columns, "ConstType=REASON ConstKey=R1"),
                Row("c", columns, "ConstType=UNIT ConstKey=PCS"))));

            JsonArray rows = _fx.Call("GetConstants", query: "?ConstType=UNIT")["data"].AsArray();
            Assert.Equal(new[] { "KG", "PCS" }, rows.Select(r => (string)r["ConstKey"]));
            Assert.Equal(new[] { "ConstKey", "ValueNum", "ValueStr1", "ValueStr2" }, rows[0].AsObject().Select(c => c.Key));
        }

        [Fact]
        public void GetVendorBalance_GivesOneEntryPerRow()
        {
            // Each balance row becomes one entry in row order, with BalQty as a number.
            _fx.Answers(("uspms_SELECT_InvtBalance_ForVendorSystem", Ds(
                Row("b", BalanceColumns, "SiteID=S1 BalQty=4"), Row("b", BalanceColumns, "SiteID=S2 BalQty=6"))));

            JsonArray rows = _fx.Call("GetVendorBalance")["data"].AsArray();
            Assert.Equal(new[] { "S1", "S2" }, rows.Select(r => (string)r["SiteID"]));
            Assert.Equal(new[] { 4m, 6m }, rows.Select(r => (decimal)r["BalQty"]));
        }

        [Fact]
        public void GetSalesInfo_PutsItemsUnderTheirSale_WithVat()
        {
            // For sale S1, TotalDueAmount 1000 must give sale NOAT "90.91" as text, which is
            // 1000/11 = 90.909… rounded to two places. Milk's ItemDueAmount 100 must give the
            // number 9.09, which is 100/11. Each item's Descr comes back as InvtName.
            _fx.Answers(("uspws_GET_psSales_ForVendorSystem", Ds(
                Row("s", SaleColumns, "SalesNo=S1 TotalDueAmount=1000"), Row("s", SaleColumns, "SalesNo=S2 TotalDueAmount=22"),
                Row("i", SaleItemColumns, "SalesNo=S1 Descr=Milk ItemDueAmount=100"), Row("i", SaleItemColumns, "SalesNo=S2"),
                Row("i", SaleItemColumns, "SalesNo=S1 Descr=Bread"))));

            JsonArray sales = _fx.Call("GetSalesInfo")["data"].AsArray();
            Assert.Equal("90.91", (string)sales[0]["NOAT"]);
            Assert.Equal(new[] { "Milk", "Bread" }, sales[0]["products"].AsArray().Select(p => (string)p["InvtName"]));
            Assert.Equal(9.09m, (decimal)sales[0]["products"][0]["NOAT"]);
            Assert.Single(sales[1]["products"].AsArray());
        }

        [Fact]
        public void GetDocs_GivesStatementHeaderWithItsTransactions()
        {
            // The first table becomes a single header object, not an array. The second table
            // becomes its transactions in row order, with a negative TotalAmt kept as it is.
            _fx.Answers(("uspcm_ReportARAP_TxnForVendorSystem", Ds(Row("d", DocColumns, "VendID=V1 EndBalance=500"),
                Row("t", DocItemColumns, "DocNo=D1"), Row("t", DocItemColumns, "DocNo=D2 TotalAmt=-40"))));

            JsonNode doc = _fx.Call("GetDocs")["data"];
            Assert.Equal("V1", (string)doc["VendID"]);
            Assert.Equal(500m, (decimal)doc["EndBalance"]);
            Assert.Equal(new[] { "D1", "D2" }, doc["transactions"].AsArray().Select(t => (string)t["DocNo"]));
            Assert.Equal(-40m, (decimal)doc["transactions"][1]["TotalAmt"]);
        }

        [Fact]
        public void SetInvoice_SavesUpdatedInvoiceFiles_AndGivesOneResultPerInvoice()
        {
            // Clearing the answers makes the invoice procedure echo its parameters and succeed.
            _fx.Answers();
            string body = $"{{\"invoices\":[{{\"InvoiceNo\":\"INV1\",\"RowStatus\":\"U\",\"Status\":2,\"Files\":[{File("pdf")}]}},"
                + $"{{\"InvoiceNo\":\"INV2\",\"RowStatus\":\"I\",\"Status\":1,\"Files\":[{File("pdf")}]}}]}}";

            // There is one result per invoice in request order, each carrying the Status that was
            // sent.
            JsonArray results = _fx.Call("SetInvoice", body, verb: HttpMethod.Post)["data"].AsArray();
            Assert.Equal(new[] { "INV1", "INV2" }, results.Select(r => (string)r["InvoiceNo"]));
            Assert.Equal(new[] { 2, 1 }, results.Select(r => (int)r["Status"]));
            // Only the invoice with RowStatus "U" has its file saved, as
            // Invoice/<day>/<InvoiceNo>.<type>. The file of the "I" invoice is not found.
            AssertSaved($@"C:\WebFiles\Invoice/{_today}/INV1.pdf", "pdf");
            Assert.Equal(NotFound, (string)GetFile("GetFileERP", $@"C:\WebFiles\Invoice/{_today}/INV2.pdf")["description"]);

            _fx.Answers(("uspis_MOD_apInvoice", "<NewDataSet><broken>"));
            JsonNode failed = _fx.Call("SetInvoice", body, verb: HttpMethod.Post)["data"][0];
            Assert.Equal("INV1", (string)failed["InvoiceNo"]);
            Assert.Equal(1, (int)failed["ResultType"]);
            Assert.NotEmpty((string)failed["ResultDescr"]);

            _fx.Answers();
            // "@@" is not valid base64. The whole call then answers with error code int.MaxValue,
            // and INV4, which comes after it, has no saved file.
            string badFileFirst = "{\"invoices\":[{\"InvoiceNo\":\"INV3\",\"RowStatus\":\"U\",\"Files\":[{\"FileData\":\"data:x;base64,@@\",\"FileType\":\"pdf\"}]},"
                + $"{{\"InvoiceNo\":\"INV4\",\"RowStatus\":\"U\",\"Files\":[{File("pdf")}]}}]}}";
            Assert.Equal(int.MaxValue, (int)_fx.Call("SetInvoice", badFileFirst, verb: HttpMethod.Post)["error_code"]);
            Assert.Equal(NotFound, (string)GetFile("GetFileERP", $@"C:\WebFiles\Invoice/{_today}/INV4.pdf")["description"]);
        }

        [Fact]
        public void SetInvtRequest_SavesImageAndDocuments_AndHandsTheirPathsToTheErp()
        {
            _fx.Answers();
            // FileImage "Y", "D" and "A" send the files to the Images, Docs and ADocs folders.
            // Each file is named by its BarCode plus its type. Only the Images and Docs paths come
            // back, as PicturePath and DocPath.
            string body = $"{{\"requests\":[{{\"RequestID\":\"7\",\"BarCode\":\"865\",\"BoxQty\":12,\"Files\":[{File("png", "Y")},{File("pdf", "D")},{File("doc", "A")}]}}]}}";

            JsonNode result = _fx.Call("SetInvtRequest", body, verb: HttpMethod.Post)["data"].AsArray().Single();
            Assert.Equal(12m, (decimal)result["BoxQty"]);
            Assert.Equal($@"C:\WebFiles\Inventory\Images/{_today}/865.png", (string)result["PicturePath"]);
            Assert.Equal($@"C:\WebFiles\Inventory\Docs/{_today}/865.pdf", (string)result["DocPath"]);
            AssertSaved((string)result["PicturePath"], "png");
            AssertSaved((string)result["DocPath"], "pdf");
            AssertSaved($@"C:\WebFiles\Inventory\ADocs/{_today}/865.doc", "doc");
        }

        [Fact]
        public void SetInvtPrice_SavesTheDocument_AndGivesOneResultPerRequest()
        {
            _fx.Answers();
            // The second request has no Files and must still get its own result, with
            // PurchasePrice returned as a number.
            string body = $"{{\"requests\":[{{\"RequestID\":\"1\",\"BarCode\":\"P1\",\"PurchasePrice\":12.5,\"Files\":[{File("xls")}]}},"
                + "{\"RequestID\":\"2\",\"BarCode\":\"P2\",\"PurchasePrice\":3}]}";

            JsonArray results = _fx.Call("SetInvtPrice", body, verb: HttpMethod.Post)["data"].AsArray();
            Assert.Equal(new[] { "P1", "P2" }, results.Select(r => (string)r["BarCode"]));
            Assert.Equal(new[] { 12.5m, 3m }, results.Select(r => (decimal)r["PurchasePrice"]));
            // The saved document is read back through GetFile, which sends the bearer token.
            JsonNode file = GetFile("GetFile", $@"C:\WebFiles\Inventory\Docs/{_today}/P1.xls")["data"];
            Assert.Equal(".xls", (string)file["Format"]);
        }

        [Fact]
        public void SetVendBalanceClose_SavesTheFileAsVendorAndEndDate_AndAnswers102OnErpError()
        {
            _fx.Answers();
            // The fields come as FieldName/Value pairs. CloseFile is named by VendID, an
            // underscore, and EndDate with its dots removed, and it is returned among the fields.
            string body = "{\"BusinessObject\":[{\"FieldName\":\"VendID\",\"Value\":\"V1\"},{\"FieldName\":\"EndDate\",\"Value\":\"2026.11.30\"}],"
                + $"\"Files\":[{File("pdf")}]}}";

            JsonArray fields = _fx.Call("SetVendBalanceClose", body)["data"]["apVendBalanceClose"].AsArray();
            string closeFile = (string)fields.Single(f => (string)f["FieldName"] == "CloseFile")["Value"];
            Assert.Equal($@"C:\WebFiles\Close/{_today}/V1_20261130.pdf", closeFile);
            AssertSaved(closeFile, "pdf");

            // When the close procedure's answer fails, the call answers with error code 102 and a
            // description.
            _fx.Answers(("uspis_MOD_apVendBalanceClose", "<NewDataSet><broken>"));
            JsonNode failed = _fx.Call("SetVendBalanceClose", body);
            Assert.Equal(102, (int)failed["error_code"]);
            Assert.NotEmpty((string)failed["description"]);
        }

        [Theory]
        [InlineData("GetFile", "/etc/hostname")]
        [InlineData("GetFileERP", "/etc/hostname")]
        [InlineData("GetFileERP", @"C:\WebFiles\Invoice/19000101/none.pdf")]
        public void GetFile_OutsideTheFoldersOrMissing_IsNotFound(string method, string path)
        {
            // A path outside the service's folders and a missing file in a day folder both give
            // 500 with the same description.
            JsonNode res = GetFile(method, path);
            Assert.Equal(500, (int)res["error_code"]);
            Assert.Equal(NotFound, (string)res["description"]);
        }

        [Fact]
        public void FailedProcedure_Answers400WithTheErpText()
        {
            _fx.Answers(("usppo_SEL_poOrder_LIST_ForVendorSystem", "<NewDataSet><broken>"));
            JsonNode res = _fx.Call("GetOrders");
            Assert.Equal(400, (int)res["error_code"]);
            Assert.NotEqual("Success", (string)res["description"]);
            Assert.NotEmpty((string)res["description"]);
        }
    }
}
