/*
 * Exposes HTTP endpoints that search, page, read, save and delete sold-to customer records,
 * together with the contact and sales rows tied to them by Cusomer_NO, and separately manage
 * regional BA assignments, including a spreadsheet upload. Search endpoints build an IQueryable
 * from optional filters, count it, then page it in ID order. Each save runs inside a 60-second
 * ReadCommitted TransactionScope that commits only when the write counts add up to more than zero.
 * Every action reports its outcome through the inherited message, status and datenew members,
 * which APIResult.ResponseJson wraps into the returned string.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Collections;
using System.Transactions;
using System.Data;
using SPR.WebAPI.Models;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// Each action sets message and datenew on the controller and passes them with status to
    /// ResponseJson; an action that sets neither returns whatever values those members already
    /// hold.
    /// </summary>
    public class BaseSoldToController : BaseApiController
    {
        #region====================================基础数据-SoldTo==========================================
        /// <summary>
        /// Each service reads and writes one table; sold-to, contact, sales and regional BA rows
        /// are matched to each other through their Cusomer_NO values, not through foreign-key IDs.
        /// </summary>
        public IBase_Sold_ToService BaseSoldToService { get; set; }
        public IBase_Sold_To_ContactService BaseSoldToContactService { get; set; }
        public IBase_Sold_To_SalesService BaseSoldToSalesService { get; set; }
        public IBase_Sold_To_Regional_BAService BaseSoldToRegionalBAService { get; set; }


        /// <summary>
        /// 搜索分页后SoldTo列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseSoldToManagementList([FromBody] dynamic obj)
        {
            // The body carries PageParam, which holds the paging numbers, and ItemParam, which
            // holds the filter strings; both are read by member name off the dynamic object.
            PageInfo PageParam = Newtonsoft.Json.JsonConvert.DeserializeObject <PageInfo>(obj.PageParam.ToString());
            var modelList = BaseSoldToService.IQueryable();

            string customerNO = obj.ItemParam.Customer_NO;
            string companyNameCN = obj.ItemParam.Company_Name_CN;
            string companyNameEN = obj.ItemParam.Company_Name_EN;
            string isValidString = obj.ItemParam.Is_Valid;

            // Each filter is applied only when its string is non-empty, so an empty ItemParam
            // returns every row, and filters that are present combine with AND through chained
            // Where calls.
            if (!string.IsNullOrEmpty(customerNO))
            {
                modelList = modelList.Where(u => u.Cusomer_NO.Contains(customerNO));
            }
            if (!string.IsNullOrEmpty(companyNameCN))
            {
                modelList = modelList.Where(u => u.Company_Name_CN.Contains(companyNameCN));
            }
            if (!string.IsNullOrEmpty(companyNameEN))
            {
                modelList = modelList.Where(u => u.Company_Name_EN.Contains(companyNameEN));
            }
            if (!string.IsNullOrEmpty(isValidString))
            {
                // Convert.ToBoolean accepts only "True" or "False", ignoring case, and throws on
                // any other text such as "1".
                bool IsValid = Convert.ToBoolean(isValidString);
                modelList = modelList.Where(u => u.Is_Valid == IsValid);
            }
            // The total is counted after filtering but before paging, so the client receives the
            // full match count alongside a single page.
            PageParam.totalnum = modelList.Count();

            // With pageSize 20 and pageNum 3, Skip(40).Take(20) returns the 41st to 60th matches
            // in ascending ID order; the OrderBy gives paging a stable sequence.
            var list = modelList.OrderBy(u => u.ID).Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            datenew = new { list = list.ToList(), PageParam = PageParam };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除SoldTo
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseSoldTo_Del(string Ids)
        {
            // Ids is a comma-separated list such as "3,7,12"; any entry that is not an integer
            // makes Convert.ToInt32 throw when the sequence is enumerated by the query below.
            IEnumerable<int> iDs = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            // The IDs are turned into customer numbers because the child tables are keyed by
            // Cusomer_NO, not by the sold-to ID.
            List<string> cusomerNOList = BaseSoldToService.IQueryable(u => iDs.Contains(u.ID)).Select(u => u.Cusomer_NO).ToList();
            if (cusomerNOList.Count > 0)
            {
                // Contacts and sales are deleted before the sold-to rows themselves; these three
                // deletes run outside any transaction scope, so an earlier delete stays in place
                // if a later one fails.
                BaseSoldToContactService.Delete(u => cusomerNOList.Contains(u.Cusomer_NO));
                BaseSoldToSalesService.Delete(u => cusomerNOList.Contains(u.Cusomer_NO));
                int iResult = BaseSoldToService.Delete(u => cusomerNOList.Contains(u.Cusomer_NO));
                // Only a negative count is reported as failure; zero deleted rows still returns
                // the default message with id 0.
                if (iResult < 0) {
                    message = Enum_Message.操作失败;
                }
                datenew = new { id = iResult };
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        #region==联动新增==
        /// <summary>
        /// 保存SoldTo
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseSoldToSave([FromBody] dynamic SoldTo)
        {
            // The user ID from this call is stamped into the Create_By and Update_By audit fields
            // below.
            var userInfo = currentUserInfo.GetAuthUser();
            int iResult = 0;
            if (SoldTo != null)
            {
                // BaseSoldToInfo is the parent record; BaseSoldToContactInfo and
                // BaseSoldToSalesInfo are JSON arrays of its child rows, and a missing member
                // makes ToString throw before any write.
                Base_Sold_To baseSoldTo = JsonConvert.DeserializeObject<Base_Sold_To>(SoldTo.BaseSoldToInfo.ToString());//基础数据SoldTo数据
                List<Base_Sold_To_Contact> BaseSoldToContactInfoList = JsonConvert.DeserializeObject<List<Base_Sold_To_Contact>>(SoldTo.BaseSoldToContactInfo.ToString());
                List<Base_Sold_To_Sales> BaseSoldToSalesInfoList = JsonConvert.DeserializeObject<List<Base_Sold_To_Sales>>(SoldTo.BaseSoldToSalesInfo.ToString());

                // The duplicate check skips the row with the incoming ID, so an update that keeps
                // its own customer number passes, while a new record (ID 0) conflicts with any
                // existing row that has the same number.
                var modelTemp = BaseSoldToService.FindEntityByNoTracking(u => u.Cusomer_NO == baseSoldTo.Cusomer_NO && u.ID != baseSoldTo.ID);
                if (modelTemp != null)
                {
                    message = Enum_Message.该客户号信息已存在;
                    datenew = new { Login_ID = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                // Every child row takes the parent's customer number, whatever the client sent, so
                // the children stay linked to the record being saved.
                BaseSoldToContactInfoList.ForEach(u => { u.Cusomer_NO = baseSoldTo.Cusomer_NO; });
                BaseSoldToSalesInfoList.ForEach(u => { u.Cusomer_NO = baseSoldTo.Cusomer_NO; });

                // The scope rolls back every insert, update and delete below unless Complete is
                // reached.
                var option = new System.Transactions.TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 0, 60) };
                using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, option))
                {
                    try
                    {
                        // ID 0 marks a new sold-to; any other ID is treated as an update of an
                        // existing row.
                        if (baseSoldTo.ID == 0)
                        {
                            baseSoldTo.Create_On = DateTime.Now;
                            baseSoldTo.Create_By = userInfo.ID;
                            baseSoldTo.Update_On = DateTime.Now;
                            baseSoldTo.Update_By = userInfo.ID;
                            BaseSoldToContactInfoList.ForEach(u => { u.Create_On = DateTime.Now; });
                            BaseSoldToContactInfoList.ForEach(u => { u.Create_By = userInfo.ID; });
                            BaseSoldToContactInfoList.ForEach(u => { u.Update_On = DateTime.Now; });
                            BaseSoldToContactInfoList.ForEach(u => { u.Update_By = userInfo.ID; });
                            BaseSoldToSalesInfoList.ForEach(u => { u.Create_On = DateTime.Now; });
                            BaseSoldToSalesInfoList.ForEach(u => { u.Create_By = userInfo.ID; });
                            BaseSoldToSalesInfoList.ForEach(u => { u.Update_On = DateTime.Now; });
                            BaseSoldToSalesInfoList.ForEach(u => { u.Update_By = userInfo.ID; });

                            // iResult adds up the counts from the three inserts, so the save is
                            // committed when at least one of them reports a positive count.
                            iResult = BaseSoldToService.Insert(baseSoldTo);
                            iResult = iResult + BaseSoldToContactService.Insert(BaseSoldToContactInfoList);
                            iResult = iResult + BaseSoldToSalesService.Insert(BaseSoldToSalesInfoList);
                        }
                        else
                        {
                            // If the client omits Create_On, it deserializes to DateTime.MinValue
                            // and is replaced with the current time, so an update never stores the
                            // default date.
                            if (baseSoldTo.Create_On == default(DateTime)||baseSoldTo.Create_On==null)
                            {
                                baseSoldTo.Create_On = DateTime.Now;
                            }
                            baseSoldTo.Update_On = DateTime.Now;
                            baseSoldTo.Update_By = userInfo.ID;
                            // Contacts keep a Create_On the client sent and receive the current
                            // time only when it is the default value, while every sales row below
                            // has its Create_On reset to now.
                            BaseSoldToContactInfoList.ForEach(u => { u.Create_On = u.Create_On== default(DateTime) ? DateTime.Now : u.Create_On; });
                            BaseSoldToSalesInfoList.ForEach(u => { u.Create_On = DateTime.Now; });
                            BaseSoldToContactInfoList.ForEach(u => { u.Update_On = DateTime.Now; });
                            BaseSoldToContactInfoList.ForEach(u => { u.Update_By = userInfo.ID; });
                            BaseSoldToSalesInfoList.ForEach(u => { u.Update_On = DateTime.Now; });
                            BaseSoldToSalesInfoList.ForEach(u => { u.Update_By = userInfo.ID; });

                            iResult = BaseSoldToService.Update(baseSoldTo);
                            // Child rows are replaced rather than merged: all contacts and sales
                            // under the customer number are deleted, then the submitted lists are
                            // inserted, so a row left out of the request is removed.
                            iResult = iResult + BaseSoldToContactService.Delete(u => u.Cusomer_NO == baseSoldTo.Cusomer_NO);
                            iResult = iResult + BaseSoldToSalesService.Delete(u => u.Cusomer_NO == baseSoldTo.Cusomer_NO);

                            iResult = iResult + BaseSoldToContactService.Insert(BaseSoldToContactInfoList);
                            iResult = iResult + BaseSoldToSalesService.Insert(BaseSoldToSalesInfoList);
                        }

                        // Committing only on a positive total means a save that changed nothing
                        // leaves the scope incomplete and reports that no data was submitted.
                        if (iResult > 0)
                        {
                            scope.Complete();
                            message = Enum_Message.操作成功;
                        }
                        else
                        {
                            message = Enum_Message.暂无数据提交;
                        }
                    }
                    catch (Exception ex) {
                        // An exception skips Complete, so disposing the scope rolls back all
                        // writes made so far in it, and the client receives the failure message
                        // instead of the exception.
                        LogHelper.WriteLog("SoldToSave:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        message = Enum_Message.操作失败;
                    }
                    finally
                    {
                        scope.Dispose();
                    }
                }
            }
            else
            {
                // A null body is answered with the session-timeout message rather than an error.
                message = Enum_Message.登录超时请重新打开系统;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        /// <summary>
        /// SoldTo获取详情
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseSoldTo_Info(int ID)
        {
            // The no-tracking lookup checks that the row exists and supplies the customer number
            // used to fetch the children; an unknown ID leaves datenew unchanged.
            var baseSoldTo = BaseSoldToService.FindEntityByNoTracking(u => u.ID == ID);
            if (baseSoldTo != null)
            {
                var baseSoldToTemp = BaseSoldToService.IQueryable(u => u.ID == ID).FirstOrDefault();
                var getBaseSoldToContactList = BaseSoldToContactService.IQueryable(u =>u.Cusomer_NO==baseSoldTo.Cusomer_NO).ToList();
                var baseSoldToSalesInfoList = BaseSoldToSalesService.IQueryable(u => u.Cusomer_NO == baseSoldTo.Cusomer_NO).ToList();
                // The record and both child lists are nested under a Login_ID key, which is the
                // shape the client reads.
                datenew = new { Login_ID = new { baseSoldToInfo = baseSoldToTemp, baseSoldToContactInfoList = getBaseSoldToContactList, baseSoldToSalesInfoList = baseSoldToSalesInfoList } };
                
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }



        /// <summary>
        /// Sales区域信息
        /// </summary>
        /// <param name="CustomerNO"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseSoldToSales_Info(string CustomerNO)
        {
            // The customer number must match exactly here, unlike the Contains match used by the
            // search endpoints.
            var baseSoldTo = BaseSoldToService.FindEntityByNoTracking(u => u.Cusomer_NO == CustomerNO);
            if (baseSoldTo != null)
            {
                var baseSoldToSalesInfoList = BaseSoldToSalesService.IQueryable(u => u.Cusomer_NO == baseSoldTo.Cusomer_NO).ToList();
                datenew = new { Login_ID = new { BasesoldToSalesInfoList = baseSoldToSalesInfoList } };
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion

        #region=============SoldToRegionalBA================
        /// <summary>
        /// SoldToRegionalBA保存
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseSoldToBASave([FromBody] dynamic obj)
        {
            var userInfo = currentUserInfo.GetAuthUser();
            int iResult = 0;
            if (obj != null)
            {
                // BaseSoldToRegionalBAInfo holds a single row; unlike the sold-to save, this path
                // does not check for duplicate customer numbers.
                Base_Sold_To_Regional_BA BaseSoldToRegionalBAInfo = JsonConvert.DeserializeObject<Base_Sold_To_Regional_BA>(obj.BaseSoldToRegionalBAInfo.ToString());

                var option = new System.Transactions.TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 0, 60) };
                using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, option))
                {
                    try
                    {
                        // Customer numbers are left-padded with zeros to ten characters, so
                        // "12345" becomes "0000012345"; a value longer than ten characters is left
                        // unchanged by PadLeft, and a null value throws, leading to the failure
                        // message.
                        if (BaseSoldToRegionalBAInfo.Cusomer_NO.Length != 10)
                        {
                            BaseSoldToRegionalBAInfo.Cusomer_NO = BaseSoldToRegionalBAInfo.Cusomer_NO.PadLeft(10, '0');
                        }

                        // New rows get a creation stamp and the current user; updates keep
                        // Create_On unless it is the default value, and this method sets no Update
                        // fields.
                        if (BaseSoldToRegionalBAInfo.ID == 0)
                        {
                            BaseSoldToRegionalBAInfo.Create_On = DateTime.Now;
                            BaseSoldToRegionalBAInfo.Create_By = userInfo.ID;
                            iResult = BaseSoldToRegionalBAService.Insert(BaseSoldToRegionalBAInfo);
                        }
                        else
                        {
                            if (BaseSoldToRegionalBAInfo.Create_On == default(DateTime)||BaseSoldToRegionalBAInfo.Create_On==null)
                            {
                                BaseSoldToRegionalBAInfo.Create_On = DateTime.Now;
                            }
                            iResult = BaseSoldToRegionalBAService.Update(BaseSoldToRegionalBAInfo);
                        }

                        // A single insert or update must report a positive count for the scope to
                        // commit.
                        if (iResult > 0)
                        {
                            scope.Complete();
                            message = Enum_Message.操作成功;
                        }
                        else
                        {
                            message = Enum_Message.暂无数据提交;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLog("SoldToRegionalBASave:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        message = Enum_Message.操作失败;
                    }
                    finally
                    {
                        scope.Dispose();
                    }
                }
            }
            else
            {
                message = Enum_Message.登录超时请重新打开系统;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        ///经销商RegionalBA批量上传
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_UplaodBaseSoldToBA()
        {
            // Every uploaded file in the request is handled on its own, each with a separate
            // transaction, so one file can fail while another is saved.
            HttpFileCollection hfc = HttpContext.Current.Request.Files;
            string msg = "";
            foreach (string s in hfc.AllKeys)
            {
                HttpPostedFile sFile = hfc[s];
                if (!string.IsNullOrEmpty(sFile.FileName))
                {
                    ExcelHelper excelHelper = new ExcelHelper();
                    string exinfo = "";
                    // exinfo collects text reported by the Excel reader and is returned to the
                    // client only for files whose import commits.
                    System.Data.DataTable dt = excelHelper.GetExcelData(sFile, 0, ref exinfo);

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Customer numbers from the sheet are zero-padded to ten characters in the
                        // same way as the single-row save, so uploaded and hand-entered rows match
                        // on the same key.
                        dt.Rows[i]["Cusomer_NO"] = dt.Rows[i]["Cusomer_NO"].ToString().PadLeft(10, '0');
                    }

                    DataColumn dc = new DataColumn();
                    DataColumn d = new DataColumn();
                    d.ColumnName = "Create_On";
                    // The two added columns fill every row with the default value, so all rows
                    // from one file share the same creation time and a Create_By of 0 rather than
                    // the current user.
                    d.DefaultValue = DateTime.Now;
                    dt.Columns.Add(d);
                    dc = new DataColumn();
                    dc.ColumnName = "Create_By";
                    dc.DefaultValue = 0;
                    dt.Columns.Add(dc);

                    var option = new System.Transactions.TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = new TimeSpan(0, 0, 60) };
                    using (var scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, option))
                    {
                        try
                        {
                            // GetEntities maps the table's columns to Base_Sold_To_Regional_BA
                            // properties, so the sheet's column headers must match those property
                            // names.
                            List<Base_Sold_To_Regional_BA> LicenceInfolist = dt.GetEntities<Base_Sold_To_Regional_BA>();
                            List<string> dataList = LicenceInfolist.Select(x => x.Cusomer_NO).ToList();
                            List<string> loginList = LicenceInfolist.Select(x => x.BA_Login_ID).ToList();
                            // Existing rows are removed when their customer number is in the
                            // upload and their login ID is in the upload, checked separately:
                            // uploading (A, x) and (B, y) also deletes an existing (A, y) row.
                            BaseSoldToRegionalBAService.Delete(u => dataList.Contains(u.Cusomer_NO) && loginList.Contains(u.BA_Login_ID));
                            // Deleting before inserting lets a re-upload of the same pairs replace
                            // the old rows instead of duplicating them, and both steps commit
                            // together or not at all.
                            BaseSoldToRegionalBAService.Insert(LicenceInfolist);

                           
                            scope.Complete();
                            msg += exinfo;
                        }
                        catch (Exception ex)
                        {
                            // On failure this file's delete and insert are rolled back, and
                            // message is set to failure for the whole response even when other
                            // files succeed.
                            LogHelper.WriteLog("RegionalBAUpload:" + DateTime.Now.ToString() + "上传错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                            message = Enum_Message.操作失败;
                        }
                        finally
                        {
                            scope.Dispose();
                        }
                    }
                }
            }
            // msg joins the reader output of every committed file in upload order, with no
            // separator.
            datenew = new { exinfo = msg };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 搜索分页后RegionalBA列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseSoldToRegionalBAList([FromBody] dynamic obj)
        {
            // The same paging contract as the sold-to search: PageParam is deserialized, and the
            // filter values come from ItemParam.
            PageInfo PageParam = JsonConvert.DeserializeObject <PageInfo>(obj.PageParam.ToString());
            var modelList = BaseSoldToRegionalBAService.IQueryable();

            string customerNO = obj.ItemParam.Customer_NO;
            string loginID = obj.ItemParam.Login_ID;

            if (!string.IsNullOrEmpty(customerNO))
            {
                // Both filters are substring matches, so "123" matches any customer number that
                // contains it, padded or not.
                modelList = modelList.Where(u => u.Cusomer_NO.Contains(customerNO));
            }
            if (!string.IsNullOrEmpty(loginID))
            {
                modelList = modelList.Where(u => u.BA_Login_ID.Contains(loginID));
            }
            // With pageSize 10 and pageNum 1, Skip(0).Take(10) returns the first ten matches in ID
            // order, and totalnum holds the unpaged count.
            PageParam.totalnum = modelList.Count();

            var list = modelList.OrderBy(u => u.ID).Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            datenew = new { list = list.ToList(), PageParam = PageParam };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除SoldToRegionalBA信息
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseSoldToRegionalBA_Del(string Ids)
        {
            IEnumerable<int> iDs = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            // Only IDs that exist are kept, so unknown IDs are ignored, and a request where none
            // exist skips the delete and leaves datenew unchanged.
            List<int> cusomerNOList = BaseSoldToRegionalBAService.IQueryable(u => iDs.Contains(u.ID)).Select(u => u.ID).ToList();
            if (cusomerNOList.Count > 0)
            {
                // Regional BA rows are removed by their own ID; related sold-to, contact and sales
                // rows are left unchanged.
                int iResult = BaseSoldToRegionalBAService.Delete(u => cusomerNOList.Contains(u.ID));
                if (iResult < 0) {
                    message = Enum_Message.操作失败;
                }
                datenew = new { id = iResult };
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// SoldToRegionalBA信息详情
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseSoldToRegionalBA_Info(int ID)
        {
            // The existence check and the fetch are separate queries; the returned model is nested
            // under Login_ID.model, matching the shape used by the sold-to detail endpoint.
            var modelTemp = BaseSoldToRegionalBAService.FindEntityByNoTracking(u => u.ID == ID);
            if (modelTemp != null)
            {
                var model = BaseSoldToRegionalBAService.IQueryable(u => u.ID == ID).FirstOrDefault();
                datenew = new { Login_ID = new { model = model } };

            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion
    }
}
