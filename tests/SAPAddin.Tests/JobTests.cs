using System.IO;
using Xunit;

namespace SAPAddin.Tests
{
    // One test a job, answered by the sample data.
    public partial class SapTests
    {
        [Fact]
        public void GetMaterialPrice()
        {
            // Two materials become two IT_MATNR rows in request order. The prices 2.5 and 12.5
            // come from the sample reply, and resFlag 0 with an empty errMsg is the success
            // result.
            string res = erp.GetMaterialPrice("{'materials':['100200300','100200301']}");
            Sent("ZFM_FOR_PDM_I001", "{'IT_MATNR':[{'MATNR':'100200300'},{'MATNR':'100200301'}]}");
            Same("{'prices':[2.5,12.5],'resFlag':0,'errMsg':''}", Result(res));
        }

        [Fact]
        public void GetMaterialInventory()
        {
            // The material is passed as plain text, not JSON. The plant CY01 and an empty I_FLAG
            // are added by the method, quantity 15.5 comes back as a number, and nLength stays 0.
            string res = erp.GetMaterialInventory("100200300");
            Sent("ZMES_MAT_STOCK_INFO", "{'I_MATNR':'100200300','I_WERKS':'CY01','I_FLAG':''}");
            Same("{'commoditycode':'','cargocode':'','quantity':15.5,'nLength':0,'resFlag':0,'errMsg':''}", Result(res));

            // An "E" in E_RETURN gives SAP's own message.
            Answer("ZMES_MAT_STOCK_INFO", "{'E_RETURN':{'TYPE':'E','MESSAGE':'material 9 unknown'}}");
            // On this error reply the quantity comes back as 0.0, and resFlag takes the same E
            // value that ReleaseProductOrder expects for type E.
            Same("{'commoditycode':'','cargocode':'','quantity':0.0,'nLength':0,'resFlag':2147745797,'errMsg':'material 9 unknown'}", Result(erp.GetMaterialInventory("9")));
        }

        [Fact]
        public void MaintainProductOrder()
        {
            string res = erp.MaintainProductOrder("{'mode':'I','sapHead':{'scheduletype':'ZP01','materialno':'100200300','name':'Board','orderquantity':'10','assemblyunit':'PC','startdate':'2026-12-15','enddate':'2026-12-20','companyno':'MES1','lotno':'L1','creator':'WANG'},"
                + "'sapBom':[{'materialno':'200300400','l_assemblyquantity':2.5,'l_assemblyunit':'PC'}],"
                + "'sapOperation':[{'l_indexno':'0010','name':'Paint','manufacturetype':'W','p_processprice':12.5,'p_manufactoryhour':'1.5'},{'l_indexno':'0020','name':'Test','manufacturetype':'Z','wcno':'WC-01','p_manufactoryhour':''}]}");
            // Traced values: quantity 2.5 becomes '2.500' and price 12.5 becomes '12.50'. A
            // missing price goes out as '0.00' and an empty hour as '0.000', and DWERK CY01 is not
            // in the request at all.
            Sent("ZMES_PRODODR_CREATE", "{'I_HEADER':{'AUART':'ZP01','MATNR':'100200300','MATXT':'Board','DWERK':'CY01','GAMNG':'10','SBMEH':'PC','GSTRP':'2026-12-15','GLTRP':'2026-12-20','ZMESNUM':'MES1','ZCHARG':'L1','ABLAD':'WANG'},"
                + "'T_BOM':[{'MATNR':'200300400','BDMNG':'2.500','MEINS':'PC'}],"
                + "'T_OPERATION':[{'VORNR':'0010','LTXA1':'Paint','STEUS':'ZP02','WAERS':'CNY','PREIS':'12.50','VGE01':'H','VGW01':'1.500'},{'VORNR':'0020','LTXA1':'Test','ARBPL':'WC-01','STEUS':'ZP01','WAERS':'CNY','PREIS':'0.00','VGE01':'H','VGW01':'0.000'}]}");
            Same("{'PLNNR':'1000123','PLNAL':'','resFlag':0,'errMsg':'order 1000123 created'}", Result(res));

            // Mode U goes to another module, ZMES_PRODODR_MAINTAIN, keyed by mo as AUFNR. A null
            // sapBom and sapOperation still send T_BOM and T_OPERATION, as empty tables.
            res = erp.MaintainProductOrder("{'mode':'U','sapHead':{'mo':'1000123','orderquantity':'12','assemblyunit':'PC','startdate':'2026-12-16','enddate':'2026-12-21','companyno':'MES1','lotno':'L1'},'sapBom':null,'sapOperation':null}");
            Sent("ZMES_PRODODR_MAINTAIN", "{'I_HEADER':{'AUFNR':'1000123','GAMNG':'12','SBMEH':'PC','GSTRP':'2026-12-16','GLTRP':'2026-12-21','ZMESNUM':'MES1','ZCHARG':'L1'},'T_BOM':[],'T_OPERATION':[]}");
            Same("{'resFlag':0,'errMsg':'order 1000123 changed'}", Result(res));
        }

        // S is success, W the warning flag, E failure; the order is echoed in each.
        [Theory]
        [InlineData("S", 0u)]
        [InlineData("w", 2231894528u)]
        [InlineData("E", 2147745797u)]
        public void ReleaseProductOrder(string type, uint flag)
        {
            // The reply holds only EV_TYPE and EV_MESSAGE, so PLNNR '1000123' in the result
            // repeats the order sent, and errMsg 'm' is the reply's message. The warning row
            // passes a lower-case w.
            Answer("ZFM_FOR_MES_I010", "{'EV_TYPE':'" + type + "','EV_MESSAGE':'m'}");
            string res = erp.ReleaseProductOrder("{'AUFNR':'1000123'}");
            Sent("ZFM_FOR_MES_I010", "{'IV_AUFNR':'1000123'}");
            Same("{'PLNNR':'1000123','PLNAL':'','resFlag':" + flag + ",'errMsg':'m'}", Result(res));
        }

        // The repair mode sets ZFGFX, and a repair or rework also the work center.
        [Theory]
        [InlineData("返修", "'ZFGFX':'P','ARBPL':'WC-02'")]
        [InlineData("返工", "'ZFGFX':'X','ARBPL':'WC-02'")]
        [InlineData("", "'ZFGFX':''")]
        public void ReportProductOrder(string mode, string repair)
        {
            // Here reporthour 2.5 goes out as ISM01 '2.500' with unit H in ILE01. With an empty
            // repairmode no ARBPL is sent, so the wcno is dropped.
            string res = erp.ReportProductOrder("{'sapHeader':{'aufnr':'1000123','vornr':'0010','budat':'2026-12-14','lmnga':'5','meinh':'PC','reporthour':2.5,'repairmode':'" + mode + "','wcno':'WC-02'}}");
            Sent("ZMES_PRODODR_CONFIRM", "{'I_HEADER':{'AUFNR':'1000123','VORNR':'0010','BUDAT':'2026-12-14','LMNGA':'5','MEINH':'PC','ISM01':'2.500','ILE01':'H'," + repair + "}}");
            Same("{'resFlag':0,'errMsg':'confirmation 4711 saved'}", Result(res));
        }

        // Keys are read case-insensitively; absent ones take DicFunc's defaults.
        [Theory]
        [InlineData("{'confNo':'4711','CONFCNT':2,'postgDate':'2026-12-14','confText':'wrong'}", "{'IV_CONF_NO':'4711','IV_CONF_CNT':'2','IV_POSTG_DATE':'2026-12-14','IV_CONF_TEXT':'wrong'}")]
        [InlineData("{}", "{'IV_CONF_NO':'0','IV_CONF_CNT':'0','IV_POSTG_DATE':'2000-01-01','IV_CONF_TEXT':''}")]
        public void CancelReportProductOrder(string request, string sent)
        {
            // In the first row the number CONFCNT 2 goes out as the text '2'. The key is written
            // in upper case and is still found.
            string res = erp.CancelReportProductOrder(request);
            Sent("ZFM_FOR_MES_I007", sent);
            Same("{'PLNNR':'','PLNAL':'','resFlag':0,'errMsg':'confirmation cancelled'}", Result(res));
        }

        [Fact]
        public void ApplyPurchaseOrder()
        {
            // A numeric requirequantity of 2.34567 goes out rounded as MENGE '2.346', and bsart
            // ZNB is kept. The result's list is read from the reply, not the request: it shows
            // factory 7000 and quantity 2.5, and PLNNR repeats the head's name.
            string res = erp.ApplyPurchaseOrder("{'sapHead':{'name':'0010004567','bsart':'ZNB'},'sapBody':[{'linecode':'00010','commodityrecordid':'100200300','materialfactory':'CY01','requirequantity':2.34567,'purchasepoint':'2026-12-20','materialproposer':'WANG','verifyperson':'LI'}]}");
            Sent("ZFM_FOR_MES_I008", "{'IS_HEAD':{'OP_TYPE':'I','BANFN':'0010004567','BSART':'ZNB'},'IT_ITEM':[{'OP_TYPE':'I','BNFPO':'00010','MATNR':'100200300','DWERK':'CY01','MENGE':'2.346','EINDT':'2026-12-20','AFNAM':'WANG','BEDNR':'LI'}]}");
            Same("{'purchaseApplyList':[{'lineCode':'00010','commodityRecordId':'100200300','materialFactory':'7000','requireQuantity':2.5,'purchasePoint':'2026-12-20','materialProposer':'WANG','verifyPerson':'LI'}],'PLNNR':'0010004567','resFlag':0,'errMsg':''}", Result(res));
        }

        [Fact]
        public void UnapplyPurchaseOrder()
        {
            // Unapply sends OP_TYPE D on both head and item. With no bsart in the request BSART is
            // NB, and the text quantity '3' passes unchanged.
            string res = erp.UnapplyPurchaseOrder("{'sapHead':{'name':'0010004567'},'sapBody':[{'linecode':'00010','commodityrecordid':'100200300','materialfactory':'CY01','requirequantity':'3','purchasepoint':'2026-12-20','materialproposer':'WANG','verifyperson':'LI'}]}");
            Sent("ZFM_FOR_MES_I008", "{'IS_HEAD':{'OP_TYPE':'D','BANFN':'0010004567','BSART':'NB'},'IT_ITEM':[{'OP_TYPE':'D','BNFPO':'00010','MATNR':'100200300','DWERK':'CY01','MENGE':'3','EINDT':'2026-12-20','AFNAM':'WANG','BEDNR':'LI'}]}");
            Same("{'PLNNR':'','PLNAL':'','resFlag':0,'errMsg':'requisition saved'}", Result(res));
        }

        [Fact]
        public void ChangePurchaseOrder()
        {
            // Change sends OP_TYPE U. Here EINDT comes from productiondate and AFNAM from
            // materialplaner, and the whole number 4 goes out as '4', not '4.000'.
            string res = erp.ChangePurchaseOrder("{'sapHead':{'name':'0010004567'},'sapBody':[{'linecode':'00010','commodityrecordid':'100200300','materialfactory':'CY01','requirequantity':4,'productiondate':'2026-12-22','materialplaner':'ZHAO','verifyperson':'LI'}]}");
            Sent("ZFM_FOR_MES_I008", "{'IS_HEAD':{'OP_TYPE':'U','BANFN':'0010004567','BSART':'NB'},'IT_ITEM':[{'OP_TYPE':'U','BNFPO':'00010','MATNR':'100200300','DWERK':'CY01','MENGE':'4','EINDT':'2026-12-22','AFNAM':'ZHAO','BEDNR':'LI'}]}");
            Same("{'PLNNR':'','PLNAL':'','resFlag':0,'errMsg':'requisition saved'}", Result(res));
        }

        // With an order the materials come from ET_ITEM2, without one from ET_ITEM3.
        [Theory]
        [InlineData("1000123", "'0010','MATNR':'200300400','MAKTX':'Screw','MENGE':'4'")]
        [InlineData("", "'0020','MATNR':'200300401','MAKTX':'Panel','MENGE':'1'")]
        public void GetProcessMaterialList(string po, string material)
        {
            // Whichever PO is given, AUFNR is sent empty and PLNTY is fixed to N. The PO only
            // decides which reply table fills materials, while route and baseQty 10.0 match in
            // both rows.
            string res = erp.GetProcessMaterialList("{'PO':'" + po + "','MATERIALNO':'100200300','GRIDVALUE':'G1','FACTORY':'CY01','SAP_PLNNR':'50000001','SAP_PLNAL':'01'}");
            Sent("ZFM_FOR_MES_I012", "{'IV_DATA':{'AUFNR':'','MATNR':'100200300','J_3AKORD':'G1','WERKS':'CY01','PLNTY':'N','PLNNR':'50000001','PLNAL':'01'}}");
            Same("{'baseQty':10.0,'dic':{'route':[{'VORNR':'0010','LTXA1':'Assembly','ARBPL':'WC-01','VGW03':'1.5'}],'materials':[{'POSNR':" + material + ",'MEINS':'PC','VORNR':'0010'}]},'resFlag':0,'errMsg':''}", Result(res));
        }

        // The sample's second component carries deletion indicator X and is left out.
        [Fact]
        public void GetProcessMaterialListFromMO()
        {
            // baseQty here is 1.0, against 10.0 from GetProcessMaterialList. The component that is
            // kept carries its reservation fields RSNUM and RSPOS into the result.
            string res = erp.GetProcessMaterialListFromMO("{'PO':'1000123'}");
            Sent("ZFM_FOR_MES_I006", "{'IV_AUFNR':'1000123'}");
            Same("{'baseQty':1.0,'dic':{'route':[{'VORNR':'0010','LTXA1':'Assembly','ARBPL':'WC-01'}],'materials':[{'POSNR':'0010','MATNR':'200300400','MAKTX':'Screw','MENGE':'40','MEINS':'PC','VORNR':'0010','RGEKZ':'','RSNUM':'0000123456','RSPOS':'0001'}]},'resFlag':0,'errMsg':''}", Result(res));
        }

        [Fact]
        public void GetMaterialDetailList()
        {
            // Numeric reply fields such as fMinLot, fSafeVolumn and fPrice come back as JSON
            // numbers. The other fields come back as strings.
            string res = erp.GetMaterialDetailList("{'materials':['100200300']}");
            Sent("ZFM_FOR_MES_I016", "{'IT_MATNR':[{'MATNR':'100200300'}]}");
            Same("{'MaterialDetailList':[{'materialNo':'100200300','materialDesc':'Control board','matrGrp':'P01','fMinLot':50.0,'matrSpan':'A-B-C-D','planMaker':'M01','fSafeVolumn':20.0,'factory':'CY01','purcharseMode':'F','fPrice':2.5,'prdHarch':'AC'}],'resFlag':0,'errMsg':''}", Result(res));
        }

        // The three goods movements send the head and item fields under the request's own names.
        [Theory]
        [InlineData("AcceptMaterial_315_SAP", "ZFM_FOR_MES_I019", "'MBLNR_313':'4900000313'", "'MATNR':'1','WAMNG':'2','LGORT':'1001'", "4900000315")]
        [InlineData("BatchMaterial_261_SAP", "ZFM_FOR_MES_I020", "'MBLNR_311':'a','MJAHR_311':'b','MBLNR_313':'c','MJAHR_313':'d','MBLNR_315':'e','MJAHR_315':'f','EBELN':'g'", "'MATNR':'1','SMATN':'2','WAMNG':'3','LGORT':'4','RSNUM':'5','RSPOS':'6','BWART':'261'", "4900000261")]
        [InlineData("ReqAcceptMaterial_311", "ZFM_FOR_MES_I023", "", "'MATNR':'1','LGORT':'2','WAMNG':'3','MOVE_PLANT':'CY01','MOVE_STLOC':'4'", "4900000311")]
        public void GoodsMovement(string method, string function, string head, string item, string mblnr)
        {
            // All three movements share these six head fields. A row's extra head fields are
            // appended after a comma, and the 311 transfer adds none.
            head = "{'MATREQNO':'R1','TYPE':'T','SHIPPER':'S','WADAT':'2026-12-14','WAZEI':'10:00','POST_TEXT':'P'" + (head == "" ? "" : "," + head) + "}";
            // The job method is looked up by name through reflection and called on erp with a
            // request of one item row.
            string res = (string)typeof(SAPInterface_CY).GetMethod(method).Invoke(erp, new object[] { "{'sapHead':" + head + ",'sapBody':[{" + item + "}]}" });
            // The expected MBLNR differs per module, so each row also checks that its own module's
            // reply was read.
            Sent(function, "{'IS_HEAD':" + head + ",'IT_ITEM':[{" + item + "}]}");
            Same("{'MBLNR':'" + mblnr + "','MJAHR':'2026','resFlag':0,'errMsg':'posted'}", Result(res));
        }

        [Fact]
        public void NoticeMaterialSeleted_SAP()
        {
            string item = "{'MATREQNO':'R1','AUFNR':'1000123','MATNR':'200300400','POSNR':'0010','MENGE':'4','VORNR':'0010','FLAG':'X'}";
            // The item goes to IT_DATA field for field, unchanged.
            string res = erp.NoticeMaterialSeleted_SAP("{'sapBody':[" + item + "]}");
            Sent("ZFM_FOR_MES_I022", "{'IT_DATA':[" + item + "]}");
            Same("{'resFlag':0,'errMsg':'selection noted'}", Result(res));
        }

        [Fact]
        public void RefreshMO()
        {
            // CAPPDATE maps to IV_PLAUF and BOMDATE to IV_AUFLD, and both dates stay as yyyy-MM-dd
            // text.
            string res = erp.RefreshMO("{'SAPPO':'1000123','CAPPDATE':'2026-12-01','BOMDATE':'2026-12-02'}");
            Sent("ZFM_FOR_MES_I009", "{'IV_AUFNR':'1000123','IV_PLAUF':'2026-12-01','IV_AUFLD':'2026-12-02'}");
            Same("{'resFlag':0,'errMsg':'order refreshed'}", Result(res));
        }

        [Fact]
        public void CloseProductionMO()
        {
            // This method takes the bare order number rather than JSON, as GetMaterialInventory
            // and GetSupplierStock take a bare material.
            string res = erp.CloseProductionMO("1000123");
            Sent("ZFM_FOR_MES_I017", "{'IV_AUFNR':'1000123'}");
            Same("{'resFlag':0,'errMsg':''}", Result(res));
        }

        [Fact]
        public void ChangePrdProcessWorkCenter()
        {
            // The order number comes from the head's own IV_AUFNR key. Each item's lower-case keys
            // go out in upper case, with OP_TYPE U added.
            string res = erp.ChangePrdProcessWorkCenter("{'sapHead':{'IV_AUFNR':'1000123'},'sapBody':[{'vornr':'0010','werks':'CY01','arbpl':'WC-02','steus':'ZP01','ltxa1':'Assembly'}]}");
            Sent("ZFM_FOR_MES_I014", "{'IV_AUFNR':'1000123','IT_ITEM':[{'OP_TYPE':'U','VORNR':'0010','WERKS':'CY01','ARBPL':'WC-02','STEUS':'ZP01','LTXA1':'Assembly'}]}");
            Same("{'resFlag':0,'errMsg':''}", Result(res));
        }

        [Fact]
        public void GetSupplierStock()
        {
            // A single material number becomes a one-row IT_MATNR table, and stock '120' comes
            // back as text.
            string res = erp.GetSupplierStock("100200300");
            Sent("ZFM_FOR_MES_I026", "{'IT_MATNR':[{'MATNR':'100200300'}]}");
            Same("{'supplierStockList':[{'materialNo':'100200300','factory':'CY01','supplier':'0000300100','supplierName':'Supplier One','stock':'120'}],'resFlag':0,'errMsg':''}", Result(res));
        }

        [Fact]
        public void QuerySAPMO()
        {
            // IV_WBKNZ '4' is added by the method, and sappo and stock map to IV_AUFNR and
            // IV_LGORT. gridValue and netQuantity, which this module does not fill, stay null.
            string res = erp.QuerySAPMO("{'sappo':'1000123','stock':'1001'}");
            Sent("ZFM_FOR_MES_I025", "{'IV_AUFNR':'1000123','IV_WBKNZ':'4','IV_LGORT':'1001'}");
            Same("{'sapMODetail':{'sapMO':'1000123','type':'4','stock':'1001','materialNO':'200300400','quantity':'40','materiaiName':'Screw','money':'8.00','mode':'261','date':'2026-12-10','gridValue':null,'netQuantity':null},'resFlag':0,'errMsg':''}", Result(res));
        }

        [Fact]
        public void QuerySAPMOWithoutMove()
        {
            // This module fills the other subset: gridValue and netQuantity are set, while type,
            // stock, money, mode and date stay null.
            string res = erp.QuerySAPMOWithoutMove("{'sappo':'1000123'}");
            Sent("ZFM_FOR_MES_I027", "{'IV_AUFNR':'1000123'}");
            Same("{'sapMODetail':{'sapMO':'1000123','type':null,'stock':null,'materialNO':'100200300','quantity':'10','materiaiName':'Control board','money':null,'mode':null,'date':null,'gridValue':'BOX','netQuantity':'5'},'resFlag':0,'errMsg':''}", Result(res));
        }

        [Fact]
        public void MaintainPBOM()
        {
            // WERKS CY01 is added by the method, and the quantity 1.23456 goes out as '1.235'.
            string res = erp.MaintainPBOM("{'sapHead':{'materialno':'100200300','name':'Board BOM','creationdate':'2026-12-14'},'sapBody':[{'l_assemblyunit':'PC','materialno':'200300400','l_assemblyquantity':1.23456}]}");
            Sent("ZMES_BOM_MAINTAIN", "{'I_HEADER':{'MATNR':'100200300','STKTX':'Board BOM','WERKS':'CY01','DATUV':'2026-12-14'},'T_ITEM':[{'MEINS':'PC','IDNRK':'200300400','MENGE':'1.235'}]}");
            Same("{'resFlag':0,'errMsg':'BOM saved'}", Result(res));
        }

        // Work center GWX-001 is outsourced (ZP02 with a price), any other ordinary (ZP01); a numeric
        // hour is rounded to three decimals.
        [Fact]
        public void MaintainCappRoutes()
        {
            // Only the outsourced operation sends its price 12.5 as '12.50' with WAERS CNY; the
            // ordinary one gets '0.00' and an empty WAERS. The text hour '1.5' is sent as given,
            // while 2.0004 becomes '2'.
            string res = erp.MaintainCappRoutes("{'sapHeader':{'materialno':'100200300','creationdate':'2026-12-14'},'sapItem':[{'l_indexno':'0010','wcno':'GWX-001','processname':'Paint','processprice':12.5,'manufactoryhour':'1.5'},{'l_indexno':'0020','wcno':'WC-01','processname':'Test','manufactoryhour':2.0004}]}");
            Sent("ZMES_ROUTING_CREATE", "{'I_HEADER':{'MATNR':'100200300','WERKS':'CY01','DATUV':'2026-12-14'},'T_OPERATION':[{'VORNR':'0010','ARBPL':'GWX-001','LTXA1':'Paint','STEUS':'ZP02','WAERS':'CNY','PREIS':'12.50','VGE01':'H','VGW01':'1.5'},"
                + "{'VORNR':'0020','ARBPL':'WC-01','LTXA1':'Test','STEUS':'ZP01','WAERS':'','PREIS':'0.00','VGE01':'H','VGW01':'2'}]}");
            Same("{'resFlag':0,'errMsg':'routing created'}", Result(res));
        }

        // Header, item and schedule rows come back in one list, in that order.
        [Fact]
        public void GetLastSaleOrders()
        {
            // The parsed result is kept so that single rows can be checked. resFlag is read as an
            // unsigned number.
            var res = Result(erp.GetLastSaleOrders("{'startdate':'2026-12-01','enddate':'2026-12-14'}"));
            Sent("ZMES_SALESORDER_INFO", "{'I_ERDAT_BEG':'2026-12-01','I_ERDAT_END':'2026-12-14'}");
            Assert.Equal(0u, (uint)res["resFlag"]);
            // A header row carries empty strings, not nulls, in its item and schedule fields.
            Same("{'VBELN':'0000800001','ZMESNUM':'MES-001','KUNNR':'0000100001','KUNAM':'Customer One','ERDAT':'2026-12-01','MATNR':'','MAKTX':'','POSNR':'','ETENR':'','WMENG':'','EDATU':''}", res["saleOrderList"][0]);
            Assert.Equal("Control board", (string)res["saleOrderList"][1]["MAKTX"]);
            Assert.Equal("2026-12-24", (string)res["saleOrderList"][2]["EDATU"]);
        }

        [Fact]
        public void Write()
        {
            // Deleting the file first keeps text from earlier runs out. The two Write calls must
            // then add to the file in order rather than overwrite it.
            File.Delete("D:\\A.txt");
            erp.Write("hello ");
            erp.Write("world");
            Assert.Equal("hello world", File.ReadAllText("D:\\A.txt"));
        }
    }
}
