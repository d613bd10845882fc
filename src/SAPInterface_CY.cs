/*
 * Turns JSON or plain-string requests into calls to SAP RFC function modules and returns each
 * outcome as a JSON string. Most public methods follow one path: deserialize the input with
 * JavaScriptSerializer, get the shared destination from RegisterRfc("DEV"), create a function from
 * its repository, fill scalars, structures and tables, call Invoke, then map the export type,
 * message and tables into a result object serialized by ToJson. The destination and the
 * configuration it reads are built once and kept in static fields, so all instances share them. An
 * export type of "E", or any exception thrown inside a try block, gives a nonzero resFlag with
 * text in errMsg; otherwise resFlag is 0.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Configuration;
using SAP.Middleware.Connector;
using System.Reflection;
using System.Collections;
using System.IO;
using System.Web.Script.Serialization;
namespace SAPAddin
{
    /// <summary>
    /// Has no instance fields: the methods read only the two static caches below, so any instance
    /// behaves the same and instances can be created freely per request.
    /// </summary>
    public class SAPInterface_CY
    {
        /// <summary>
        /// Destination created on the first RegisterRfc("DEV") call and reused by every later call
        /// from any instance. While it is still null, each call reads the connection settings
        /// again. Once it is set, changes to the config file have no effect until the static is
        /// reset, for example in a fresh process.
        /// </summary>
        private static SAP.Middleware.Connector.RfcDestination _rfc = null;
        /// <summary>
        /// Configuration opened on the first key lookup and reused afterwards, so edits to the file
        /// made after that first read are not seen by GetIndexConfigValue.
        /// </summary>
        static private System.Configuration.Configuration _config;
        /// <summary>
        /// Returns the appSettings value for key from the config file that sits beside this
        /// assembly, not from the host application's own config. A key that is absent makes
        /// Settings[key] null, so reading Value throws NullReferenceException. Every caller in this
        /// class runs inside a try, where that exception becomes an error result carrying the
        /// exception message.
        /// </summary>
        static private string GetIndexConfigValue(string key)
        {
            if (_config == null)
            {
                // Location is the full path of the loaded assembly file. Appending ".config"
                // points at its side-by-side file, e.g. Addin.dll becomes Addin.dll.config in the
                // same folder.
                string configFile = Assembly.GetExecutingAssembly().Location + ".config";

                if (configFile == null)
                    throw new Exception("请检查应用程序配置文件 appSettings 节点，是否存在web.config 且 value 不为空的配置节！");

                // Stops with the resolved path in the message. A missing file then shows up in
                // errMsg of whichever RFC method triggered the first read.
                if (!File.Exists(configFile))
                    throw new Exception(string.Format("配置文件不存在：{0}", configFile));

                // ExeConfigurationFileMap with ConfigurationUserLevel.None opens an arbitrary file
                // as exe-level configuration, independent of the process's default config file.
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = configFile;

                _config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(
                  fileMap, ConfigurationUserLevel.None);
            }
            // Runs on every lookup, cached or not. Values are returned as raw strings and passed
            // unconverted into RfcConfigParameters.
            return _config.AppSettings.Settings[key].Value;
        }

        /// <summary>
        /// Only the name "DEV" produces a destination; any other name returns null. Every caller in
        /// this class passes "DEV". The ten settings are read and the destination obtained only
        /// while _rfc is null, so after the first successful call the connection settings stay
        /// fixed for the rest of the process.
        /// </summary>
        static private SAP.Middleware.Connector.RfcDestination RegisterRfc(string destinationName)
        {
            if ("DEV".Equals(destinationName))   //开发环境
            {
                if (_rfc == null)
                {
                    // The parameter set is filled from ten appSettings keys, one Add per key. The
                    // file must supply all of them, otherwise GetIndexConfigValue throws before
                    // any connection is attempted.
                    SAP.Middleware.Connector.RfcConfigParameters par = new SAP.Middleware.Connector.RfcConfigParameters();
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.Name, GetIndexConfigValue("SAP_Name"));   //SAP系统描述(可用SYSID)
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.AppServerHost, GetIndexConfigValue("SAP_AppServerHost"));   //SAP服务器IP
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.SystemNumber, GetIndexConfigValue("SAP_SystemNumber"));   //系统编号
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.User, GetIndexConfigValue("SAP_User"));          //账户名
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.Password, GetIndexConfigValue("SAP_Password"));      //密码
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.Client, GetIndexConfigValue("SAP_Client"));        //客户端编号
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.Language, GetIndexConfigValue("SAP_Language"));       //登录语言
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.PoolSize, GetIndexConfigValue("SAP_PoolSize"));      //指定为该应用程序保持打开多少连接
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.PeakConnectionsLimit, GetIndexConfigValue("SAP_PeakConnectionsLimit"));   //指定可以打开该目的端的最大连接数
                    par.Add(SAP.Middleware.Connector.RfcConfigParameters.IdleTimeout, GetIndexConfigValue("SAP_IdleTimeout"));   //指定当前连接的最大逗留时间，单位是秒

                    // If GetDestination throws, _rfc stays null and the exception reaches the
                    // caller's catch, so the next call starts again and rereads the settings.
                    _rfc = SAP.Middleware.Connector.RfcDestinationManager.GetDestination(par);
                }

                return _rfc;
            }

            // Reached for every name other than "DEV"; no destination is created or cached.
            return null;
            
        }
        /// <summary>
        /// Expects JSON such as {"materials":["M1","M2"]} and returns a PriceResult whose prices
        /// list runs parallel to the request: one entry per input item, in input order, duplicates
        /// included. A material that SAP does not return gets price 0.
        /// </summary>
        public string GetMaterialPrice(string materials)
        {
            Dictionary<string, object> dicTmp;
            try
            {
                //将字符串变成字典
                JavaScriptSerializer js = new JavaScriptSerializer();
                // JavaScriptSerializer returns JSON arrays as ArrayList, which is why the as IList
                // cast works. A missing "materials" key throws KeyNotFoundException. A value that
                // is not an array gives null and the foreach throws. Both end in the catch.
                dicTmp = js.Deserialize<Dictionary<string, object>>(materials);
                IList materiallist = dicTmp["materials"] as IList;
                //调用接口获取物料价格
                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                // ZFM_FOR_PDM_I001 takes the materials in table IT_MATNR. It answers with status
                // in EV_MSGTY/EV_MSGTX and prices in ET_DATA.
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_PDM_I001");
                SAP.Middleware.Connector.IRfcStructure Row = null;
                // The import table belongs to this function instance, so rows inserted here travel
                // only with this Invoke.
                SAP.Middleware.Connector.IRfcTable Table_Import = function.GetTable("IT_MATNR");
                foreach (Object matr in materiallist)
                {
                    // Each item gets a fresh row built from the table's line type and appended
                    // with Insert. ToString turns numeric JSON values into text, e.g. 10023
                    // becomes "10023".
                    Row = Table_Import.Metadata.LineType.CreateStructure();
                    Row.SetValue("MATNR", matr.ToString());
                    Table_Import.Insert(Row);
                }                
                // Sends the filled import table and waits for the reply. Connection or ABAP
                // failures raise exceptions that reach the catch.
                function.Invoke(dest);
                string msg_ty = function.GetString("EV_MSGTY");
                // Exact, case-sensitive match on "E". Any other status, blank included, is handled
                // as success.
                if(msg_ty == "E")
                {
                    string msg_txt = function.GetString("EV_MSGTX");
                    // The SAP message text goes to the caller unchanged, and no prices list is
                    // created.
                    var res = new PriceResult { resFlag = 2147745797, errMsg = msg_txt };
                    return res.ToJson();
                }
                else
                {
                    SAP.Middleware.Connector.IRfcTable Table_Export = function.GetTable("ET_DATA");                    
                    // Success always reports an empty errMsg. The status text from SAP is not read
                    // on this path.
                    var res = new PriceResult { resFlag = 0, errMsg = "" };
                    res.prices = new List<double>();
                    // Outer loop over the request and an inner linear scan of ET_DATA. For n
                    // requested materials and m returned rows this costs n*m lookups, and the
                    // first matching row wins if SAP returns a material twice.
                    foreach (Object matr in materiallist)
                    {
                        double matrPrice = 0;
                        string materialNO = matr.ToString();
                        //遍历返回表，
                        for (int i = 0; i < Table_Export.RowCount; i++)
                        {
                            // CurrentIndex moves the table cursor, and the GetString/GetDouble
                            // calls that follow read that row.
                            Table_Export.CurrentIndex = i;
                            string matr_tmp = Table_Export.GetString("MATNR");
                            // Case-insensitive comparison, so "ab12" in the request matches "AB12"
                            // from SAP. No trimming or padding is applied: "12" and "000012" are
                            // different keys.
                            if (string.Compare(materialNO, matr_tmp, true) == 0)
                            {
                                // KBETR is divided by the unit count in KPEIN to give a unit
                                // price, e.g. KBETR 250.00 with KPEIN "10" gives 25.0.
                                matrPrice = Table_Export.GetDouble("KBETR");
                                string num_tmp = Table_Export.GetString("KPEIN");
                                // int.Parse throws on an empty or non-numeric KPEIN. That ends the
                                // whole request in the catch, not just this material.
                                int num = int.Parse(num_tmp);
                                // A zero or negative unit count keeps the undivided KBETR, e.g.
                                // 250.00 with KPEIN "0" stays 250.0, and avoids dividing by zero.
                                if (num <= 0)
                                    break;
                                matrPrice = matrPrice / num;
                                break;
                            }
                        }
                        // Added even when no row matched, so prices stay index-aligned with the
                        // request.
                        res.prices.Add(matrPrice);
                    }
                    return res.ToJson();
                }                                
                
             }
             catch (Exception ex)
             {
                 // An exception gets the same nonzero flag as an SAP-reported error and carries
                 // only the exception message.
                 var restmp = new PriceResult { resFlag = 2147745797, errMsg = ex.Message };
                 return restmp.ToJson();
             }
        }
        /// <summary>
        /// Takes a bare material number rather than JSON and queries ZMES_MAT_STOCK_INFO for plant
        /// CY01. It returns the sum of LABST over all returned rows as quantity. An empty result
        /// table gives quantity 0.0 with resFlag 0.
        /// </summary>
        public string GetMaterialInventory(string meterailNo)
        {
            try
            {
                // No deserialization here, so a null material number reaches SetValue directly.
                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = null;
                function = repo.CreateFunction("ZMES_MAT_STOCK_INFO");
                function.SetValue("I_MATNR", meterailNo);
                // Plant is fixed to CY01 and I_FLAG is sent empty. Other plants are not asked for
                // in this method.
                function.SetValue("I_WERKS", "CY01");
                function.SetValue("I_FLAG", "");
                function.Invoke(dest);
                // This function reports its status in an E_RETURN structure with TYPE and MESSAGE,
                // not in scalar EV_ fields like the ZFM_FOR_MES functions.
                SAP.Middleware.Connector.IRfcStructure e_return = function.GetStructure("E_RETURN");
                string type = e_return.GetString("TYPE");
                
                // Exact, case-sensitive match; a lowercase "e" counts as success.
                if (type == "E")
                {
                    string msg_txt = e_return.GetString("MESSAGE");
                    var res = new StoreOutResult { resFlag = 2147745797, errMsg = msg_txt };
                    return res.ToJson();
                }
                else
                {
                    // T_EXPORT is read only after a non-error status. Its rows are summed without
                    // any filtering.
                    SAP.Middleware.Connector.IRfcTable Table_Export = function.GetTable("T_EXPORT");
                    var res = new StoreOutResult { resFlag = 0, errMsg = "" };
                    double total = 0.0;
                    //遍历返回表，
                    for (int i = 0; i < Table_Export.RowCount; i++)
                    {
                        Table_Export.CurrentIndex = i;
                        // Adds every row, e.g. rows with LABST 5 and 3.5 give a quantity of 8.5.
                        total += Table_Export.GetDouble("LABST");
                    }
                    res.quantity = total;
                    return res.ToJson();
                }

             }
             catch (Exception ex)
             {
                 // The same nonzero flag as an SAP error, with quantity left at its default.
                 var restmp = new StoreOutResult { resFlag = 2147745797, errMsg = ex.Message };
                 return restmp.ToJson();
             }
        }
        /// <summary>
        /// Creates (mode "I") or maintains (any other string, or a non-string value that becomes
        /// null) a production order from JSON with sapHead, sapBom, sapOperation and mode. The
        /// header, BOM table and operation table are filled, the function is invoked once, and
        /// E_RETURN together with E_AUFNR decide the result. s records the last step reached and
        /// starts the error text when anything throws.
        /// </summary>
        public string MaintainProductOrder(string strImport)
        {
            // Progress marker, overwritten as each step completes so the catch can report where
            // processing stopped.
            string s = "开始";
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                s = "申明";
                // A missing top-level key among sapHead, sapBom, sapOperation or mode throws
                // KeyNotFoundException in the lines below, before any SAP call.
                Dictionary <string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);
                
                // Nested JSON objects come back as Dictionary<string, object>. If sapHead holds a
                // non-object, headdic is null and the first header lookup throws.
                Dictionary<string, object> headdic = dic["sapHead"] as Dictionary<string, object>;
                // sapBom and sapOperation may be JSON null or non-arrays, which gives null here.
                // The loops below are then skipped and no rows are sent.
                IList bomlist = dic["sapBom"] as IList;
                IList oplist = dic["sapOperation"] as IList;
                // Compared with "I" by exact string equality. A numeric mode gives null here and
                // selects the maintain function.
                string mode = dic["mode"] as string;
                s = "获取参数";
                
                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = null;

                // Mode decides the function name here. Below it also decides which header fields
                // are sent and whether the success result carries an order number.
                if (mode == "I")
                {
                    function = repo.CreateFunction("ZMES_PRODODR_CREATE");
                }
                else
                {
                    function = repo.CreateFunction("ZMES_PRODODR_MAINTAIN");
                }

                s = "获取结构";
                // Both function variants must expose I_HEADER, T_BOM and T_OPERATION, because the
                // same names are read whichever one was created.
                SAP.Middleware.Connector.IRfcStructure Hstruc = function.GetStructure("I_HEADER");
                SAP.Middleware.Connector.IRfcTable table_bom = function.GetTable("T_BOM");
                SAP.Middleware.Connector.IRfcTable table_operation = function.GetTable("T_OPERATION");
                // Create path: order type, material, description and plant CY01 are sent only
                // here. The maintain path identifies an existing order by AUFNR instead.
                if (mode == "I")
                {
                    Hstruc.SetValue("AUART", headdic["scheduletype"] as string);
                    // Each marker is set after its SetValue, so it names the last field that
                    // succeeded. If setting MATNR throws, the error text starts with "AUART".
                    s = "AUART";
                    Hstruc.SetValue("MATNR", headdic["materialno"] as string);
                    s = "MATNR";
                    Hstruc.SetValue("MATXT", headdic["name"] as string);
                    s = "MATXT";
                    Hstruc.SetValue("DWERK", "CY01");
                    // orderquantity must be a JSON string for the as string cast. A JSON number
                    // gives null, and null is what SetValue receives.
                    Hstruc.SetValue("GAMNG", headdic["orderquantity"] as string);
                    s = "GAMNG";
                    // Passed as the raw object, so a JSON string or number goes to the connector
                    // unchanged.
                    Hstruc.SetValue("SBMEH", headdic["assemblyunit"]);
                    s = "SBMEH";
                    // Convert.ToDateTime parses strings with the current culture and turns a JSON
                    // null into DateTime.MinValue instead of throwing.
                    Hstruc.SetValue("GSTRP", Convert.ToDateTime(headdic["startdate"]));
                    s = "GSTRP";
                    Hstruc.SetValue("GLTRP", Convert.ToDateTime(headdic["enddate"]));
                    s = "GLTRP";
                    Hstruc.SetValue("ZMESNUM", headdic["companyno"] as string);
                    s = "ZMESNUM";
                    Hstruc.SetValue("ZCHARG", headdic["lotno"] as string);
                    s = "ZCHARG";
                    // Failures while setting ABLAD, including a missing creator key, are
                    // swallowed, so the order is sent without it. The marker then stays at
                    // "ZCHARG".
                    try
                    {
                        Hstruc.SetValue("ABLAD", headdic["creator"] as string);
                        s = "ABLAD";
                    }
                    catch(Exception)
                    {
                        
                    }
                }
                else
                {
                    // Maintain path: the order is found by mo, and quantity, unit, dates,
                    // companyno and lotno are sent again. s is not updated per field here, so a
                    // failure in this block reports the structure-fetch marker.
                    Hstruc.SetValue("AUFNR", headdic["mo"] as string);
                    Hstruc.SetValue("GAMNG", headdic["orderquantity"] as string);
                    Hstruc.SetValue("SBMEH", headdic["assemblyunit"]);
                    Hstruc.SetValue("GSTRP", Convert.ToDateTime(headdic["startdate"]));
                    Hstruc.SetValue("GLTRP", Convert.ToDateTime(headdic["enddate"]));
                    Hstruc.SetValue("ZMESNUM", headdic["companyno"] as string);
                    Hstruc.SetValue("ZCHARG", headdic["lotno"] as string);
                    try
                    {
                        Hstruc.SetValue("ABLAD", headdic["creator"] as string);
                    }
                    catch (Exception)
                    {
                    }
                }
                s = "Head赋值";
                // A null list skips the BOM table entirely.
                if (bomlist != null)
                {
                    foreach (Object bom in bomlist)
                    {
                        // Each element must be a JSON object. A non-object element makes dicbom
                        // null, the key lookup throws, and the whole order is abandoned.
                        Dictionary<string, object> dicbom = bom as Dictionary<string, object>;
                        SAP.Middleware.Connector.IRfcStructure Row = null;
                        // A fresh row from the table's line type, filled and appended once per BOM
                        // line.
                        Row = table_bom.Metadata.LineType.CreateStructure();
                        Row.SetValue("MATNR", dicbom["materialno"] as string);
                        // Sent as text with exactly three decimals, e.g. 2.5 becomes "2.500" and
                        // 1.23456 becomes "1.235". A JSON null converts to 0 ("0.000"), and
                        // non-numeric text throws FormatException.
                        string tmpquantity = Convert.ToDouble(dicbom["l_assemblyquantity"]).ToString("0.000");
                        Row.SetValue("BDMNG", tmpquantity);
                        // The unit is passed as the raw object, like SBMEH in the header.
                        Row.SetValue("MEINS", dicbom["l_assemblyunit"]);
                        table_bom.Insert(Row);
                    }                
                 }
                s = "BOM赋值";
                // A null operation list sends an empty T_OPERATION table.
                if (oplist != null)
                {
                    foreach (Object op in oplist)
                    {
                        Dictionary<string, object> dicOp = op as Dictionary<string, object>;
                        SAP.Middleware.Connector.IRfcStructure Row = null;
                        Row = table_operation.Metadata.LineType.CreateStructure();
                        Row.SetValue("VORNR", dicOp["l_indexno"] as string);
                        Row.SetValue("LTXA1", dicOp["name"] as string);
                        // ToString on the value means a JSON null throws NullReferenceException
                        // and a missing key throws KeyNotFoundException. Only exactly "W" selects
                        // the first branch.
                        if (dicOp["manufacturetype"].ToString() == "W")
                        {
                            // "W" operations get control key ZP02 and a CNY price from
                            // p_processprice with two decimals, e.g. 80 becomes "80.00". No work
                            // center is sent.
                            Row.SetValue("STEUS", "ZP02");
                            Row.SetValue("WAERS", "CNY");
                            Row.SetValue("PREIS", Convert.ToDouble(dicOp["p_processprice"]).ToString("0.00"));
                        }
                        else
                        {
                            // All other operations get the work center from wcno, control key
                            // ZP01, currency CNY and a fixed price of "0.00".
                            Row.SetValue("ARBPL", dicOp["wcno"] as string);
                            Row.SetValue("STEUS", "ZP01");
                            Row.SetValue("WAERS", "CNY");
                            Row.SetValue("PREIS", "0.00");
                        }
                        // Unit H is sent with every operation's VGW01 value.
                        Row.SetValue("VGE01", "H");
                        if (dicOp["p_manufactoryhour"].ToString() == "")
                        {
                            dicOp["p_manufactoryhour"] = "0.00";
                        }
                        // Three-decimal text, e.g. 1.5 becomes "1.500".
                        string tmpquantity = Convert.ToDouble(dicOp["p_manufactoryhour"]).ToString("0.000");
                        Row.SetValue("VGW01", tmpquantity);
                        table_operation.Insert(Row); 
                    }
                }
                s = "operation赋值";
                // One round trip carrying the header, BOM and operations together.
                function.Invoke(dest);
                s = "调用成功";
                // Status and message come from E_RETURN and are read before the branch, so both
                // outcomes can return the SAP text.
                SAP.Middleware.Connector.IRfcStructure e_return = function.GetStructure("E_RETURN");
                string type = e_return.GetString("TYPE");
                string msg_txt = e_return.GetString("MESSAGE");
                // Case-insensitive check. An "E" that still comes with an order number is reported
                // as success with the message. Only "E" with an empty E_AUFNR gives the error
                // flag.
                if (string.Compare(type, "E", true) == 0)
                {
                    // The as string cast gives null if E_AUFNR is not a string, and null is not
                    // equal to "", so that case takes the success branch with PLNNR null.
                    string strAUFNR = function.GetValue("E_AUFNR") as string;
                    if (strAUFNR == "")
                    {
                   
                        var restmp = new Result { resFlag = 2147745797, errMsg = msg_txt };
                        return restmp.ToJson();                
                    }
                    else
                    {
                        var restmp = new NormalResult { resFlag = 0, errMsg = msg_txt };
                        // PLNNR carries the order number SAP reported together with the error
                        // type.
                        restmp.PLNNR = strAUFNR;
                        return restmp.ToJson();
                    }

                }
                else
                {
                    // Only creation returns the order number. Maintenance answers with the plain
                    // Result and the SAP message.
                    if (mode == "I")
                    {
                        string strAUFNR = function.GetValue("E_AUFNR") as string;
                        var restmp = new NormalResult { resFlag = 0, errMsg = msg_txt };
                        restmp.PLNNR = strAUFNR;
                        return restmp.ToJson();
                    }
                    else
                    {
                        var restmp = new Result { resFlag = 0, errMsg = msg_txt };
                        return restmp.ToJson();
                    }

                }
                
            }
            catch (Exception ex)
            {
                 // Error text is the progress marker, the exception message and the stack trace
                 // joined by CRLF. For example, marker "MATNR" shows the failure came after MATNR
                 // was set.
                 var restmp = new Result { resFlag = 2147745797, errMsg = s + "\r\n" +ex.Message + "\r\n" +ex.StackTrace };
                 return restmp.ToJson();
            }
        }
        /// <summary>
        /// Releases the order named by AUFNR through ZFM_FOR_MES_I010 and echoes that number back
        /// as PLNNR. Unlike most methods here it has three outcomes: "E", "W" with its own nonzero
        /// flag, and everything else as success. Both checks ignore case.
        /// </summary>
        public string ReleaseProductOrder(string strImport)
        {
            try {
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);
                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I010");
                // A non-string AUFNR gives null. That null is both sent to SAP and echoed back as
                // PLNNR.
                string aufnr = dic["AUFNR"] as string;
                function.SetValue("IV_AUFNR", aufnr);
                function.Invoke(dest);
                // Type and message are scalar exports of this function, not fields of a return
                // structure.
                string type = function.GetString("EV_TYPE");
                string message = function.GetString("EV_MESSAGE");
                if (string.Compare(type, "E", true) == 0)
                {
                    var res = new NormalResult { resFlag = 2147745797, errMsg = message };
                    res.PLNNR = aufnr;
                    return res.ToJson();
                }
                else if (string.Compare(type, "W", true) == 0)
                {
                    // Warnings get their own flag value, so callers can tell them apart from
                    // errors while still receiving the order number and message.
                    var res = new NormalResult { resFlag = 2231894528, errMsg = message };
                    res.PLNNR = aufnr;
                    return res.ToJson();
                }
                else
                {
                    // Success still passes the SAP message through in errMsg.
                    var res = new NormalResult { resFlag = 0, errMsg = message };
                    res.PLNNR = aufnr;
                    return res.ToJson();
                }
             } 
             catch (Exception ex) 
             {
                 // PLNNR stays unset here, unlike the SAP-reported outcomes above.
                 var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                 return restmp.ToJson();
             }
        }
        /// <summary>
        /// Posts a confirmation for one operation of an order through ZMES_PRODODR_CONFIRM, using
        /// the sapHeader object. It sends order, operation, posting date, quantity, unit, hours and
        /// a rework marker chosen from repairmode. The result carries only the flag and the SAP
        /// message.
        /// </summary>
        public string ReportProductOrder(string strImport)
        {
            try {
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);
                // The key here is sapHeader, not sapHead as in MaintainProductOrder; a wrong key
                // throws KeyNotFoundException.
                Dictionary<string, object> headdic = dic["sapHeader"] as Dictionary<string,object>;

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZMES_PRODODR_CONFIRM");
                SAP.Middleware.Connector.IRfcStructure Hstruc = function.GetStructure("I_HEADER");
                Hstruc.SetValue("AUFNR", headdic["aufnr"] as string);
                Hstruc.SetValue("VORNR", headdic["vornr"] as string);
                // Converted with the current culture; a JSON null becomes DateTime.MinValue.
                Hstruc.SetValue("BUDAT", Convert.ToDateTime(headdic["budat"]));
                // Quantity and unit must be JSON strings; other types give null.
                Hstruc.SetValue("LMNGA", headdic["lmnga"] as string);
                Hstruc.SetValue("MEINH", headdic["meinh"] as string);
                // Hours go as three-decimal text with unit H, e.g. 7.25 becomes "7.250".
                string tmpquantity = Convert.ToDouble(headdic["reporthour"]).ToString("0.000");
                Hstruc.SetValue("ISM01", tmpquantity);
                Hstruc.SetValue("ILE01", "H");
                // Equals on the stored object compares string values. The first literal maps to
                // ZFGFX "P" and the second to "X", and both also send the work center from wcno.
                // Any other value sends an empty ZFGFX and no ARBPL. A missing or null repairmode
                // throws and ends in the catch.
                if (headdic["repairmode"].Equals("返修"))
                {
                    Hstruc.SetValue("ZFGFX", "P");
                    Hstruc.SetValue("ARBPL", headdic["wcno"] as string);
                }
                else if (headdic["repairmode"].Equals("返工"))
                {
                    Hstruc.SetValue("ZFGFX", "X");
                    Hstruc.SetValue("ARBPL", headdic["wcno"] as string);
                }
                else
                {
                    Hstruc.SetValue("ZFGFX", "");
                }
                // Called once with the filled I_HEADER; no table parameters are used by this
                // method.
                function.Invoke(dest);
                SAP.Middleware.Connector.IRfcStructure e_return = function.GetStructure("E_RETURN");
                string type = e_return.GetString("TYPE");
                string msg_txt = e_return.GetString("MESSAGE");
                if (string.Compare(type, "E", true) == 0)
                {
                 
                    var restmp = new Result { resFlag = 2147745797, errMsg = msg_txt };
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new Result { resFlag = 0, errMsg = msg_txt };
                    return restmp.ToJson();
                }
                
             } 
             catch (Exception ex) 
             {
                 // Exception text includes the stack trace after a CRLF, as in
                 // MaintainProductOrder.
                 var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message + "\r\n" + ex.StackTrace };
                 return restmp.ToJson();
             }
        }
        /// <summary>
        /// Cancels a confirmation through ZFM_FOR_MES_I007 with confNo, confCnt, postgDate and
        /// confText read through DicFunc's typed getters. The result carries only the flag and the
        /// SAP message; PLNNR is never set.
        /// </summary>
        public string CancelReportProductOrder(string strImport)
        {
            try {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                // The dictionary is copied with an ordinal ignore-case comparer, so "CONFNO" and
                // "confno" are the same key. The copy constructor throws ArgumentNullException for
                // a JSON null body and ArgumentException when two keys differ only by case. Both
                // are caught below.
                objFun.dic = new Dictionary<string, object>(js.Deserialize<Dictionary<string, object>>(strImport), StringComparer.OrdinalIgnoreCase);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I007");
                function.SetValue("IV_CONF_NO", objFun.GetInt("confNo"));
                function.SetValue("IV_CONF_CNT", objFun.GetInt("confCnt"));
                function.SetValue("IV_POSTG_DATE", objFun.GetTime("postgDate"));
                function.SetValue("IV_CONF_TEXT", objFun.GetString("confText"));
                
                // The four scalar imports are the whole request; no structures or tables are
                // involved.
                function.Invoke(dest);
                string eType = function.GetString("EV_TYPE");
                string eMsg = function.GetString("EV_MESSAGE");
                // Case-insensitive check on EV_TYPE; every other value counts as success.
                if (string.Compare(eType, "E", true) == 0)
                {
                    var restmp = new NormalResult { resFlag = 2147745797, errMsg = eMsg };
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new NormalResult { resFlag = 0, errMsg = eMsg };
                    return restmp.ToJson();
                }
                
             } 
             catch (Exception ex) 
             {
                 var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                 return restmp.ToJson();
             }
        }
        /// <summary>
        /// Creates purchase requisition items through ZFM_FOR_MES_I008 from sapHead and sapBody. On
        /// success it returns the document number EV_BANFN and the items SAP sends back in ET_ITEM.
        /// UnapplyPurchaseOrder and ChangePurchaseOrder call the same function with the same
        /// structures but differ in the op argument, the row OP_TYPE and some body keys.
        /// </summary>
        public string ApplyPurchaseOrder(string strImport)
        {
            Dictionary<string, object> dic;
            try {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I008");
                SAP.Middleware.Connector.IRfcStructure tableHead = function.GetStructure("IS_HEAD");
                // The head is copied with an ignore-case comparer, so "Name", "NAME" and "name"
                // all resolve. The same DicFunc instance is later pointed at each body row in
                // turn, so every read below refers to the row being built.
                objFun.dic = new Dictionary<string, object> (dic["sapHead"] as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase); 
                // op is read from the head with "I" passed as the second argument. The result goes
                // both into the head and into every item row.
                string opType = objFun.GetString("op", "I");
                tableHead.SetValue("OP_TYPE", opType);
                tableHead.SetValue("BANFN", objFun.GetString("name"));
                // Document type comes from the head key BSART, with "NB" passed as the second
                // argument.
                tableHead.SetValue("BSART", objFun.GetString("BSART", "NB"));

                // A missing sapBody throws KeyNotFoundException. A non-array value gives null and
                // the foreach throws. Either way no call is made.
                IList nfscols = dic["sapBody"] as IList;
                SAP.Middleware.Connector.IRfcTable tableItem = function.GetTable("IT_ITEM");
                foreach (Object cs in nfscols)
                {
                    // Each body element must be a JSON object. A non-object element gives null,
                    // and copying it throws ArgumentNullException.
                    objFun.dic = new Dictionary<string, object>(cs as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                    SAP.Middleware.Connector.IRfcStructure strRow = null;
                    strRow = tableItem.Metadata.LineType.CreateStructure();
                    strRow.SetValue("OP_TYPE", opType);
                    strRow.SetValue("BNFPO", objFun.GetString("linecode"));
                    strRow.SetValue("MATNR", objFun.GetString("commodityrecordid"));
                    // Plant is read from materialfactory with "7000" as the second argument. MENGE
                    // goes through GetFloat and EINDT through GetTime, so those values are
                    // converted before they reach the connector.
                    strRow.SetValue("DWERK", objFun.GetString("materialfactory", "7000"));
                    strRow.SetValue("MENGE", objFun.GetFloat("requirequantity"));
                    strRow.SetValue("EINDT", objFun.GetTime("purchasepoint"));
                    strRow.SetValue("AFNAM", objFun.GetString("materialproposer"));
                    strRow.SetValue("BEDNR", objFun.GetString("verifyperson"));
                    tableItem.Insert(strRow);
                }

                // Head and all rows travel in one call; SAP answers for the whole document.
                function.Invoke(dest);
                string eType = function.GetString("EV_TYPE");
                string eMsg = function.GetString("EV_MESSAGE");
                string eBanFn = function.GetString("EV_BANFN");
                // Even on error, the document number from EV_BANFN is returned in PLNNR.
                if (string.Compare(eType, "E", true) == 0)
                {
                    var restmp = new NormalResult { resFlag = 2147745797, errMsg = eMsg };
                    restmp.PLNNR = eBanFn;
                    return restmp.ToJson();
                }
                else
                {
                    SAP.Middleware.Connector.IRfcTable Table_Result = function.GetTable("ET_ITEM");

                    // Success drops EV_MESSAGE: errMsg is empty, and PLNNR carries the document
                    // number.
                    var restmp = new PurchaseApplyResult { resFlag = 0, errMsg = "" ,PLNNR= eBanFn};

                    restmp.purchaseApplyList = new List<SAPPurchaseDetail> ();
                    // Each ET_ITEM row becomes one SAPPurchaseDetail in table order. EINDT comes
                    // back as a string, not a DateTime, and MENGE as a float.
                    for(int i=0; i < Table_Result.RowCount; i++)
                    {
                        SAPPurchaseDetail tmp = new SAPPurchaseDetail();
                        Table_Result.CurrentIndex = i;
                        tmp.lineCode = Table_Result.GetString("BNFPO");
                        tmp.commodityRecordId = Table_Result.GetString("MATNR");
                        tmp.materialFactory = Table_Result.GetString("DWERK");
                        tmp.requireQuantity = Table_Result.GetFloat("MENGE");
                        tmp.purchasePoint = Table_Result.GetString("EINDT");
                        tmp.materialProposer = Table_Result.GetString("AFNAM");
                        tmp.verifyPerson = Table_Result.GetString("BEDNR");
                        restmp.purchaseApplyList.Add(tmp);
                    }
                    return restmp.ToJson();
                }
                
             } 
             catch (Exception ex) 
             {
                 // An exception returns a NormalResult with no item list and no document number.
                 var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                 return restmp.ToJson();
             }
        }
        /// <summary>
        /// Same call as ApplyPurchaseOrder against ZFM_FOR_MES_I008, with "D" as the op argument.
        /// Only the flag and message come back, and PLNNR is always empty.
        /// </summary>
        public string UnapplyPurchaseOrder(string strImport)
        {
            Dictionary<string, object> dic;
            try {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I008");
                SAP.Middleware.Connector.IRfcStructure tableHead = function.GetStructure("IS_HEAD");
                objFun.dic = new Dictionary<string, object>(dic["sapHead"] as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                // The head op may come from the request, but the rows below are fixed to "D"
                // whatever the head holds.
                string opType = objFun.GetString("op", "D");
                tableHead.SetValue("OP_TYPE", opType);
                tableHead.SetValue("BANFN", objFun.GetString("name"));
                tableHead.SetValue("BSART", objFun.GetString("BSART", "NB"));

                IList nfscols = dic["sapBody"] as IList;
                SAP.Middleware.Connector.IRfcTable tableItem = function.GetTable("IT_ITEM");
                foreach (Object cs in nfscols)
                {
                    objFun.dic = new Dictionary<string, object>(cs as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                    SAP.Middleware.Connector.IRfcStructure strRow = null;
                    strRow = tableItem.Metadata.LineType.CreateStructure();
                    // Row operation is hard-coded, so head and rows can carry different OP_TYPE
                    // values when the request sets op.
                    strRow.SetValue("OP_TYPE", "D");
                    strRow.SetValue("BNFPO", objFun.GetString("linecode"));
                    strRow.SetValue("MATNR", objFun.GetString("commodityrecordid"));
                    strRow.SetValue("DWERK", objFun.GetString("materialfactory", "7000"));
                    strRow.SetValue("MENGE", objFun.GetFloat("requirequantity"));
                    strRow.SetValue("EINDT", objFun.GetTime("purchasepoint"));
                    strRow.SetValue("AFNAM", objFun.GetString("materialproposer"));
                    strRow.SetValue("BEDNR", objFun.GetString("verifyperson"));
                    tableItem.Insert(strRow);
                }

                function.Invoke(dest);
                string eType = function.GetString("EV_TYPE");
                string eMsg = function.GetString("EV_MESSAGE");
                // Case-insensitive check; both outcomes clear PLNNR.
                if (string.Compare(eType, "E", true) == 0)
                {
                    var restmp = new NormalResult { resFlag = 2147745797, errMsg = eMsg };
                    restmp.PLNNR = "";
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new NormalResult { resFlag = 0, errMsg = eMsg };
                    restmp.PLNNR = "";
                    return restmp.ToJson();
                }
                
             } 
             catch (Exception ex) 
             {
                 var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                 return restmp.ToJson();
             }
        }
        /// <summary>
        /// Same shape as ApplyPurchaseOrder with "U" as the op argument and rows fixed to "U".
        /// Delivery date and requester come from productiondate and materialplaner instead of
        /// purchasepoint and materialproposer, so the body keys differ between the three purchase
        /// methods.
        /// </summary>
        public string ChangePurchaseOrder(string strImport)
        {
            Dictionary<string, object> dic;
            try
            {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I008");
                SAP.Middleware.Connector.IRfcStructure tableHead = function.GetStructure("IS_HEAD");
                objFun.dic = new Dictionary<string, object>(dic["sapHead"] as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                // As in UnapplyPurchaseOrder, only the head takes op from the request; the rows
                // below always use "U".
                string opType = objFun.GetString("op", "U");
                tableHead.SetValue("OP_TYPE", opType);
                tableHead.SetValue("BANFN", objFun.GetString("name"));
                tableHead.SetValue("BSART", objFun.GetString("BSART", "NB"));

                IList nfscols = dic["sapBody"] as IList;
                SAP.Middleware.Connector.IRfcTable tableItem = function.GetTable("IT_ITEM");
                foreach (Object cs in nfscols)
                {
                    objFun.dic = new Dictionary<string, object>(cs as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                    SAP.Middleware.Connector.IRfcStructure strRow = null;
                    strRow = tableItem.Metadata.LineType.CreateStructure();
                    strRow.SetValue("OP_TYPE", "U");
                    strRow.SetValue("BNFPO", objFun.GetString("linecode"));
                    strRow.SetValue("MATNR", objFun.GetString("commodityrecordid"));
                    strRow.SetValue("DWERK", objFun.GetString("materialfactory", "7000"));
                    strRow.SetValue("MENGE", objFun.GetFloat("requirequantity"));
                    // Date key here is productiondate; a body that only has purchasepoint leaves
                    // this value to however GetTime handles an absent key.
                    strRow.SetValue("EINDT", objFun.GetTime("productiondate"));
                    // Requester key here is materialplaner, unlike materialproposer in the apply
                    // and unapply methods.
                    strRow.SetValue("AFNAM", objFun.GetString("materialplaner"));
                    strRow.SetValue("BEDNR", objFun.GetString("verifyperson"));
                    tableItem.Insert(strRow);
                }

                function.Invoke(dest);
                string eType = function.GetString("EV_TYPE");
                string eMsg = function.GetString("EV_MESSAGE");
                if (string.Compare(eType, "E", true) == 0)
                {
                    var restmp = new NormalResult { resFlag = 2147745797, errMsg = eMsg };
                    restmp.PLNNR = "";
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new NormalResult { resFlag = 0, errMsg = eMsg };
                    restmp.PLNNR = "";
                    return restmp.ToJson();
                }

            }
            catch (Exception ex)
            {
                var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }
        /// <summary>
        /// Reads routing operations and components for a material through ZFM_FOR_MES_I012. It
        /// returns a ProcessMatrResult whose dic holds "route" and "materials" lists, plus the base
        /// quantity EV_BMENG as baseQty. The PO value only decides which component table is read:
        /// ET_ITEM2 when PO is non-empty, ET_ITEM3 otherwise.
        /// </summary>
        public string GetProcessMaterialList(string strPcOrder)
        {            
            try {
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strPcOrder);
                // A missing PO key throws here. A non-string PO gives null, which only makes
                // po.Length throw after the SAP call, in the outer catch.
                string po = dic["PO"] as string;

                SAP.Middleware.Connector.IRfcFunction function =  null;
                // The inner try covers connection, parameter and call failures and returns at
                // once. Problems while reading the reply fall to the outer catch. Both give the
                // same kind of error result.
                try{
                    SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                    SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                    function = repo.CreateFunction("ZFM_FOR_MES_I012");
                    // AUFNR is sent empty and PLNTY fixed to "N". The lookup is driven by MATNR,
                    // J_3AKORD, WERKS, PLNNR and PLNAL taken from the request keys MATERIALNO,
                    // GRIDVALUE, FACTORY, SAP_PLNNR and SAP_PLNAL.
                    SAP.Middleware.Connector.IRfcStructure tableHead = function.GetStructure("IV_DATA", true);
                    tableHead.SetValue("AUFNR", "");
                    tableHead.SetValue("MATNR", dic["MATERIALNO"] as string);
                    tableHead.SetValue("J_3AKORD", dic["GRIDVALUE"] as string);
                    tableHead.SetValue("WERKS", dic["FACTORY"] as string);
                    tableHead.SetValue("PLNTY", "N");
                    tableHead.SetValue("PLNNR", dic["SAP_PLNNR"] as string);
                    tableHead.SetValue("PLNAL", dic["SAP_PLNAL"] as string);                
                    function.Invoke(dest);
                }
                catch (Exception ex)
                {
                    var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                    return restmp.ToJson();
                }
                // Only reached when Invoke succeeded, so function is never null here.
                string type = function.GetString("EV_TYPE");
                string message = function.GetString("EV_MESSAGE");
                if (string.Compare(type, "E", true) == 0)
                {
                    // The material and factory from the request are appended to the SAP message
                    // with fixed labels, so the caller sees which input failed.
                    message = message + "，物料号[" + dic["MATERIALNO"] + "]";
                    message = message + "，工厂[" + dic["FACTORY"] + "]";
                    var res = new NormalResult { resFlag = 2147745797, errMsg = message };
                    return res.ToJson();
                }
                else
                {
                    // Base quantity returned beside the lists as baseQty.
                    double quantity = function.GetDouble("EV_BMENG");
                    Dictionary<string, object> resdic = new Dictionary<string, object>();
                    List<Dictionary<string, object>> reslist = new List<Dictionary<string, object>>();
                    // The list is stored in the dictionary before it is filled. Because it is the
                    // same reference, rows added later appear in resdic.
                    resdic["route"] = reslist;

                    //工艺信息
                    SAP.Middleware.Connector.IRfcTable table = function.GetTable("ET_ITEM1");
                    // Every value is read with GetString, so numeric fields such as VGW03 and
                    // MENGE reach the caller as text.
                    for (int i = 0; i < table.RowCount; i++)
                    {
                        table.CurrentIndex = i;
                        Dictionary<string, object> row = new Dictionary<string, object>();
                        row["VORNR"] = table.GetString("VORNR");
                        row["LTXA1"] = table.GetString("LTXA1");
                        row["ARBPL"] = table.GetString("ARBPL");
                        row["VGW03"] = table.GetString("VGW03");
                        reslist.Add(row);
                    }

                    List<Dictionary<string, object>> materials = new List<Dictionary<string, object>>();
                    resdic["materials"] = materials;

                    //材料信息
                    if (po.Length > 0)
                    {
                        // Non-empty PO selects ET_ITEM2, empty selects ET_ITEM3. Both are read
                        // with the same six fields, so the output keys do not change.
                        table = function.GetTable("ET_ITEM2");
                    }
                    else
                    {
                        table = function.GetTable("ET_ITEM3");
                    }
                    for (int i = 0; i < table.RowCount; i++)
                    {
                        table.CurrentIndex = i;
                        Dictionary<string, object> row = new Dictionary<string, object>();
                        row["POSNR"] = table.GetString("POSNR");
                        row["MATNR"] = table.GetString("MATNR");
                        row["MAKTX"] = table.GetString("MAKTX");
                        row["MENGE"] = table.GetString("MENGE");
                        row["MEINS"] = table.GetString("MEINS");
                        row["VORNR"] = table.GetString("VORNR");
                        materials.Add(row);
                    }
                        
                    // errMsg carries the SAP message even on success.
                    ProcessMatrResult restmp = new ProcessMatrResult { resFlag = 0, errMsg = message, baseQty=quantity };
                    restmp.dic = resdic;
                    return restmp.ToJson();
                }
             } 
             catch (Exception ex) 
             {
                 var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                 return restmp.ToJson();
             }
        }
        /// <summary>
        /// Reads operations and components of an existing order (PO) through ZFM_FOR_MES_I006. It
        /// returns them in the same route/materials layout as GetProcessMaterialList, renaming
        /// SAP's longer field names to that method's short keys. baseQty is always 1.
        /// </summary>
        public string GetProcessMaterialListFromMO(string strPcOrder)
        {
            try {
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strPcOrder);
                string po = dic["PO"] as string;

                SAP.Middleware.Connector.IRfcFunction function = null;
                try
                {
                    SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                    SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                    function = repo.CreateFunction("ZFM_FOR_MES_I006");
                    // The PO value goes straight into IV_AUFNR; a non-string value gives null.
                    function.SetValue("IV_AUFNR", po);
                    function.Invoke(dest);
                }
                catch (Exception ex)
                {
                    // Connection or call failures return here, before EV_TYPE is read.
                    var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                    return restmp.ToJson();
                }
                string type = function.GetString("EV_TYPE");
                string message = function.GetString("EV_MESSAGE");
                if (string.Compare(type, "E", true) == 0)
                {
                    var res = new NormalResult { resFlag = 2147745797, errMsg = message };
                    return res.ToJson();
                }
                else
                {
                    // Fixed at 1 because no base quantity is read from this function; component
                    // quantities are passed on as SAP returns them.
                    double quantity = 1;
                    Dictionary<string, object> resdic = new Dictionary<string, object>();
                    List<Dictionary<string, object>> reslist = new List<Dictionary<string, object>>();
                    resdic["route"] = reslist;
                    //工艺信息
                    SAP.Middleware.Connector.IRfcTable table = function.GetTable("ET_OPERATION");
                    for (int i = 0; i < table.RowCount; i++)
                    {
                        table.CurrentIndex = i;
                        Dictionary<string, object> row = new Dictionary<string, object>();
                        // OPERATION_NUMBER, DESCRIPTION and WORK_CENTER map onto VORNR, LTXA1 and
                        // ARBPL, so consumers can read the routes of both methods the same way.
                        // These rows carry no VGW03 key.
                        row["VORNR"] = table.GetString("OPERATION_NUMBER");
                        row["LTXA1"] = table.GetString("DESCRIPTION");
                        row["ARBPL"] = table.GetString("WORK_CENTER");
                        reslist.Add(row);
                    }
                    List<Dictionary<string, object>> materials = new List<Dictionary<string, object>>();
                    resdic["materials"] = materials;
                    //材料信息
                    table = function.GetTable("ET_COMPONENT");
                    for (int i = 0; i < table.RowCount; i++)
                    {
                        table.CurrentIndex = i;
                        string dInd = table.GetString("DELETION_INDICATOR");
                        // Components marked "X" in DELETION_INDICATOR are dropped; any other
                        // value, blank included, is kept. Kept rows add RGEKZ, RSNUM and RSPOS to
                        // the shared material keys.
                        if (dInd != "X")
                        {   //未删除
                            Dictionary<string, object> row = new Dictionary<string, object>();
                            row["POSNR"] = table.GetString("ITEM_NUMBER");
                            row["MATNR"] = table.GetString("MATERIAL");
                            row["MAKTX"] = table.GetString("MATERIAL_DESCRIPTION");
                            row["MENGE"] = table.GetString("REQ_QUAN");
                            row["MEINS"] = table.GetString("BASE_UOM");
                            row["VORNR"] = table.GetString("OPERATION");
                            row["RGEKZ"] = table.GetString("BACKFLUSH");
                            row["RSNUM"] = table.GetString("RESERVATION_NUMBER");
                            row["RSPOS"] = table.GetString("RESERVATION_ITEM");
                            materials.Add(row);
                        }
                    }

                    // Same result shape as GetProcessMaterialList, with the SAP message in errMsg.
                    ProcessMatrResult restmp = new ProcessMatrResult { resFlag = 0, errMsg = message, baseQty = quantity };
                    restmp.dic = resdic;
                    return restmp.ToJson();
                }
            }
            catch (Exception ex)
            {
                var restmp = new NormalResult { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }
        /// <summary>
        /// Same request shape and flow as GetMaterialPrice, but it calls ZFM_FOR_MES_I016 and
        /// returns every ET_DATA row as a MatrDetail. Rows follow SAP's order and count, not the
        /// request's: materials SAP does not return are simply absent, and duplicates appear as
        /// often as SAP sends them.
        /// </summary>
        public string GetMaterialDetailList(string strMaterialList)
        {
            Dictionary<string, object> dicTmp;
            try
            {
                //将字符串变成字典
                JavaScriptSerializer js = new JavaScriptSerializer();
                dicTmp = js.Deserialize<Dictionary<string, object>>(strMaterialList);
                IList materiallist = dicTmp["materials"] as IList;
                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I016");
                SAP.Middleware.Connector.IRfcStructure Row = null;
                SAP.Middleware.Connector.IRfcTable Table_Import = function.GetTable("IT_MATNR");
                // Numeric JSON items are turned into text with ToString, as in GetMaterialPrice.
                foreach (Object matr in materiallist)
                {
                    Row = Table_Import.Metadata.LineType.CreateStructure();
                    Row.SetValue("MATNR", matr.ToString());
                    Table_Import.Insert(Row);
                }
                function.Invoke(dest);
                // Exact, case-sensitive match on "E", as in GetMaterialPrice.
                string msg_ty = function.GetString("EV_TYPE");
                if (msg_ty == "E")
                {
                    string msg_txt = function.GetString("EV_MESSAGE");
                    var res = new MatrDetailResult { resFlag = 2147745797, errMsg = msg_txt };
                    return res.ToJson();
                }
                else
                {
                    SAP.Middleware.Connector.IRfcTable Table_Export = function.GetTable("ET_DATA");
                    var res = new MatrDetailResult { resFlag = 0, errMsg = "" };
                    // The list starts empty, so a successful reply with no rows serializes as an
                    // empty list rather than null.
                    res.MaterialDetailList = new List<MatrDetail>();
                        //遍历返回表，
                        for (int i = 0; i < Table_Export.RowCount; i++)
                        {
                            MatrDetail dtTmp = new MatrDetail();
                            
                            Table_Export.CurrentIndex = i;
                            dtTmp.materialNo = Table_Export.GetString("MATNR");
                            dtTmp.materialDesc = Table_Export.GetString("MAKTX");
                            dtTmp.matrGrp = Table_Export.GetString("EKGRP");
                            // BSTMI, EISBE and KBETR are read as doubles; all other fields are
                            // read as strings.
                            dtTmp.fMinLot = Table_Export.GetDouble("BSTMI");
                            dtTmp.matrSpan = Table_Export.GetString("LFRHY");
                            dtTmp.planMaker = Table_Export.GetString("DISPO");
                            dtTmp.fSafeVolumn = Table_Export.GetDouble("EISBE");
                            dtTmp.factory = Table_Export.GetString("RAUBE");
                            dtTmp.purcharseMode = Table_Export.GetString("BESKZ");
                            dtTmp.fPrice = Table_Export.GetDouble("KBETR");
                            dtTmp.prdHarch = Table_Export.GetString("PRDHA");
                            res.MaterialDetailList.Add(dtTmp);
                        }
                    return res.ToJson();
                }

            }
            catch (Exception ex)
            {
                var restmp = new PriceResult { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }
        /// <summary>
        /// Posts a goods movement through ZFM_FOR_MES_I019 from sapHead and sapBody. It returns the
        /// document number and year from EV_MBLNR and EV_MJAHR in both the success and the
        /// SAP-error result. Head and row keys are the SAP field names themselves, matched without
        /// regard to case.
        /// </summary>
        public string AcceptMaterial_315_SAP(string strImport)
        {
            Dictionary<string, object> dic;
            try
            {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I019");
                SAP.Middleware.Connector.IRfcStructure tableHead = function.GetStructure("IS_HEAD");
                objFun.dic = new Dictionary<string, object>(dic["sapHead"] as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                tableHead.SetValue("MATREQNO", objFun.GetString("MATREQNO"));
                tableHead.SetValue("TYPE", objFun.GetString("TYPE"));
                tableHead.SetValue("SHIPPER", objFun.GetString("SHIPPER"));
                // WADAT and WAZEI are forwarded as strings; no date or time conversion happens in
                // this method.
                tableHead.SetValue("WADAT", objFun.GetString("WADAT"));
                tableHead.SetValue("WAZEI", objFun.GetString("WAZEI"));
                tableHead.SetValue("POST_TEXT", objFun.GetString("POST_TEXT"));

                // Reference document MBLNR_313 from the head is passed on unchanged.
                tableHead.SetValue("MBLNR_313", objFun.GetString("MBLNR_313"));

                IList nfscols = dic["sapBody"] as IList;
                SAP.Middleware.Connector.IRfcTable tableItem = function.GetTable("IT_ITEM");
                foreach (Object cs in nfscols)
                {
                    objFun.dic = new Dictionary<string, object>(cs as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                    SAP.Middleware.Connector.IRfcStructure strRow = null;
                    strRow = tableItem.Metadata.LineType.CreateStructure();
                    strRow.SetValue("MATNR", objFun.GetString("MATNR"));
                    // Quantity WAMNG is sent as text, unlike the purchase methods, which use
                    // GetFloat.
                    strRow.SetValue("WAMNG", objFun.GetString("WAMNG"));
                    strRow.SetValue("LGORT", objFun.GetString("LGORT"));
                    tableItem.Insert(strRow);
                }

                // Head and item table go in one call; SAP posts or rejects them together.
                function.Invoke(dest);

                string eType = function.GetString("EV_TYPE");
                string eMsg = function.GetString("EV_MESSAGE");
                string sMblnr = function.GetString("EV_MBLNR");
                string sMjahr = function.GetString("EV_MJAHR");
                if (string.Compare(eType, "E", true) == 0)
                {
                    // Document number and year are returned even when the type is "E".
                    var restmp = new Material315Result { resFlag = 2147745797, errMsg = eMsg };
                    restmp.MBLNR = sMblnr;
                    restmp.MJAHR = sMjahr;
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new Material315Result { resFlag = 0, errMsg = eMsg };
                    restmp.MBLNR = sMblnr;
                    restmp.MJAHR = sMjahr;
                    return restmp.ToJson();
                }
            }
            catch (Exception ex)
            {
                // An exception leaves MBLNR and MJAHR unset.
                var restmp = new Material315Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }
        /// <summary>
        /// Like AcceptMaterial_315_SAP but through ZFM_FOR_MES_I020. The head also carries
        /// reference document numbers and years for 311, 313 and 315 plus EBELN, and each row adds
        /// SMATN, RSNUM, RSPOS and BWART.
        /// </summary>
        public string BatchMaterial_261_SAP(string strImport)
        {
            Dictionary<string, object> dic;
            try
            {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                dic = js.Deserialize<Dictionary<string, object>>(strImport);


                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I020");
                SAP.Middleware.Connector.IRfcStructure tableHead = function.GetStructure("IS_HEAD");
                objFun.dic = new Dictionary<string, object>(dic["sapHead"] as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                tableHead.SetValue("MATREQNO", objFun.GetString("MATREQNO"));
                tableHead.SetValue("TYPE", objFun.GetString("TYPE"));
                tableHead.SetValue("SHIPPER", objFun.GetString("SHIPPER"));
                tableHead.SetValue("WADAT", objFun.GetString("WADAT"));
                tableHead.SetValue("WAZEI", objFun.GetString("WAZEI"));
                tableHead.SetValue("POST_TEXT", objFun.GetString("POST_TEXT"));

                // Each reference number is paired with its year, and all six are passed as strings
                // exactly as received.
                tableHead.SetValue("MBLNR_311", objFun.GetString("MBLNR_311"));
                tableHead.SetValue("MJAHR_311", objFun.GetString("MJAHR_311"));

                tableHead.SetValue("MBLNR_313", objFun.GetString("MBLNR_313"));
                tableHead.SetValue("MJAHR_313", objFun.GetString("MJAHR_313"));

                tableHead.SetValue("MBLNR_315", objFun.GetString("MBLNR_315"));
                tableHead.SetValue("MJAHR_315", objFun.GetString("MJAHR_315"));

                tableHead.SetValue("EBELN", objFun.GetString("EBELN"));

                IList nfscols = dic["sapBody"] as IList;
                SAP.Middleware.Connector.IRfcTable tableItem = function.GetTable("IT_ITEM");
                foreach (Object cs in nfscols)
                {
                    objFun.dic = new Dictionary<string, object>(cs as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                    SAP.Middleware.Connector.IRfcStructure strRow = null;
                    strRow = tableItem.Metadata.LineType.CreateStructure();
                    strRow.SetValue("MATNR", objFun.GetString("MATNR"));
                    strRow.SetValue("SMATN", objFun.GetString("SMATN"));
                    strRow.SetValue("WAMNG", objFun.GetString("WAMNG"));
                    strRow.SetValue("LGORT", objFun.GetString("LGORT"));
                    // RSNUM and RSPOS match the reservation keys that GetProcessMaterialListFromMO
                    // returns for each component.
                    strRow.SetValue("RSNUM", objFun.GetString("RSNUM"));
                    strRow.SetValue("RSPOS", objFun.GetString("RSPOS"));
                    // Movement type comes from each row, so one request can carry different BWART
                    // values per line.
                    strRow.SetValue("BWART", objFun.GetString("BWART"));
                    tableItem.Insert(strRow);
                }

                function.Invoke(dest);
                string eType = function.GetString("EV_TYPE");
                string eMsg = function.GetString("EV_MESSAGE");
                string sMblnr = function.GetString("EV_MBLNR");
                string sMjahr = function.GetString("EV_MJAHR");
                if (string.Compare(eType, "E", true) == 0)
                {
                    // Document number and year are returned even with an error type.
                    var restmp = new Material261Result { resFlag = 2147745797, errMsg = eMsg };
                    restmp.MBLNR = sMblnr;
                    restmp.MJAHR = sMjahr;
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new Material261Result { resFlag = 0, errMsg = eMsg };
                    restmp.MBLNR = sMblnr;
                    restmp.MJAHR = sMjahr;
                    return restmp.ToJson();
                }                
            }
            catch (Exception ex)
            {
                var restmp = new Material261Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }

        /// <summary>
        /// Same pattern through ZFM_FOR_MES_I023, with no reference documents in the head. Each row
        /// names a source LGORT and a target MOVE_PLANT/MOVE_STLOC. Results reuse
        /// Material261Result.
        /// </summary>
        public string ReqAcceptMaterial_311(string strImport)
        {
            Dictionary<string, object> dic;
            try
            {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I023");
                SAP.Middleware.Connector.IRfcStructure tableHead = function.GetStructure("IS_HEAD");
                objFun.dic = new Dictionary<string, object>(dic["sapHead"] as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                tableHead.SetValue("MATREQNO", objFun.GetString("MATREQNO"));
                tableHead.SetValue("TYPE", objFun.GetString("TYPE"));
                tableHead.SetValue("SHIPPER", objFun.GetString("SHIPPER"));
                tableHead.SetValue("WADAT", objFun.GetString("WADAT"));
                tableHead.SetValue("WAZEI", objFun.GetString("WAZEI"));
                tableHead.SetValue("POST_TEXT", objFun.GetString("POST_TEXT"));


                IList nfscols = dic["sapBody"] as IList;
                SAP.Middleware.Connector.IRfcTable tableItem = function.GetTable("IT_ITEM");
                foreach (Object cs in nfscols)
                {
                    objFun.dic = new Dictionary<string, object>(cs as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                    SAP.Middleware.Connector.IRfcStructure strRow = null;
                    strRow = tableItem.Metadata.LineType.CreateStructure();
                    strRow.SetValue("MATNR", objFun.GetString("MATNR"));
                    strRow.SetValue("LGORT", objFun.GetString("LGORT"));
                    strRow.SetValue("WAMNG", objFun.GetString("WAMNG"));
                    // Target plant and storage location are read per row, so lines of one request
                    // can move to different targets.
                    strRow.SetValue("MOVE_PLANT", objFun.GetString("MOVE_PLANT"));
                    strRow.SetValue("MOVE_STLOC", objFun.GetString("MOVE_STLOC"));
                    
                    tableItem.Insert(strRow);
                }

                function.Invoke(dest);
                string eType = function.GetString("EV_TYPE");
                string eMsg = function.GetString("EV_MESSAGE");
                string sMblnr = function.GetString("EV_MBLNR");
                string sMjahr = function.GetString("EV_MJAHR");
                if (string.Compare(eType, "E", true) == 0)
                {
                    var restmp = new Material261Result { resFlag = 2147745797, errMsg = eMsg };
                    restmp.MBLNR = sMblnr;
                    restmp.MJAHR = sMjahr;
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new Material261Result { resFlag = 0, errMsg = eMsg };
                    restmp.MBLNR = sMblnr;
                    restmp.MJAHR = sMjahr;
                    return restmp.ToJson();
                }                
            }
            catch (Exception ex)
            {
                var restmp = new Material261Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }

        /// <summary>
        /// Sends only a row table IT_DATA to ZFM_FOR_MES_I022 and returns the flag and message. No
        /// head structure is filled, so any sapHead in the request is not read.
        /// </summary>
        public string NoticeMaterialSeleted_SAP(string strImport)
        {
            Dictionary<string, object> dic;
            try
            {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I022");
                // sapBody must be a JSON array; otherwise the foreach throws and no call is made.
                IList nfscols = dic["sapBody"] as IList;
                SAP.Middleware.Connector.IRfcTable tableItem = function.GetTable("IT_DATA");
                foreach (Object cs in nfscols)
                {
                    objFun.dic = new Dictionary<string, object>(cs as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                    SAP.Middleware.Connector.IRfcStructure strRow = null;
                    strRow = tableItem.Metadata.LineType.CreateStructure();
                    strRow.SetValue("MATREQNO", objFun.GetString("MATREQNO"));
                    strRow.SetValue("AUFNR", objFun.GetString("AUFNR"));
                    strRow.SetValue("MATNR", objFun.GetString("MATNR"));
                    strRow.SetValue("POSNR", objFun.GetString("POSNR"));
                    strRow.SetValue("MENGE", objFun.GetString("MENGE"));
                    strRow.SetValue("VORNR", objFun.GetString("VORNR"));
                    // All seven fields, MENGE included, are passed as strings.
                    strRow.SetValue("FLAG", objFun.GetString("FLAG"));
                    tableItem.Insert(strRow);
                }

                function.Invoke(dest);
                string eType = function.GetString("EV_TYPE");
                string eMsg = function.GetString("EV_MESSAGE");
                if (string.Compare(eType, "E", true) == 0)
                {
                    var restmp = new Result { resFlag = 2147745797, errMsg = eMsg };
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new Result { resFlag = 0, errMsg = eMsg };
                    return restmp.ToJson();
                }
            }
            catch (Exception ex)
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }
        /// <summary>
        /// Calls ZFM_FOR_MES_I009 for order SAPPO with two dates taken from CAPPDATE and BOMDATE,
        /// and returns the flag and the SAP message.
        /// </summary>
        public string RefreshMO(string strImport)
        {
            try{
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I009");
                function.SetValue("IV_AUFNR", dic["SAPPO"] as string);
                // Convert.ToDateTime turns a JSON null into DateTime.MinValue and parses strings
                // with the current culture. Text it cannot parse throws and ends in the catch
                // before the call.
                function.SetValue("IV_PLAUF", Convert.ToDateTime(dic["CAPPDATE"]));
                function.SetValue("IV_AUFLD", Convert.ToDateTime(dic["BOMDATE"]));
                function.Invoke(dest);     
                string type = function.GetString("EV_TYPE");
                string message = function.GetString("EV_MESSAGE");
                if (string.Compare(type, "E", true) == 0)
                {                
                    var restmp = new Result { resFlag = 2147745797, errMsg = message };
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new Result { resFlag = 0, errMsg = message };
                    return restmp.ToJson();
                }
            } 
            catch (Exception ex) 
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }

        /// <summary>
        /// Takes the order number as a bare string, calls ZFM_FOR_MES_I017, and returns the SAP
        /// message only on an exact "E". Other outcomes return an empty errMsg.
        /// </summary>
        public string CloseProductionMO(string sapmo)
        { 
            try
            {
                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I017");
                function.SetValue("IV_AUFNR", sapmo);
                function.Invoke(dest);
                string eMsg = function.GetString("EV_MESSAGE");
                string eType = function.GetString("EV_TYPE");
                // Case-sensitive comparison, unlike RefreshMO and the other order methods that use
                // string.Compare with ignoreCase.
                if (eType == "E")
                {
                    var rst = new Result { resFlag = 2147745797, errMsg = eMsg };
                    return rst.ToJson();
                }
                var restmp = new Result { resFlag = 0, errMsg = "" };
                return restmp.ToJson();          
            }
            catch (Exception ex)
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }

        /// <summary>
        /// Updates operations of order IV_AUFNR (taken from sapHead) through ZFM_FOR_MES_I014. Each
        /// sapBody row is sent with OP_TYPE "U" and its VORNR, WERKS, ARBPL, STEUS and LTXA1. Only
        /// an exact "E" is an error, and success returns an empty message.
        /// </summary>
        public string ChangePrdProcessWorkCenter(string strImport)
        {
            Dictionary<string, object> dic;
            try
            {
                DicFunc objFun = new DicFunc();
                JavaScriptSerializer js = new JavaScriptSerializer();
                dic = js.Deserialize<Dictionary<string, object>>(strImport);


                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I014");
                objFun.dic = new Dictionary<string, object>(dic["sapHead"] as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                // The head key itself is "IV_AUFNR", matched without regard to case.
                function.SetValue("IV_AUFNR", objFun.GetString("IV_AUFNR"));

                IList nfscols = dic["sapBody"] as IList;
                SAP.Middleware.Connector.IRfcTable tableItem = function.GetTable("IT_ITEM");
                foreach (Object cs in nfscols)
                {
                    objFun.dic = new Dictionary<string, object>(cs as Dictionary<string, object>, StringComparer.OrdinalIgnoreCase);
                    SAP.Middleware.Connector.IRfcStructure strRow = null;
                    strRow = tableItem.Metadata.LineType.CreateStructure();
                    strRow.SetValue("OP_TYPE", "U");
                    strRow.SetValue("VORNR", objFun.GetString("VORNR"));
                    strRow.SetValue("WERKS", objFun.GetString("WERKS"));
                    strRow.SetValue("ARBPL", objFun.GetString("ARBPL"));
                    strRow.SetValue("STEUS", objFun.GetString("STEUS"));
                    strRow.SetValue("LTXA1", objFun.GetString("LTXA1"));
                    tableItem.Insert(strRow);
                }                              
                
                function.Invoke(dest);
                string eType = function.GetString("EV_TYPE");
                if (eType == "E")
                {
                    // The message is read only on the error path.
                    string eMsg =function.GetString("EV_MESSAGE");
                    var restmp = new Result { resFlag = 2147745797, errMsg = eMsg };
                    return restmp.ToJson();
                }
                var rt = new Result { resFlag = 0, errMsg = "" };
                return rt.ToJson();
            }
            catch (Exception ex)
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }

        /// <summary>
        /// Takes one material number as a bare string and sends it as the single IT_MATNR row to
        /// ZFM_FOR_MES_I026. It returns every ET_DATA row as a SupplierStock, with the stock value
        /// LBLAB kept as text.
        /// </summary>
        public string GetSupplierStock(string strImport)
        {
            try{
                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZFM_FOR_MES_I026");
                SAP.Middleware.Connector.IRfcStructure Row = null;
                SAP.Middleware.Connector.IRfcTable Table_Import = function.GetTable("IT_MATNR");
                Row = Table_Import.Metadata.LineType.CreateStructure();
                // ToString returns the same string. A null input throws NullReferenceException
                // here and becomes an error result.
                Row.SetValue("MATNR", strImport.ToString());
                Table_Import.Insert(Row);
                function.Invoke(dest);
                string msg_ty = function.GetString("EV_TYPE");
                // Exact, case-sensitive match on "E".
                if (msg_ty == "E")
                {
                    string msg_txt = function.GetString("EV_MESSAGE");
                    var res = new SupplierStockResult { resFlag = 2147745797, errMsg = msg_txt };
                    return res.ToJson();
                }
                else
                {
                    SAP.Middleware.Connector.IRfcTable Table_Export = function.GetTable("ET_DATA");
                    var res = new SupplierStockResult { resFlag = 0, errMsg = "" };
                    res.supplierStockList = new List<SupplierStock>();
                    // One SupplierStock per returned row; several suppliers or plants for the same
                    // material each give their own entry.
                    for (int i = 0; i < Table_Export.RowCount; i++)
                    {
                        SupplierStock dtTmp = new SupplierStock();

                        Table_Export.CurrentIndex = i;
                        dtTmp.materialNo = Table_Export.GetString("MATNR");
                        dtTmp.factory  = Table_Export.GetString("WERKS");
                        dtTmp.supplier  = Table_Export.GetString("LIFNR");
                        dtTmp.supplierName  = Table_Export.GetString("NAME1");
                        dtTmp.stock  = Table_Export.GetString("LBLAB");
                        res.supplierStockList.Add(dtTmp);
                    }                
                    return res.ToJson();
                }
            
             }
             catch (Exception ex)
             {
                 var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message };
                 return restmp.ToJson();
             }
        
        }
        /// <summary>
        /// Queries order sappo with IV_WBKNZ fixed to "4" and the storage location from stock
        /// through ZFM_FOR_MES_I025. It returns a single SAPMODetail built from ET_DATA.
        /// </summary>
        public string QuerySAPMO(string strImport)
        {
try{                
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = null;
                function = repo.CreateFunction("ZFM_FOR_MES_I025");
                function.SetValue("IV_AUFNR", dic["sappo"] as string);
                function.SetValue("IV_WBKNZ", "4");
                function.SetValue("IV_LGORT", dic["stock"] as string);
            
                function.Invoke(dest);
                string type = function.GetString("EV_TYPE");
                if (type == "E")
                {
                    string msg_txt = function.GetString("EV_MESSAGE");
                    var res = new SAPMODetailResult { resFlag = 2147745797, errMsg = msg_txt };
                    return res.ToJson();
                }
                else
                {
                    SAP.Middleware.Connector.IRfcTable Table_Export = function.GetTable("ET_DATA");

                    var res = new SAPMODetailResult { resFlag = 0, errMsg = "" };
                    res.sapMODetail = new SAPMODetail();
                    SAPMODetail dtTmp = new SAPMODetail();

                    // No CurrentIndex is set and no loop runs, so these reads use the table's
                    // current row. At most one record is returned however many rows SAP sends.
                    dtTmp.sapMO = Table_Export.GetString("AUFNR");   
                    dtTmp.type = Table_Export.GetString("WBKNZ");     
                    dtTmp.stock = Table_Export.GetString("LGORT");    
                    dtTmp.materialNO = Table_Export.GetString("MATNR");
                    dtTmp.quantity = Table_Export.GetString("MENGE"); 
                    dtTmp.materiaiName = Table_Export.GetString("MAKTX");
                    // Amount DMBTR and quantity MENGE are read as text, like every other field
                    // here.
                    dtTmp.money = Table_Export.GetString("DMBTR");
                    dtTmp.mode = Table_Export.GetString("BWART");
                    dtTmp.date = Table_Export.GetString("BUDAT");
                    res.sapMODetail = dtTmp;
                    return res.ToJson();
                }
            }
            catch (Exception ex)
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }
        /// <summary>
        /// Same single-record pattern through ZFM_FOR_MES_I027 with only IV_AUFNR. It fills grid
        /// value and net quantity instead of the movement fields of QuerySAPMO.
        /// </summary>
        public string QuerySAPMOWithoutMove(string strImport)
        {
try{
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = null;
                function = repo.CreateFunction("ZFM_FOR_MES_I027");
                function.SetValue("IV_AUFNR", dic["sappo"] as string);
            
                function.Invoke(dest);
                string type = function.GetString("EV_TYPE");
                if (type == "E")
                {
                    string msg_txt = function.GetString("EV_MESSAGE");
                    var res = new SAPMODetailResult { resFlag = 2147745797, errMsg = msg_txt };
                    return res.ToJson();
                }
                else
                {
                    SAP.Middleware.Connector.IRfcTable Table_Export = function.GetTable("ET_DATA");

                    var res = new SAPMODetailResult { resFlag = 0, errMsg = "" };
                    res.sapMODetail = new SAPMODetail();
                    SAPMODetail dtTmp = new SAPMODetail();

                    // As in QuerySAPMO, these reads use the table's current row without moving the
                    // cursor.
                    dtTmp.sapMO = Table_Export.GetString("AUFNR");   
                    dtTmp.materialNO = Table_Export.GetString("MATERIAL");
                    dtTmp.quantity = Table_Export.GetString("QUANTITY"); 
                    dtTmp.materiaiName = Table_Export.GetString("MAKTX");
                    dtTmp.gridValue = Table_Export.GetString("GRID_VALUE");
                    dtTmp.netQuantity = Table_Export.GetString("NET_SKU_QTY");                    
                    res.sapMODetail = dtTmp;
                    return res.ToJson();
                }
            
            }
            catch (Exception ex)
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message };
                return restmp.ToJson();
            }
        }
        /// <summary>
        /// Maintains the BOM of one material in plant CY01 through ZMES_BOM_MAINTAIN, using sapHead
        /// and sapBody. Status comes from E_RETURN, and exception text includes the stack trace.
        /// </summary>
        public string MaintainPBOM(string strImport)
        {
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);

                Dictionary<string, object> headdic = dic["sapHead"] as Dictionary<string, object>;
                IList bomlist = dic["sapBody"] as IList;

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV"); 
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = null;

                    function = repo.CreateFunction("ZMES_BOM_MAINTAIN");

                SAP.Middleware.Connector.IRfcStructure Hstruc = function.GetStructure("I_HEADER");

                Hstruc.SetValue("MATNR", headdic["materialno"] as string);
                Hstruc.SetValue("STKTX", headdic["name"] as string);
                Hstruc.SetValue("WERKS", "CY01");
                // Validity date from creationdate, converted with the current culture; a JSON null
                // becomes DateTime.MinValue.
                Hstruc.SetValue("DATUV", Convert.ToDateTime(headdic["creationdate"]));
                if (bomlist != null)
                {
                    // T_ITEM is fetched only when a list exists; without one, the header alone is
                    // sent.
                    SAP.Middleware.Connector.IRfcTable table_bom = function.GetTable("T_ITEM");
                    foreach (Object bom in bomlist)
                    {
                        Dictionary<string, object> dicbom = bom as Dictionary<string, object>;
                        SAP.Middleware.Connector.IRfcStructure Row = null;
                        Row = table_bom.Metadata.LineType.CreateStructure();
                        // l_assemblyunit must be a JSON string here, while MaintainProductOrder
                        // passes the raw object.
                        Row.SetValue("MEINS", dicbom["l_assemblyunit"] as string);
                        Row.SetValue("IDNRK", dicbom["materialno"] as string);
                        // String.Format with f3 rounds a numeric JSON value to three decimals
                        // before converting back, e.g. 1.23456 gives "1.235" and then 1.235. A
                        // JSON string is not formatted, so "1.23456" keeps all its digits.
                        Row.SetValue("MENGE", Convert.ToDouble(String.Format("{0:f3}",dicbom["l_assemblyquantity"])));
                        table_bom.Insert(Row);
                    }
                }
                function.Invoke(dest);

                SAP.Middleware.Connector.IRfcStructure e_return = function.GetStructure("E_RETURN");
                string type = e_return.GetString("TYPE");
                string msg_txt = e_return.GetString("MESSAGE");
                // Case-insensitive check on the E_RETURN type; every other value is success with
                // the SAP message.
                if (string.Compare(type, "E", true) == 0)
                {
                    var restmp = new Result { resFlag = 2147745797, errMsg = msg_txt };
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new Result { resFlag = 0, errMsg = msg_txt };
                    return restmp.ToJson();
                }

            }
            catch (Exception ex)
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message + "\r\n" + ex.StackTrace };
                return restmp.ToJson();
            }
        }
        /// <summary>
        /// Creates a routing for a material in plant CY01 through ZMES_ROUTING_CREATE, using
        /// sapHeader and sapItem. Each item becomes one T_OPERATION row, and E_RETURN decides the
        /// result.
        /// </summary>
        public string MaintainCappRoutes(string strImport)
        {
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);
                Dictionary<string, object> headdic = dic["sapHeader"] as Dictionary<string, object>;
                // A null or non-array sapItem skips the table, and only the header is sent.
                System.Collections.IList itempops = dic["sapItem"] as IList;


                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = repo.CreateFunction("ZMES_ROUTING_CREATE");

                SAP.Middleware.Connector.IRfcStructure Hstruc = function.GetStructure("I_HEADER");

                Hstruc.SetValue("MATNR", headdic["materialno"] as string);
                Hstruc.SetValue("WERKS", "CY01");
                Hstruc.SetValue("DATUV", Convert.ToDateTime(headdic["creationdate"]));
                
                if (itempops != null)
                {
                    SAP.Middleware.Connector.IRfcTable Table_Item = function.GetTable("T_OPERATION");
                    foreach (Object itempop in itempops)
                    {
                        Dictionary<string, object> dicitem = itempop as Dictionary<string, object>;
                        SAP.Middleware.Connector.IRfcStructure Row = null;
                        Row = Table_Item.Metadata.LineType.CreateStructure();
                        // l_indexno, wcno and processname must be JSON strings; other types give
                        // null.
                        Row.SetValue("VORNR", dicitem["l_indexno"] as string);
                        string wc = dicitem["wcno"] as string;
                        Row.SetValue("ARBPL", wc);
                        Row.SetValue("LTXA1", dicitem["processname"] as string);
                        // The choice depends on the work center: only "GWX-001" gets ZP02 with a
                        // CNY price from processprice, e.g. 80 gives "80.00". Every other center
                        // gets ZP01, an empty currency and a price of "0.00". MaintainProductOrder
                        // chooses by manufacturetype "W" instead.
                        if (wc == "GWX-001")
                        {   //委外工序
                            Row.SetValue("STEUS", "ZP02");
                            Row.SetValue("WAERS", "CNY");
                            Row.SetValue("PREIS", Convert.ToDouble(dicitem["processprice"]).ToString("0.00"));
                        }
                        else
                        {
                            Row.SetValue("STEUS", "ZP01");
                            Row.SetValue("WAERS", "");
                            Row.SetValue("PREIS", "0.00");
                        }
                        Row.SetValue("VGE01", "H");
                        // Same three-decimal rounding as the BOM quantity in MaintainPBOM, e.g. 2
                        // gives "2.000" and then 2.0.
                        Row.SetValue("VGW01", Convert.ToDouble(String.Format("{0:f3}", dicitem["manufactoryhour"])));
                        Table_Item.Insert(Row);
                    }
                }
                
                function.Invoke(dest);

                SAP.Middleware.Connector.IRfcStructure e_return = function.GetStructure("E_RETURN");
                string type = e_return.GetString("TYPE");
                string msg_txt = e_return.GetString("MESSAGE");
                if (string.Compare(type, "E", true) == 0)
                {
                    var restmp = new Result { resFlag = 2147745797, errMsg = msg_txt };
                    return restmp.ToJson();
                }
                else
                {
                    var restmp = new Result { resFlag = 0, errMsg = msg_txt };
                    return restmp.ToJson();
                }

            }
            catch (Exception ex)
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message + "\r\n" + ex.StackTrace };
                return restmp.ToJson();
            }
        }

        /// <summary>
        /// Fetches sales orders created between startdate and enddate through ZMES_SALESORDER_INFO.
        /// It flattens three tables, T_VBAK, T_VBAP and T_VBEP, into one saleOrderList. Rows keep
        /// table order, and each kind fills only its own fields, so callers tell them apart by
        /// which fields are set and join them on VBELN and POSNR.
        /// </summary>
        public string GetLastSaleOrders(string strImport)
        {
            try
            {
                JavaScriptSerializer js = new JavaScriptSerializer();
                Dictionary<string, object> dic = js.Deserialize<Dictionary<string, object>>(strImport);

                SAP.Middleware.Connector.RfcDestination dest = RegisterRfc("DEV");
                SAP.Middleware.Connector.RfcRepository repo = dest.Repository;
                SAP.Middleware.Connector.IRfcFunction function = null;

                function = repo.CreateFunction("ZMES_SALESORDER_INFO");

                // Dates are passed as the raw JSON objects and the connector does the conversion.
                // A missing key throws before the call.
                function.SetValue("I_ERDAT_BEG", dic["startdate"]);
                function.SetValue("I_ERDAT_END", dic["enddate"]);
                function.Invoke(dest);

                SAP.Middleware.Connector.IRfcStructure e_return = function.GetStructure("E_RETURN");
                string type = e_return.GetString("TYPE");
                string msg_txt = e_return.GetString("MESSAGE");
                if (string.Compare(type, "E", true) == 0)
                {
                    var restmp = new Result { resFlag = 2147745797, errMsg = msg_txt };
                    return restmp.ToJson();
                }
                else
                {
                    // Success keeps the SAP message in errMsg.
                    var restmp = new SaleOrderListResult { resFlag = 0, errMsg = msg_txt };
                    restmp.saleOrderList = new List<SaleOrderDetail>();

                    SAP.Middleware.Connector.IRfcTable Table_Export = function.GetTable("T_VBAK");
                    //遍历返回表，
                    for (int i = 0; i < Table_Export.RowCount; i++)
                    {
                        SaleOrderDetail dtTmp = new SaleOrderDetail();

                        Table_Export.CurrentIndex = i;
                        // Header rows: VBELN plus ZMESNUM, KUNNR, KUNAM and ERDAT; POSNR stays
                        // unset.
                        dtTmp.VBELN = Table_Export.GetString("VBELN");
                        dtTmp.ZMESNUM = Table_Export.GetString("ZMESNUM");
                        dtTmp.KUNNR = Table_Export.GetString("KUNNR");
                        dtTmp.KUNAM = Table_Export.GetString("KUNAM");
                        dtTmp.ERDAT = Table_Export.GetString("ERDAT");
                        restmp.saleOrderList.Add(dtTmp);
                    }

                    // The same variable is reused for the next table. Item rows follow all header
                    // rows in the list.
                    Table_Export = function.GetTable("T_VBAP");

                    for (int i = 0; i < Table_Export.RowCount; i++)
                    {
                        SaleOrderDetail dtTmp = new SaleOrderDetail();

                        Table_Export.CurrentIndex = i;
                        // Item rows: VBELN and POSNR plus MATNR and MAKTX.
                        dtTmp.VBELN = Table_Export.GetString("VBELN");
                        dtTmp.POSNR = Table_Export.GetString("POSNR");
                        dtTmp.MATNR = Table_Export.GetString("MATNR");
                        dtTmp.MAKTX = Table_Export.GetString("MAKTX");
                        restmp.saleOrderList.Add(dtTmp);
                    }

                    // Schedule rows come last in the list.
                    Table_Export = function.GetTable("T_VBEP");

                    for (int i = 0; i < Table_Export.RowCount; i++)
                    {
                        SaleOrderDetail dtTmp = new SaleOrderDetail();

                        Table_Export.CurrentIndex = i;
                        // Schedule rows add ETENR, WMENG and EDATU to VBELN and POSNR.
                        dtTmp.VBELN = Table_Export.GetString("VBELN");
                        dtTmp.POSNR = Table_Export.GetString("POSNR");
                        dtTmp.ETENR = Table_Export.GetString("ETENR");
                        dtTmp.WMENG = Table_Export.GetString("WMENG");
                        dtTmp.EDATU = Table_Export.GetString("EDATU");
                        restmp.saleOrderList.Add(dtTmp);
                    }

                    return restmp.ToJson();
                }

            }
            catch (Exception ex)
            {
                var restmp = new Result { resFlag = 2147745797, errMsg = ex.Message + "\r\n" + ex.StackTrace };
                return restmp.ToJson();
            }
        }

        /// <summary>
        /// Appends text to a fixed file path, creating the file if it does not exist, using
        /// Encoding.Default and adding no line break. There is no try block here, so an I/O failure
        /// throws to the caller.
        /// </summary>
        public void Write(String text) 
        { 
          // FileMode.Append opens the file for writing at its end and creates it when missing.
          FileStream aFile=new FileStream("D:\\A.txt",FileMode.Append); 
          StreamWriter sw=new StreamWriter(aFile,Encoding.Default); 
          sw.Write(text); 
          // Closing the writer flushes buffered text and also closes the underlying stream, so the
          // later FileStream.Close has no further effect.
          sw.Close();
          aFile.Close();
        }
    }
}
