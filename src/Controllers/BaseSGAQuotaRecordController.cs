/*
 * Serves Web API actions for quota records keyed by SGA_NO, Buyer_NO and MLFB: a paged, filtered
 * list read from a view, deletion by a comma-separated ID list, a save that inserts when ID is
 * zero and updates otherwise, lookup by ID, and bulk import from uploaded Excel files. Save and
 * import both reject a record whose three-key combination is already stored, save through a
 * service query and import through the comparer class at the end. Each action sets the inherited
 * message, status and datenew members and passes them to APIResult.ResponseJson.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Script.Serialization;
using System.Web.Util;
using System.Transactions;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// SGA配额记录查询
    /// </summary>
    public class BaseSGAQuotaRecordController : BaseApiController
    {
        /// <summary>
        /// 自动注入Base_SGA_Quota_Record接口
        /// </summary>
        public IBase_SGA_Quota_RecordService BaseSGAQuotaRecordService { get; set; }

        #region SGA配额记录管理
        /// <summary>
        /// 列表
        /// </summary>
        /// <param name="obj">传进来的json数据 object类型</param>
        /// <returns>PageInfoResult转为Json</returns>
        [HttpPost]
        public string Post_SearchBaseSGAQuotaRecordManagementList(object obj)
        {
            // PageParam is turned back into JSON text and deserialized into PageInfo, whose
            // sortItem and sortType drive the ORDER BY clause built below.
            PageInfo page = JsonConvert.DeserializeObject<PageInfo>(((dynamic)obj).PageParam.ToString());
            StringBuilder strWhere = new StringBuilder();
            // Holds only the ORDER BY clause; filter conditions are collected separately in
            // strWhere.
            string sql = "";

            #region 查询条件

            string SGANoParam = ((dynamic)obj).ItemParam.SGA_NO;
            string MLFBParam = ((dynamic)obj).ItemParam.MLFB;
            // The "1=1" lets every optional condition start with " and ", whichever of them are
            // present.
            string commSQL = " select * from V_Base_SGA_Quota_Record where 1=1 ";

            List<SqlParameter> pms = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(SGANoParam))
            {
                strWhere.Append(" and (SGA_NO like @SGA_NO)");
                // The wildcards go inside the parameter value, so a search for "123" becomes
                // "%123%" and matches any SGA_NO containing 123 without the text entering the SQL.
                pms.Add(new SqlParameter("@SGA_NO", "%" + SGANoParam + "%"));
            }
            if (!string.IsNullOrEmpty(MLFBParam))
            {
                strWhere.Append(" and (MLFB like @MLFB)");
                pms.Add(new SqlParameter("@MLFB", "%" + MLFBParam + "%"));
            }
            // With no sort field, the newest IDs come first.
            if (string.IsNullOrEmpty(page.sortItem))
            {
                sql = " order by id desc ";
            }
            else
            {
                Base_SGA_Quota_Record model = new Base_SGA_Quota_Record();
                // sortItem reaches the SQL text only if it names a public instance property of
                // Base_SGA_Quota_Record, ignoring case; "mlfb" matches MLFB and yields " order by
                // mlfb desc ". An unknown name leaves sql empty, so no ORDER BY is passed.
                if (model.GetType().GetProperty(page.sortItem, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public) != null)
                {
                    // Any sortType other than "asc" in some casing, such as "DESC" or "x", sorts
                    // descending.
                    if (page.sortType.ToLower() == "asc")
                    {
                        sql = " order by " + page.sortItem + " ";
                    }
                    else
                    {
                        sql = " order by " + page.sortItem + " desc ";
                    }
                }
            }
            #endregion

            // The filtered select and the ORDER BY text are passed separately, along with page and
            // the parameters collected above.
            DataTable dt = pc.ExecuteSkipDataTable(commSQL + strWhere, sql.ToString(), page, "", pms.ToArray());
            datenew = new PageInfoResult<DataTable, PageInfo>(dt, page);
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion        

        #region 删除SGA配额记录管理

        /// <summary>
        /// 删除SGA配额记录管理，支持批量删除
        /// </summary>
        /// <param name="Ids">SGA配额记录管理的Id，多个主键ID用逗号分开</param>
        /// <returns>返回Json格式</returns>
        [HttpPost]
        public string Post_BaseSGAQuotaRecord_Del(string Ids)
        {
            // "3,7,12" becomes 3, 7 and 12; the Select is deferred, so a non-numeric piece such as
            // the empty one in "3,,7" throws FormatException only when Delete enumerates the IDs.
            IEnumerable<int> ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            var Result = BaseSGAQuotaRecordService.Delete(u => ids.Contains(u.ID));
            // Only a negative result sets the failure message; zero or more keeps the inherited
            // message.
            if (Result < 0)
            {
                message = Enum_Message.Msg_Del_Fail;
            }
            datenew = new ResultData<int>(Result);
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion        

        #region 保存SGA配额记录Base_SGA_Quota_Record

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="SGAQuotaRecord">SGA配额记录Model里有如下字段:
        ///   ID，SGA_NO，Buyer_NO，MLFB，Valid_Till，Special_Purchase，Amount ，Create_On,Create_By, Update_On, Update_By, Description</param>
        /// <returns>返回Json格式</returns>
        [HttpPost]
        public string Post_BaseSGAQuotaRecordSave([FromBody] Base_SGA_Quota_Record SGAQuotaRecord)
        {
            //修改人
            Auth_User user = currentUserInfo.GetAuthUser();
            int result = 0;
            if (SGAQuotaRecord != null)
            {
                #region
                // Excluding the record's own ID lets an update keep its existing triple without
                // being flagged; for a new record (ID 0) this checks every stored record whose ID
                // is not 0.
                var entity = BaseSGAQuotaRecordService.FindEntityByNoTracking(u => u.SGA_NO == SGAQuotaRecord.SGA_NO && u.Buyer_NO == SGAQuotaRecord.Buyer_NO && u.MLFB == SGAQuotaRecord.MLFB && u.ID != SGAQuotaRecord.ID);
                if (entity != null)
                {
                    message = Enum_Message.Msg_QuotaRecord_Exist;
                    datenew = new NoDataResult<string>("");
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                #endregion
                //新增
                if (SGAQuotaRecord.ID == 0)
                {
                    // A new record gets the current user as both creator and updater, and the same
                    // moment for both timestamps.
                    SGAQuotaRecord.Create_On = DateTime.Now;
                    SGAQuotaRecord.Create_By = user.ID;
                    SGAQuotaRecord.Update_On = DateTime.Now;
                    SGAQuotaRecord.Update_By = user.ID;
                    result = BaseSGAQuotaRecordService.Insert(SGAQuotaRecord);
                }
                else //修改
                {
                    // On update Create_On keeps the value sent by the client and is set to now
                    // only when the client left it at DateTime's default.
                    if (SGAQuotaRecord.Create_On == default(DateTime))
                    {
                        SGAQuotaRecord.Create_On = DateTime.Now;
                    }
                    SGAQuotaRecord.Update_On = DateTime.Now;
                    SGAQuotaRecord.Update_By = user.ID;
                    result = BaseSGAQuotaRecordService.Update(SGAQuotaRecord);
                }
                //修改成功
                if (result > 0)
                {
                    message = Enum_Message.Msg_Save_Success;
                }
                else
                {
                    message = Enum_Message.Msg_Save_Fail;
                }
            }
            else
            {
                // A missing body leaves the record null and reports the save-lost message.
                message = Enum_Message.Msg_Save_Lost;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 详细SGA配额记录Base_SGA_Quota_Record

        /// <summary>
        /// 获取详细Info
        /// </summary>
        /// <param name="ID">ID</param>
        /// <returns>SGA配额记录Model里有如下字段:
        /// ID，SGA_NO，Buyer_NO，MLFB，Valid_Till，Special_Purchase，Amount ，Create_On,Create_By, Update_On, Update_By, Description </returns>
        [HttpGet]
        public string Get_BaseSGAQuotaRecord_Info(int ID)
        {
            // Returned as a list, so an ID with no record yields an empty list rather than an
            // error.
            IQueryable<Base_SGA_Quota_Record> BaseSGAQuotaRecordInfo = BaseSGAQuotaRecordService.IQueryable(u => u.ID == ID);
            datenew = new NoDataResult<List<Base_SGA_Quota_Record>>(BaseSGAQuotaRecordInfo.ToList());
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 上传SGA配额记录

        /// <summary>
        /// 上传
        /// </summary>
        /// <returns>上传结果</returns>
        [HttpPost]
        public string Post_BaseSGAQuotaRecord_Upload()
        {
            // Each uploaded file gets its own conversion, duplicate check and transaction.
            HttpFileCollection files = HttpContext.Current.Request.Files;
            string fileName = "";
            bool uploadFailed = false;

            foreach (string key in files.AllKeys)
            {
                HttpPostedFile file = files[key];
                // Form entries with an empty file name are skipped.
                if (!String.IsNullOrEmpty(file.FileName))
                {
                    ExcelHelper excelHelper = new ExcelHelper();
                    string tempFileName = "";
                    // Reads sheet index 0; the helper fills tempFileName through the ref argument.
                    DataTable dt = excelHelper.GetExcelData(file, 0, ref tempFileName);
                    // The six names match properties of Base_SGA_Quota_Record, which the entity
                    // conversion below relies on.
                    excelHelper.RenameTable(dt, "SGA_NO,Buyer_NO,MLFB,Valid_Till,Special_Purchase,Description");
                    #region 添加导入人与时间
                    // The audit columns get default values, so every imported row carries the same
                    // import time and 0 as creator and updater; no user is read in this action.
                    DataColumn dtime = new DataColumn();
                    dtime = new DataColumn();
                    dtime.ColumnName = "Create_On";
                    dtime.DefaultValue = DateTime.Now;
                    dt.Columns.Add(dtime);
                    dtime = new DataColumn();
                    dtime.ColumnName = "Create_By";
                    dtime.DefaultValue = 0;
                    dt.Columns.Add(dtime);
                    dtime = new DataColumn();
                    dtime.ColumnName = "Update_On";
                    dtime.DefaultValue = DateTime.Now;
                    dt.Columns.Add(dtime);
                    dtime = new DataColumn();
                    dtime.ColumnName = "Update_By";
                    dtime.DefaultValue = 0;
                    dt.Columns.Add(dtime);
                    #endregion
                    // ReadCommitted with a 60-second timeout; the duplicate check and the insert
                    // run in one scope.
                    TransactionOptions options = new TransactionOptions();
                    options = new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = new TimeSpan(0, 0, 60)
                    };
                    using (TransactionScope PCscope = new TransactionScope(TransactionScopeOption.Required, options))
                    {
                        try
                        {
                            List<Base_SGA_Quota_Record> list = ToEntity.GetEntities<Base_SGA_Quota_Record>(dt);
                            // Loads every stored record into memory and keeps those whose triple
                            // also appears in the file, compared by BaseSGAQuotaRecordComparer;
                            // rows repeated within the same file are not compared with each other
                            // here.
                            var existList = BaseSGAQuotaRecordService.IQueryable().ToList().Intersect(list, new BaseSGAQuotaRecordComparer()).ToList();
                            if (existList.Count > 0)
                            {
                                message = Enum_Message.Msg_QuotaRecord_Exist;
                                datenew = new NoDataResult<string>("");
                                // Returning ends the whole request, so later files are not
                                // processed, while files already completed in earlier iterations
                                // stay committed.
                                return APIResult.ResponseJson(true, message, status, datenew);
                            }
                            BaseSGAQuotaRecordService.Insert(list);
                            // Complete marks the scope for commit, which takes effect when the
                            // scope is disposed.
                            PCscope.Complete();
                            fileName += tempFileName;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog("BaseSGAQuotaRecordUpload:" + DateTime.Now.ToString() + "上传错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                            message = Enum_Message.Msg_Save_Fail;
                            uploadFailed = true;
                            // Without Complete the inserts are rolled back, and the loop moves on
                            // to the next file; uploadFailed keeps the success message below from
                            // replacing the failure message.
                            continue;
                        }
                        finally
                        {
                            PCscope.Dispose();
                        }
                    }
                }
            }
            // The success message is set only when no file hit an exception.
            if (!uploadFailed)
            {
                message = Enum_Message.Msg_New;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }

    /// <summary>
    /// SGA配额文件对比
    /// </summary>
    public class BaseSGAQuotaRecordComparer : IEqualityComparer<Base_SGA_Quota_Record>
    {
        /// <summary>
        /// Two records are equal when all three keys match by ordinal, case-sensitive string
        /// comparison, so "abc" and "ABC" differ; two nulls are equal by reference.
        /// </summary>
        public bool Equals(Base_SGA_Quota_Record x, Base_SGA_Quota_Record y)
        {
            //引用一样
            if (Object.ReferenceEquals(x, y)) return true;
            //其中一个为Null
            if (x == null || y == null) return false;
            return x.SGA_NO == y.SGA_NO && x.Buyer_NO == y.Buyer_NO && x.MLFB == y.MLFB;
        }

        /// <summary>
        /// XORs the three key hashes, with null counting as 0, so records that Equals treats as
        /// equal always hash alike; values swapped between fields hash alike too, and Equals still
        /// tells them apart.
        /// </summary>
        public int GetHashCode(Base_SGA_Quota_Record obj)
        {
            int hashProductNumber = obj.SGA_NO == null ? 0 : obj.SGA_NO.GetHashCode();
            int hashProductBuyerNo = obj.Buyer_NO == null ? 0 : obj.Buyer_NO.GetHashCode();
            int hashProductMLFB = obj.MLFB == null ? 0 : obj.MLFB.GetHashCode();
            return hashProductNumber ^ hashProductBuyerNo ^ hashProductMLFB;
        }
    }
}
