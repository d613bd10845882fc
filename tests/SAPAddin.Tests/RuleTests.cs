/*
 * Tests that call SAPInterface_CY methods against the shared fixture server. Most tests replace
 * one function module's answer with Answer and compare the parsed result with Same. The op-type
 * test instead checks what the last call sent, using Sent. Failures are expected as resFlag
 * 2147745797 with a message. The shared server is stopped in one test and restarted in finally, so
 * the tests after it can still reach it.
 */
using Xunit;

namespace SAPAddin.Tests
{
    // The rules and error paths that the jobs rest on.
    public partial class SapTests
    {
        // KBETR per KPEIN units, raw KBETR for KPEIN 0, 0 for no row; request order, any case.
        [Fact]
        public void PricesArePerUnitInRequestOrder()
        {
            // Tracing the expected result: "b" matches row B, so 250/100 = 2.5. "A" matches row a,
            // whose KPEIN is 0, so the raw 7 is kept. "c" has no row, so it gets 0.
            Answer("ZFM_FOR_PDM_I001", "{'EV_MSGTY':'S','ET_DATA':[{'MATNR':'B','KBETR':'250','KPEIN':'100'},{'MATNR':'a','KBETR':'7','KPEIN':'0'}]}");
            Same("{'prices':[7.0,0.0,2.5],'resFlag':0,'errMsg':''}", Result(erp.GetMaterialPrice("{'materials':['A','c','b']}")));
        }

        // An "E" that carries an order number still succeeds; without one it fails.
        [Theory]
        [InlineData(",'E_AUFNR':'1000124'", "{'PLNNR':'1000124','PLNAL':'','resFlag':0,'errMsg':'m'}")]
        [InlineData("", "{'resFlag':2147745797,'errMsg':'m'}")]
        public void ProductOrderErrorWithOrderNumber(string aufnr, string result)
        {
            // The aufnr fragment is spliced in before the closing brace, so the first case adds
            // E_AUFNR beside E_RETURN.
            Answer("ZMES_PRODODR_MAINTAIN", "{'E_RETURN':{'TYPE':'e','MESSAGE':'m'}" + aufnr + "}");
            Same(result, Result(erp.MaintainProductOrder("{'mode':'U','sapHead':{'mo':'1','orderquantity':'1','assemblyunit':'PC','startdate':'2026-12-15','enddate':'2026-12-20','companyno':'M','lotno':'L'},'sapBom':null,'sapOperation':null}")));
        }

        // The header op defaults per call; Unapply and Change send their own op on every item.
        [Theory]
        [InlineData("ApplyPurchaseOrder", "", "I", "I")]
        [InlineData("ApplyPurchaseOrder", "'op':'X',", "X", "X")]
        [InlineData("UnapplyPurchaseOrder", "'op':'X',", "X", "D")]
        [InlineData("ChangePurchaseOrder", "'op':'X',", "X", "U")]
        public void PurchaseRequisitionOpTypes(string method, string op, string headOp, string itemOp)
        {
            // Reflection lets one theory call each of the three methods with the same JSON
            // argument.
            typeof(SAPInterface_CY).GetMethod(method).Invoke(erp, new object[] { "{'sapHead':{" + op + "'name':'1'},'sapBody':[{}]}" });
            // The empty body item {} is expected to arrive with every item field present, such as
            // DWERK 7000, MENGE 0 and EINDT 2000-01-01.
            Sent("ZFM_FOR_MES_I008", "{'IS_HEAD':{'OP_TYPE':'" + headOp + "','BANFN':'1','BSART':'NB'},'IT_ITEM':[{'OP_TYPE':'" + itemOp + "','BNFPO':'','MATNR':'','DWERK':'7000','MENGE':'0','EINDT':'2000-01-01','AFNAM':'','BEDNR':''}]}");
        }

        [Fact]
        public void ProcessMaterialErrorNamesMaterialAndPlant()
        {
            Answer("ZFM_FOR_MES_I012", "{'EV_TYPE':'E','EV_MESSAGE':'no routing'}");
            // The server message is expected to come back followed by the material number and
            // plant from the request.
            Same("{'PLNNR':'','PLNAL':'','resFlag':2147745797,'errMsg':'no routing，物料号[100200300]，工厂[CY01]'}",
                Result(erp.GetProcessMaterialList("{'PO':'','MATERIALNO':'100200300','GRIDVALUE':'','FACTORY':'CY01','SAP_PLNNR':'','SAP_PLNAL':''}")));
        }

        [Fact]
        public void MissingKeyGivesError()
        {
            var res = Result(erp.ReleaseProductOrder("{'ORDER':'1000123'}"));
            Assert.Equal(2147745797u, (uint)res["resFlag"]);
            Assert.Contains("key", (string)res["errMsg"]);
        }

        [Fact]
        public void UnknownFunctionGivesError()
        {
            // The constructor reloads Data for each test, so this removal affects only this test.
            sap.Data.Remove("ZFM_FOR_MES_I017");
            Same("{'resFlag':2147745797,'errMsg':'function module ZFM_FOR_MES_I017 not found'}", Result(erp.CloseProductionMO("1000123")));
        }

        [Fact]
        public void UnreachableSapGivesError()
        {
            sap.Server.Stop();
            try
            {
                var res = Result(erp.CloseProductionMO("1000123"));
                Assert.Equal(2147745797u, (uint)res["resFlag"]);
                // The port is 3300 plus the configured SAP_SystemNumber, as the fixture computes
                // it.
                Assert.StartsWith("cannot reach SAP at 127.0.0.1:3300", (string)res["errMsg"]);
            }
            finally
            {
                // A restart is needed because the server is shared by every test in the class.
                sap.Server.Start();
            }
        }
    }
}
