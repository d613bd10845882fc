using Xunit;

namespace SAPAddin.Tests
{
    // Answered by the sample data.
    public partial class SapTests
    {
        [Fact]
        public void GetMaterialPrice()
        {
            string res = erp.GetMaterialPrice("{'materials':['100200300','100200301']}");
            Sent("ZFM_FOR_PDM_I001", "{'IT_MATNR':[{'MATNR':'100200300'},{'MATNR':'100200301'}]}");
            Same("{'prices':[2.5,12.5],'resFlag':0,'errMsg':''}", Result(res));
        }
    }
}
