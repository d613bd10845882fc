/*
 * Defines the JSON reply shapes. Every *Result class derives from Result, which carries resFlag
 * and errMsg and serializes the whole object with Newtonsoft's JsonConvert. A reply is built by
 * filling a result object and returning its ToJson string. MatrDetail, SAPMODetail,
 * SAPPurchaseDetail, SupplierStock and SaleOrderDetail have no ToJson of their own and appear
 * inside a result as list elements or a nested object. None of the types holds logic beyond field
 * defaults and ToJson.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace SAPAddin
{
    [System.Runtime.Serialization.DataContractAttribute]
    class Result
    {
        /// <summary>
        /// Passes this as the object, so Newtonsoft uses the runtime type and a subclass's own
        /// fields appear beside resFlag and errMsg. For example, a PurchaseOrderResult yields an
        /// object with EBELN, resFlag and errMsg.
        /// </summary>
        public String ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Because resFlag is a uint, a failure code cannot be negative, and a new result reads as
        /// 0, meaning success, until a failure code is set.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public uint resFlag;        //0表示成功,其他值表示失败

        /// <summary>
        /// Starts as "" so a successful reply serializes an empty string rather than null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string errMsg = "";//若失败则返回的错误信息
    }
    [System.Runtime.Serialization.DataContractAttribute]
    class PriceResult : Result
    {
        /// <summary>
        /// Stays null until assigned, in which case the JSON holds null rather than an empty array.
        /// Read by index, [12.5, 0, -1] gives a price of 12.5 for indicator 0, no price for
        /// indicator 1, and no indicator 2.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public IList<double> prices;    //此物料对应的价格信息，数组下标代表了物料的价格指标，数组中的数据代表该指标的价格，如果为0则此物料没有对应指标的价格；如果为-1则该指标不存在
    }
    /// <summary>
    /// PLNNR and PLNAL default to "", so an unset value still serializes as an empty string.
    /// </summary>
    class NormalResult:Result
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string PLNNR = "";
        [System.Runtime.Serialization.DataMemberAttribute]
        public string PLNAL = "";
    }

    /// <summary>
    /// The strings default to "" while quantity and nLength default to 0, so every field has a
    /// value in the JSON even when unset.
    /// </summary>
    class StoreOutResult : Result
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string commoditycode = "";//商品编码
        [System.Runtime.Serialization.DataMemberAttribute]
        public string cargocode = "";//货位code
        [System.Runtime.Serialization.DataMemberAttribute]
        public double quantity; //数量
        [System.Runtime.Serialization.DataMemberAttribute]
        public int nLength;//批次数
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class ProcessMatrResult : Result
    {
        /// <summary>
        /// Hides Result.ToJson with the same body, so the JSON is identical whether the call goes
        /// through a Result or a ProcessMatrResult reference.
        /// </summary>
        public String ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Defaults to 1 rather than 0, so a reply that never sets baseQty still reports a quantity
        /// of one.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public Double baseQty = 1;


        /// <summary>
        /// The entries serialize as a JSON object whose property names are the keys, each value
        /// written by its runtime type. The field stays null unless assigned.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public Dictionary<string, object> dic;// 保存一个字典集合
    }



    /// <summary>
    /// The string fields stay null unless set, so missing data serializes as null, unlike the ""
    /// defaults in SaleOrderDetail. fMinLot, fSafeVolumn and fPrice default to 0.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    class MatrDetail
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string materialNo;//物料号
        [System.Runtime.Serialization.DataMemberAttribute]
        public string materialDesc;//物料描述
        [System.Runtime.Serialization.DataMemberAttribute]
        public string matrGrp;//物料组编码
        [System.Runtime.Serialization.DataMemberAttribute]
        public double fMinLot;//最小批量
        [System.Runtime.Serialization.DataMemberAttribute]
        public string matrSpan;//物料特性：A-B-C-D
        [System.Runtime.Serialization.DataMemberAttribute]
        public	string planMaker;//采购计划员
        [System.Runtime.Serialization.DataMemberAttribute]
        public double fSafeVolumn;//安全库存量
        [System.Runtime.Serialization.DataMemberAttribute]
        public string factory;//工厂
        [System.Runtime.Serialization.DataMemberAttribute]
        public string purcharseMode;	//采购方式
        [System.Runtime.Serialization.DataMemberAttribute]
        public double fPrice;//价格
        [System.Runtime.Serialization.DataMemberAttribute]
        public string prdHarch;//产品线
    }

    /// <summary>
    /// Every field is a string, including quantity, money and date, so values pass through as text
    /// and no number or date parsing happens here.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    class SAPMODetail
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string sapMO;//SAP MO
        [System.Runtime.Serialization.DataMemberAttribute]
        public string type;//采购类型
        [System.Runtime.Serialization.DataMemberAttribute]
        public string stock;//库位
        [System.Runtime.Serialization.DataMemberAttribute]
        public string materialNO;//物料号
        [System.Runtime.Serialization.DataMemberAttribute]
        public string quantity;//物料数量
        [System.Runtime.Serialization.DataMemberAttribute]
        public string materiaiName;//物料名称
        [System.Runtime.Serialization.DataMemberAttribute]
        public string money;//物料金额
        [System.Runtime.Serialization.DataMemberAttribute]
        public string mode;//物料采购方式
        [System.Runtime.Serialization.DataMemberAttribute]
        public string date;//制单日期
        [System.Runtime.Serialization.DataMemberAttribute]
        public string gridValue;//包装单位
        [System.Runtime.Serialization.DataMemberAttribute]
        public string netQuantity;//单网单位
    }
    /// <summary>
    /// requireQuantity is the only numeric field and defaults to 0. The rest are strings that stay
    /// null unless set.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    class SAPPurchaseDetail
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string lineCode;//产线编码
        [System.Runtime.Serialization.DataMemberAttribute]
        public string commodityRecordId;//单品记录单ID
        [System.Runtime.Serialization.DataMemberAttribute]
        public string materialFactory;//物料工厂
        [System.Runtime.Serialization.DataMemberAttribute]
        public double requireQuantity;//需求数量
        [System.Runtime.Serialization.DataMemberAttribute]
        public string purchasePoint;//采购点
        [System.Runtime.Serialization.DataMemberAttribute]
        public string materialProposer;//物料提议人
        [System.Runtime.Serialization.DataMemberAttribute]
        public string verifyPerson;//物料复核人
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class MatrDetailResult : Result
    {
        /// <summary>
        /// Stays null until assigned, so an empty reply serializes null rather than an empty array.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public IList<MatrDetail> MaterialDetailList;//物料信息List
    }

    /// <summary>
    /// Material315Result and Material261Result declare the same two fields with "" defaults, so
    /// their JSON has the same shape and only the C# type tells them apart.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    class Material315Result : Result
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public String MBLNR = "";
        [System.Runtime.Serialization.DataMemberAttribute]
        public String MJAHR = "";
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class Material261Result : Result
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public String MBLNR = "";
        
        [System.Runtime.Serialization.DataMemberAttribute]
        public String MJAHR = "";
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class PurchaseOrderResult : Result
    {
        /// <summary>
        /// Defaults to "" so a failed reply still carries the property as an empty string.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public String EBELN ="";//采购订单号
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class SupplierStock
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string materialNo;//物料号
        [System.Runtime.Serialization.DataMemberAttribute]
        public string factory;//工厂
        [System.Runtime.Serialization.DataMemberAttribute]
        public string supplier;//供应商
        [System.Runtime.Serialization.DataMemberAttribute]
        public string supplierName;//供应商名称
        /// <summary>
        /// stock is held as a string, not a number, so whatever text is assigned is emitted
        /// unchanged.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public string stock;//库存
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class SupplierStockResult:Result
    {
        /// <summary>
        /// Stays null unless assigned.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public IList<SupplierStock> supplierStockList;
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class SAPMODetailResult : Result
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public SAPMODetail sapMODetail;
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class PurchaseApplyResult : Result
    {
        /// <summary>
        /// The reply carries the list together with a single PLNNR that defaults to "". The list
        /// stays null unless assigned.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public IList<SAPPurchaseDetail> purchaseApplyList;
        [System.Runtime.Serialization.DataMemberAttribute]
        public string PLNNR = "";
    }

    /// <summary>
    /// Every field defaults to "", so a row with only some fields filled still serializes all
    /// eleven properties as strings.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute]
    class SaleOrderDetail
    {
        [System.Runtime.Serialization.DataMemberAttribute]
        public string VBELN = "";//销售订单
        [System.Runtime.Serialization.DataMemberAttribute]
        public string ZMESNUM = "";//MES号
        [System.Runtime.Serialization.DataMemberAttribute]
        public string KUNNR = "";//客户编码
        [System.Runtime.Serialization.DataMemberAttribute]
        public string KUNAM = "";//客户名称
        [System.Runtime.Serialization.DataMemberAttribute]
        public string ERDAT = "";//订单日期
        [System.Runtime.Serialization.DataMemberAttribute]
        public string MATNR = "";//物料号
        [System.Runtime.Serialization.DataMemberAttribute]
        public string MAKTX = "";//物料名称
        [System.Runtime.Serialization.DataMemberAttribute]
        public string POSNR = "";//物料行号
        [System.Runtime.Serialization.DataMemberAttribute]
        public string ETENR = "";//项次号
        [System.Runtime.Serialization.DataMemberAttribute]
        public string WMENG = "";//数量
        [System.Runtime.Serialization.DataMemberAttribute]
        public string EDATU = "";//交货日期
    }

    [System.Runtime.Serialization.DataContractAttribute]
    class SaleOrderListResult : Result
    {
        /// <summary>
        /// Stays null unless assigned, like the other list-carrying results.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute]
        public IList<SaleOrderDetail> saleOrderList;//订单List
    }
}
