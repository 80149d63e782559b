/*
 * Serves HTTP endpoints over MLFB master data: a paged, filtered search of a view, deletion by a
 * comma-separated ID list, an Excel upload that replaces records in two tables, and a lookup by
 * ID. Each action puts its result in the datenew member, sometimes sets message, and returns them
 * through APIResult.ResponseJson. An upload reads the first sheet into a DataTable and checks
 * every row, returning early on any problem. It then adds audit columns and renames columns to
 * match the entities. Inside one transaction it converts the rows to Base_MLFB and Base_MLFB_MD
 * lists, strips stray characters from the keys, deletes stored rows with those keys and inserts
 * the new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;
using Newtonsoft.Json;
using EMSPR.IBLL;
using EMSPR.Model;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using EMSPR.Common;
using SPR.WebAPI.Models;
using EMSPR.Model.Enum;
using System.Transactions;



namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// BaseMLFB参数操作类
    /// </summary>
    public partial class BaseMLFBController : BaseApiController
    {
        /// <summary>
        ///  分页查询BaseMLFBMDManagement数据
        /// </summary>
        /// <param name="obj">对象</param>
        /// <returns>EasyUiGrid数据</returns>
        [HttpPost]
        public string Post_SearchBaseMLFBMDManagementList([FromBody] dynamic obj)
        {
            //接收json传递的 分页参数对象
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            //分页查询参数
            StringBuilder sqlSearch = new StringBuilder();
            // Stays empty when sortItem names no property of Base_MLFB_MD, so the paging call then
            // gets no ordering clause.
            string sqlOrder = "";
            // Filters come from ItemParam in the dynamic body; an empty value adds no condition.
            string Mlfb_Sort_Option = obj.ItemParam.Mlfb_Sort_Option;
            string Is_Valid = obj.ItemParam.Is_Valid;
            // "where 1=1" lets each present filter be appended with a leading " and ", whatever
            // subset is given.
            string sqlSelect = " select * from V_Base_MLFB_MD where 1=1 ";
            List<SqlParameter> ilistParam = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(Mlfb_Sort_Option))
            {
                sqlSearch.Append(" and (Mlfb_Sort_Option like  @Mlfb_Sort_Option)");
                // The value is bound as a parameter wrapped in %, so a search for "6ES7" matches
                // any key containing it.
                ilistParam.Add(new SqlParameter("@Mlfb_Sort_Option", "%" + Mlfb_Sort_Option + "%"));
            }
            if (!string.IsNullOrEmpty(Is_Valid))
            {
                sqlSearch.Append(" and (Is_Valid = @Is_Valid)");
                ilistParam.Add(new SqlParameter("@Is_Valid", Is_Valid));
            }
            if (string.IsNullOrEmpty(PageParam.sortItem))
            {//为空，默认按照id降序
               
                sqlOrder = " order by id desc ";
            }
            else
            {//按照前台参数排序
                Base_MLFB_MD entity = new Base_MLFB_MD();
                // sortItem is concatenated into the SQL, so it is used only when it matches a
                // public instance property of Base_MLFB_MD, ignoring case; an unknown name returns
                // null and no ordering is applied.
                PropertyInfo pi = entity.GetType().GetProperty(PageParam.sortItem, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Public);//设置为不区分大小写
                if (pi != null)
                {
                    // Any sortType other than "asc", in any case, sorts descending.
                    if (PageParam.sortType.ToLower() == "asc")
                        sqlOrder = " order by " + PageParam.sortItem + " ";
                    else
                        sqlOrder = " order by " + PageParam.sortItem + " desc ";
                }
            }
            //分页查询数据集
            DataTable dt = pc.ExecuteSkipDataTable(sqlSelect + sqlSearch.ToString(), sqlOrder, PageParam, "", ilistParam.ToArray());
            // The page rows go back as HeadCount, together with the PageParam object that was
            // passed to the paging call.
            datenew = new
            {
                HeadCount = dt,
                PageParam = PageParam
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        ///  删除MLFB_MD数据
        /// </summary>
        /// <param name="Id">Id</param>
        /// <returns>删除结果</returns>
        [HttpPost]
        public string Post_BaseMLFBMD_Del([FromBody] [JsonProperty(PropertyName = "ids")] string Ids)
        {
            // "3,7,12" becomes 3, 7, 12. The query is deferred, so items are parsed only when the
            // Delete predicate reads them, and an empty or non-numeric item makes Convert.ToInt32
            // throw.
            var IntList = from u in Ids.Split(',').ToList() select Convert.ToInt32(u);//将参数按照逗号分割，转换成List
            //删除数据
            int count = BaseMLFBMDService.Delete(u => IntList.Contains(u.ID));
            // Only a negative count sets the error message; deleting zero rows still answers
            // success with Count 0.
            if (count < 0)
            {
                message = Enum_Message.error_delete;
            }
            datenew = new
            {
                Count = count
            };
            return APIResult.ResponseJson(true, message, status, datenew);

        }
        [HttpPost]
        public string Post_BaseMLFB_Upload()
        {
            // Files are read straight from the current request rather than from a bound parameter.
            HttpFileCollection uploadFiles = HttpContext.Current.Request.Files;
            // Collects validation and save messages; it is cleared for each file that has a name.
            string str = "";
            //遍历文件（理论上只有1个）
            foreach (string u in uploadFiles.AllKeys)
            {
                HttpPostedFile postedFile = uploadFiles[u];
                //如果文件不为空
                if (!string.IsNullOrEmpty(postedFile.FileName))
                {   //上传
                    ExcelHelper excelhelper = new ExcelHelper();
                    string errorMsg = "";
                    // Reads sheet index 0; the helper reports read problems through errorMsg.
                    DataTable dt = excelhelper.GetExcelData(postedFile, 0, ref errorMsg);
                    str = string.Empty;
                    #region 校验数据
                    for (int m = 0; m < dt.Rows.Count; m++)
                    {
                        if (string.IsNullOrEmpty(dt.Rows[m]["List_Price"].ToString()) || //牌价不为空
                            string.IsNullOrEmpty(dt.Rows[m]["List_Price_Currency"].ToString()) || //牌价币种不为空
                            string.IsNullOrEmpty(dt.Rows[m]["GA_Currency"].ToString()) || //GA币种不为空
                            string.IsNullOrEmpty(dt.Rows[m]["GA_Price"].ToString()) || //GA价格不为空
                            string.IsNullOrEmpty(dt.Rows[m]["Sales_ORG"].ToString()) || //销售组织不为空
                            string.IsNullOrEmpty(dt.Rows[m]["Mlfb_Sort_Option"].ToString())) //短描述不为空
                        {
                            // Row numbers in messages are m + 1, counting data rows from 1.
                            str = str + "Invliad Input Row:" + (m + 1).ToString() + ",mlfb:" + dt.Rows[m]["Mlfb_Sort_Option"].ToString() + ";";
                        }

                        //如果MLFBID包含字符Z，则自动生成数据库转换MLFBID OPTION
                        if (dt.Rows[m]["Mlfb_Sort_Option"].ToString().Contains("Z"))
                        {
                            // Keys containing an uppercase Z are rewritten by SortZOption before
                            // the later character cleanup.
                            dt.Rows[m]["Mlfb_Sort_Option"] = new API.WebApiClass().SortZOption(dt.Rows[m]["Mlfb_Sort_Option"].ToString());
                        }

                        //检查MVC产品的PG6、PG7是否有效
                        string pg0 = dt.Rows[m]["pg0"].ToString();
                        string pg6 = dt.Rows[m]["pg6"].ToString();
                        string pg7 = dt.Rows[m]["pg7"].ToString();
                        bool myflag1 = pg0.ToLower().Equals("mvc");
                        // When pg0 is "mvc" in any case, pg6 and pg7 must each be exactly "0" or
                        // "1"; other products skip this check.
                        bool myflag2 = pg6.Equals("0") || pg6.Equals("1");
                        bool myflag3 = pg7.Equals("0") || pg7.Equals("1");
                        if (myflag1)
                        {
                            if (!myflag2 || !myflag3)
                            {
                                str = str + "Invalid PG6,PG7 for MVC products, please check and try again." + "Row:" + (m + 1).ToString();
                            }
                        }

                    }
                    // Any row problem or read error returns before the database is touched, with
                    // all messages joined.
                    if (!string.IsNullOrEmpty(str) || !string.IsNullOrEmpty(errorMsg))
                    {
                        datenew = new
                        {
                            ErrorMsg = str + errorMsg
                        };
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                    #endregion
                    #region 追加数据
                    // A column added with a DefaultValue fills that value into every existing row,
                    // so every record gets the current time and user 0; a sheet that already has
                    // one of these column names makes Add throw outside the try.
                    DataColumn dc = new DataColumn();
                    dc = new DataColumn();
                    dc.ColumnName = "Create_On";
                    dc.DefaultValue = DateTime.Now;
                    dt.Columns.Add(dc);

                    dc = new DataColumn();
                    dc.ColumnName = "Create_By";
                    dc.DefaultValue = 0;
                    dt.Columns.Add(dc);

                    dc = new DataColumn();
                    dc.ColumnName = "Update_On";
                    dc.DefaultValue = DateTime.Now;
                    dt.Columns.Add(dc);

                    dc = new DataColumn();
                    dc.ColumnName = "Update_By";
                    dc.DefaultValue = 0;
                    dt.Columns.Add(dc);
                    #endregion
                    #region 更新保存数据
                    //事务配置（已提交读、60秒超时）
                    TransactionOptions transactionOption = new TransactionOptions();
                    // Deletes and inserts in both tables commit together only if Complete runs;
                    // otherwise all are rolled back, and the scope times out after 60 seconds.
                    transactionOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;//设置隔离级别为已提交读
                    transactionOption.Timeout = new TimeSpan(0, 0, 60);
                    //开始一个新的数据库事务
                    using (TransactionScope myscope = new TransactionScope(TransactionScopeOption.Required, transactionOption))
                    {
                        try
                        {
                            // These renames map sheet headers to entity property names for
                            // ToEntity.GetEntities; a sheet missing any of these columns throws
                            // here and is handled by the catch.
                            dt.Columns["Measurement_Unit_Text"].ColumnName = "Measurement_Unit_Text_A";
                            dt.Columns["Measurement_Unit_Texts"].ColumnName = "Measurement_Unit_Text_B";
                            dt.Columns["Valid"].ColumnName = "Is_Valid";


                            //数据转换
                            List<Base_MLFB> Object = ToEntity.GetEntities<Base_MLFB>(dt);

                            //写入日志用于跟踪
                            LogHelper.WriteLog("MLFBUpload-upload:" + (dt.Rows.Count).ToString());
                            // Logging both counts allows sheet rows to be compared with converted
                            // entities.
                            LogHelper.WriteLog("MLFBUpload-convert:" + (Object.Count).ToString());
                            //处理多余字符
                            Object.ForEach(u => u.Mlfb_Sort_Option = (u.Mlfb_Sort_Option
                                                               .Replace("\\", "")
                                                               .Replace("/", "")
                                                               .Replace("\"", "")
                                                               .Replace("\'", "")
                                                               .Replace("-", "")
                                                               .Replace("=", "")
                                                               .Replace(" ", "")
                                                               .TrimEnd()));

                            //转换成DataList
                            List<string> dataList = Object.Select(x => x.Mlfb_Sort_Option).ToList();

                            //通过Mlfb_Sort_Option进行匹配
                            BaseMLFBService.Delete(u => dataList.Contains(u.Mlfb_Sort_Option));
                            // Deleting the cleaned keys from both tables first makes an upload
                            // replace stored records with the same key; rows repeated within the
                            // file are all inserted.
                            BaseMLFBMDService.Delete(u => dataList.Contains(u.MLFB_Sort_Option));
                            BaseMLFBService.Insert(Object);
                            // Base_MLFB_MD spells the key MLFB_Sort_Option, so the column is
                            // renamed before the second conversion, which reads the raw column
                            // again and so repeats the cleanup.
                            dt.Columns["Mlfb_Sort_Option"].ColumnName = "MLFB_Sort_Option";
                            List<Base_MLFB_MD> Objectupdate = ToEntity.GetEntities<Base_MLFB_MD>(dt);
                            //处理字符串多余数据
                            Objectupdate.ForEach(u => u.MLFB_Sort_Option = (u.MLFB_Sort_Option
                                                                                .Replace("\\", "")
                                                                                .Replace("/", "")
                                                                                .Replace("\"", "")
                                                                                .Replace("\'", "")
                                                                                .Replace("-", "")
                                                                                .Replace("=", "")
                                                                                .Replace(" ", "")
                                                                                .TrimEnd()));
                            // 获取当前用户角色组织
                            List<Auth_Role> Org1Org2 = currentUserInfo.GetAuthRoleOrg();
                            // Only the first role's organisations are used; an empty list throws
                            // inside the try and rolls back the transaction.
                            string Org1 = Org1Org2[0].Org1;
                            string Org2 = Org1Org2[0].Org2;
                            // 组织赋值
                            Objectupdate.ForEach(u => { u.Org1 = Org1; u.Org2 = Org2; });
                            BaseMLFBMDService.Insert(Objectupdate);

                            //提交事务
                            myscope.Complete();

                            //连接错误信息返回
                            str = str + errorMsg;

                        }
                        catch (Exception ex)
                        {
                            //记录日志
                            LogHelper.WriteLog("MLFBUpload:" + DateTime.Now.ToString() + "上传错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                            // On failure message becomes the error code, and str gets the message
                            // of the innermost of up to two nested inner exceptions; the top-level
                            // message is not added.
                            message = Enum_Message.error_99999;
                            //连接错误信息返回
                            str = str + (ex.InnerException == null ? "" : (ex.InnerException.InnerException == null ? ex.InnerException.Message : ex.InnerException.InnerException.Message));
                        }
                        finally
                        {
                            //释放当前事务
                            myscope.Dispose();
                        }
                    }
                    #endregion
                }
            }
            // Reached after a save, successful or not, or when no file had a name, in which case
            // ErrorMsg is empty.
            datenew = new
            {
                ErrorMsg = str
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpGet]
        public string Get_BaseMLFBMD_Info(int ID)
        {
            // Returns the matching rows as a list, which is empty when no record has that ID.
            IQueryable<Base_MLFB_MD> data = BaseMLFBMDService.IQueryable(u => u.ID == ID);
            datenew = new
            {
                HeadCount = data.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
