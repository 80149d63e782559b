/*
 * Saves a product code as an upsert over two records, the main price record and its detail record,
 * both found by the same normalised sort key and written in one transaction. Post_BaseNewMLFBSave
 * reads one JSON body into both record types, copies the editable fields onto the stored rows or
 * onto new ones, then inserts or updates each by ID. Post_SortZOption runs the same key
 * normalisation on its own, so a client can see the key a save will use.
 * Post_BaseMLFBMaterialChange reads the change log, optionally filtered by organisation, and
 * returns it as a spreadsheet download.
 */
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using SPR.WebAPI.Controllers;
using SPR.WebAPI.Models;
using EMSPR.Model.Enum;
using EMSPR.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Newtonsoft.Json;
using System.Data;
using System.Linq.Expressions;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// EMS3基础表数据物料相关接口
    /// </summary>
    public partial class BaseMLFBController : BaseApiController
    {
        /// <summary>
        /// 物料相关参数保存
        /// </summary>
        /// <param name="obj">物料数据</param>
        /// <returns>物料数据</returns> 
        [HttpPost]
        public string Post_BaseNewMLFBSave(dynamic obj)
        {
            // The user's ID is stamped as creator on new rows and as updater on every save.
            Auth_User User = currentUserInfo.GetAuthUser();
            int result = 0;
            if (obj != null)
            {
                // The same JSON body is read twice, and each type takes the properties it
                // declares, so one payload carries both the main and the detail fields.
                Base_MLFB Base_MLFB = JsonConvert.DeserializeObject<Base_MLFB>(obj.ToString());
                Base_MLFB_MD Base_MLFB_MD = JsonConvert.DeserializeObject<Base_MLFB_MD>(obj.ToString());




                // A key containing Z is normalised before lookup, so the stored key matches what
                // Post_SortZOption returns for the same input; a null sort option throws here.
                if (Base_MLFB.Mlfb_Sort_Option.Contains("Z"))
                {
                    Base_MLFB.Mlfb_Sort_Option = new API.WebApiClass().SortZOption(Base_MLFB.Mlfb_Sort_Option);
                }
                // Both lookups use the normalised key without tracking, so the rows found are
                // changed as plain objects and written back by the Update calls below.
                Base_MLFB Base_MLFB2 = BaseMLFBService.FindEntityByNoTracking(u => u.Mlfb_Sort_Option == Base_MLFB.Mlfb_Sort_Option);
                Base_MLFB_MD Base_MLFB_MD2 = BaseMLFBMDService.FindEntityByNoTracking(u => u.MLFB_Sort_Option == Base_MLFB.Mlfb_Sort_Option);
                //处理MLFB_MD主数据数据处理
                if (Base_MLFB_MD2 == null)
                {
                    // With no stored detail row, a new one is built with the key and creator; its
                    // ID stays 0, which selects Insert further down.
                    Base_MLFB_MD2 = new Base_MLFB_MD();
                    Base_MLFB_MD2.MLFB_Sort_Option = Base_MLFB.Mlfb_Sort_Option;
                    if (Base_MLFB_MD2.Create_On == null || Base_MLFB_MD2.Create_On == DateTime.MinValue)
                    {
                        Base_MLFB_MD2.Create_On = DateTime.Now;
                    }
                    Base_MLFB_MD2.Create_By = User.ID;
                }
                //处理基础数据供应数据主档数据
                if (Base_MLFB2 == null)
                {
                    Base_MLFB2 = new Base_MLFB();
                    // Only a newly created main record gets this sales organisation; an existing
                    // record keeps its own.
                    Base_MLFB2.Sales_Org = "1001"; //默认全部选择1001 对应1400的提交物料需求单需求的物料
                    Base_MLFB2.Mlfb_Sort_Option = Base_MLFB.Mlfb_Sort_Option;
                    if (Base_MLFB2.Create_On == null || Base_MLFB2.Create_On == DateTime.MinValue)
                    {
                        Base_MLFB2.Create_On = DateTime.Now;
                    }
                    Base_MLFB2.Create_By = User.ID;
                }
                // Incoming values overwrite the stored ones field by field, so a field left out of
                // the body is written as its default value rather than kept.
                Base_MLFB2.Description = Base_MLFB.Description;//物料描述

                Base_MLFB2.List_Price = Base_MLFB.List_Price;//物料标准价格
                Base_MLFB2.List_Price_Currency = Base_MLFB.List_Price_Currency;//物料标准价格币种
                Base_MLFB2.GA_Currency = Base_MLFB.GA_Currency;//滚动报价币种
                Base_MLFB2.GA_Price = Base_MLFB.GA_Price; //滚动报价
                Base_MLFB2.Country = Base_MLFB.Country; //国家代码
                Base_MLFB2.Update_On = DateTime.Now;
                Base_MLFB2.Update_By = User.ID;

                Base_MLFB_MD2.PG0 = Base_MLFB_MD.PG0;//产品组PG0
                Base_MLFB_MD2.PG1 = Base_MLFB_MD.PG1;//产品线PG1
                Base_MLFB_MD2.PG2 = Base_MLFB_MD.PG2;//产品类别PG2

                Base_MLFB_MD2.PG3 = Base_MLFB_MD.PG3;//系列 PG3
                Base_MLFB_MD2.Is_Valid = Base_MLFB_MD.Is_Valid;//物料是否停产
                Base_MLFB_MD2.SK_Cost = Base_MLFB_MD.SK_Cost;//触点基础材料成本
                Base_MLFB_MD2.HK_Cost = Base_MLFB_MD.HK_Cost;//外壳基础材料成本
                Base_MLFB_MD2.PK_Cost = Base_MLFB_MD.PK_Cost;//包装基础材料成本

                Base_MLFB_MD2.Active_Time = Base_MLFB_MD.Active_Time;//生效日期
                Base_MLFB_MD2.Inactive_Time = Base_MLFB_MD.Inactive_Time;//失效日期
                Base_MLFB_MD2.Standard_Discount_Off = Base_MLFB_MD.Standard_Discount_Off;//标准折扣

                Base_MLFB_MD2.Update_On = DateTime.Now;
                Base_MLFB_MD2.Update_By = User.ID;




                // Both writes share one ReadCommitted scope limited to 60 seconds; if Complete is
                // not reached, leaving the using block rolls back both.
                TransactionOptions transactionOption = new TransactionOptions();
                transactionOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
                transactionOption.Timeout = new TimeSpan(0, 0, 60);
                using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required, transactionOption))
                {
                    try
                    {
                        // ID 0 marks a row built above, so it is inserted; a row found by the
                        // lookup has a stored ID and is updated.
                        if (Base_MLFB2.ID == 0)
                        {
                            result = BaseMLFBService.Insert(Base_MLFB2);
                        }
                        else
                        {
                            result = BaseMLFBService.Update(Base_MLFB2);
                        }

                        //先判读是否已经存在，再判断操作
                        if (Base_MLFB_MD2.ID == 0)
                        {
                            result += BaseMLFBMDService.Insert(Base_MLFB_MD2);
                        }
                        else
                        {
                            result += BaseMLFBMDService.Update(Base_MLFB_MD2);
                        }

                        // The two counts are summed, so one successful write is enough to commit:
                        // 1 from the main insert plus 0 from the detail update gives 1, and both
                        // are committed.
                        if (result >= 1)
                        {
                            tran.Complete();
                            message = Enum_Message.AddOK;

                        }
                        else
                        {
                            message = Enum_Message.AddError;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception skips Complete, so both writes roll back and the caller
                        // gets the operation error message.
                        LogHelper.WriteLog("newMLFBSave:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        message = Enum_Message.opertionError;
                    }
                    finally
                    {
                        tran.Dispose();
                    }
                }
            }
            else
            {
                // A null body writes nothing and returns the null-data message.
                message = Enum_Message.methorDataNullError;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 物料选项排序处理
        /// </summary>
        /// <param name="obj">物料号 JSON数据</param>
        /// <returns></returns>        
        [HttpPost]
        public string Post_SortZOption(dynamic obj)
        {
            // The mlfb value goes through the same normalisation the save uses and is returned
            // under the same name.
            string carrier = obj.mlfb.ToString();
            carrier = new API.WebApiClass().SortZOption(carrier);
            datenew = new { mlfb = carrier };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 导出物料变化比对表
        /// </summary>
        /// <param name="obj">组织Org1、Org2</param>
        /// <returns></returns>        
        [HttpPost]
        public HttpResponseMessage Post_BaseMLFBMaterialChange(dynamic obj)
        {
            string org1 = obj.Org1;
            string org2 = obj.Org2;
            StringBuilder varname1 = new StringBuilder();
            varname1.AppendLine("select  [MLFB_NO], [MLFB], [Modify_Element], [Original_Data], [New_Data],[Modify_Date] ");
            varname1.AppendLine("from     Base_MLFB_Change_Log ");
            varname1.AppendLine("where   Tigger=0");
            // Each organisation filter is added only when a value is given, with single quotes
            // doubled inside the literal; with neither, every log row where Tigger is 0 is
            // exported.
            if (!string.IsNullOrEmpty(org1))
            {
                varname1.Append(" and Org1 = '" + org1.Replace("'", "''") + "'");
            }
            if (!string.IsNullOrEmpty(org2))
            {
                varname1.Append(" and Org2 = '" + org2.Replace("'", "''") + "'");
            }
            // The six header names line up in order with the six selected columns.
            string fileHeader = "物料编号,MLFB,字段名,SPR值,SAP值,比较时间";
            DataTable dt = pc.ExecuteDataTable(varname1.ToString());

            // The file name carries the current time to the second, with hours on a 12-hour clock.
            string fileName = "物料变化表" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper helper = new ExcelHelper();
            helper.RenameTable(dt, fileHeader);
            // ExportExport returns a file path, which is opened and used as the response body
            // stream.
            Stream stream = new FileStream(helper.ExportExport(fileName, dt), FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            // The attachment disposition, with the same file name, makes the client save the octet
            // stream as a file.
            result.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result;
        }
    }
}
