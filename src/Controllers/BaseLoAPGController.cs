/*
 * Serves HTTP actions for two record sets: LoA PG rows (Base_LoA_PG, read through the
 * V_Base_LoA_PG view) and master PG list rows (Base_PGList, read through V_Base_PGList). Paged
 * searches build a parameterised WHERE clause from the optional filters posted in ItemParam. They
 * accept a sort column only when it names a public property of the entity, then pass the SQL, the
 * ordering and the PageInfo to pc.ExecuteSkipDataTable. Saves, deletes and lookups go through the
 * two service properties. Every action except the upload returns the JSON that
 * APIResult.ResponseJson builds from the controller's message, status and datenew members.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public class BaseLoAPGController : BaseApiController
    {
        /// <summary>
        /// Used for every insert, update, delete and lookup of Base_LoA_PG rows in this controller,
        /// including the spreadsheet import.
        /// </summary>
        public IBase_LoA_PGService BaseLoAPGService { get; set; }
        /// <summary>
        /// Used for every write and lookup of Base_PGList rows; the two master PG searches query
        /// the view directly through pc instead.
        /// </summary>
        public IBase_PGListService BasePGListService { get; set; }
        [HttpPost]
        public string Post_SearchBaseLoAPGManagementList(dynamic obj)
        {   //分页信息
            // The same PageInfo object is passed to the paged query and then returned in the
            // response next to the rows.
            PageInfo page = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder sb_where = new StringBuilder();
            #region 组合检索条件
            //局
            string org1 = obj.ItemParam.Org1;
            //处
            string org2 = obj.ItemParam.Org2;
            //姓名
            string userName = obj.ItemParam.User_Name;
            // The "where 1=1" lets each filter below append " and ..." without tracking whether it
            // is the first condition.
            string sql = @" select * from V_Base_LoA_PG where 1=1 ";
            string sordSql = "";
            // Each filter that adds a placeholder to sb_where adds its matching SqlParameter here,
            // so the two stay in step.
            List<System.Data.SqlClient.SqlParameter> sl = new List<System.Data.SqlClient.SqlParameter>();
            if (!string.IsNullOrEmpty(org1))
            {
                sb_where.Append(" and Org1=@org1");
                sl.Add(new System.Data.SqlClient.SqlParameter("@org1", org1));

            }
            if (!string.IsNullOrEmpty(org2))
            {
                sb_where.Append(" and Org2=@org2");
                sl.Add(new System.Data.SqlClient.SqlParameter("@org2", org2));

            }
            if (!string.IsNullOrEmpty(userName))
            {
                // One @userName parameter serves both comparisons, so a name matches on either the
                // Chinese or the English column.
                sb_where.Append(" and (User_Name_CN like @userName or User_Name_EN like @userName)");
                // The value is wrapped for a contains match, e.g. "li" becomes "%li%".
                sl.Add(new System.Data.SqlClient.SqlParameter("@userName", "%" + userName + "%"));
            }

            #endregion
            //检索是否包含排序字段
            if (string.IsNullOrEmpty(page.sortItem))
            {
                // With no sort field the newest ids come first.
                sordSql = " order by id desc ";
            }
            else
            {
                var fInfo = new Base_LoA_PG();
                // sortItem is concatenated into ORDER BY only when it case-insensitively matches a
                // public instance property of Base_LoA_PG; otherwise sordSql stays empty and no
                // explicit ordering is passed.
                if (fInfo.GetType().GetProperty(page.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    // Any sortType other than "asc" in any letter case sorts descending, e.g.
                    // "ASC" is ascending and "down" is descending.
                    if (page.sortType.ToLower() == "asc")
                    {
                        sordSql = " order by " + page.sortItem + " ";
                    }
                    else
                    {
                        sordSql = " order by " + page.sortItem + " desc ";
                    }
                }
            }
            // The filtered query and the ORDER BY text go in as separate arguments, along with the
            // page settings and the collected parameters.
            DataTable dt = pc.ExecuteSkipDataTable(sql + sb_where?.ToString(), sordSql.ToString(), page, "", sl.ToArray());
            // 把结果集和分页对象赋值给临时匿名对象datenew
            datenew = new { PageResult = dt, PageInfo = page };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpPost]
        public string Post_BaseLoAPG_Del(string Ids)
        {
            // Ids is a comma-separated list, e.g. "4,7" gives 4 and 7; an empty or non-numeric
            // piece makes Convert.ToInt32 throw FormatException once the sequence is enumerated.
            IEnumerable<int> ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int res = BaseLoAPGService.Delete(u => ids.Contains(u.ID));
            // Only a negative count sets the failure message; zero deleted rows still reports the
            // current message, with result 0.
            if (res < 0)
            {
                message = Enum_Message.操作失败;
            }
            datenew = new { result = res };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpPost]
        public string Post_BaseLoAPGSave([FromBody]Base_LoA_PG LoAPG)
        {
            // The signed-in user's ID fills the audit columns below.
            Auth_User loginUser = currentUserInfo.GetAuthUser();
            int res = 0;
            if (LoAPG != null)
            {
                //新建实体
                if (LoAPG.ID == 0)
                {
                    // An ID of 0 marks a new record, so all four audit fields are set to the
                    // current user and time before inserting.
                    LoAPG.Create_On = DateTime.Now;
                    LoAPG.Create_By = loginUser.ID;
                    LoAPG.Update_On = DateTime.Now;
                    LoAPG.Update_By = loginUser.ID;
                    res = BaseLoAPGService.Insert(LoAPG);
                }
                else
                {
                    // Create_On arrives in the posted body; if the client left it at DateTime's
                    // default, it is set to now rather than sent as DateTime.MinValue.
                    if (LoAPG.Create_On == default(DateTime))
                    {
                        LoAPG.Create_On = DateTime.Now;
                    }
                    LoAPG.Update_By = loginUser.ID;
                    LoAPG.Update_On = DateTime.Now;
                    res = BaseLoAPGService.Update(LoAPG);
                }
                // A positive count from the service counts as a successful save; zero or less
                // reports failure.
                if (res > 0)
                {
                    message = Enum_Message.保存成功;
                }
                else
                {
                    message = Enum_Message.保存失败;
                }
            }
            else
            {
                // A null body, e.g. when the posted JSON could not be bound to Base_LoA_PG, is
                // reported with the "update and retry" message.
                message = Enum_Message.保存失败_请更新后重试;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpGet]
        public string Get_BaseLoAPG_Info(int ID)
        {
            // DataList is always a list, empty when no row has that ID.
            var infos = BaseLoAPGService.IQueryable(u => u.ID == ID);
            datenew = new { DataList = infos.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }



        [HttpPost]
        public string Post_BaseLoAPG_Upload()
        {
            string suggest = "";
            // Every uploaded file in the multipart request is imported, and the Org1/Org2 form
            // fields apply to the rows of all of them.
            HttpFileCollection files = HttpContext.Current.Request.Files;
            var org1 = HttpContext.Current.Request.Form["Org1"];
            var org2 = HttpContext.Current.Request.Form["Org2"];
            foreach (string key in files.AllKeys)
            {
                HttpPostedFile file = files[key];
                // Parts that arrive without a file name are skipped.
                if (!string.IsNullOrEmpty(file.FileName))
                {
                    // This local ExcelHelper reads the spreadsheet; it is separate from the pc
                    // used by the search actions.
                    ExcelHelper pc = new ExcelHelper();
                    string sugg = "";
                    // Reads the first sheet (index 0); notes from the reader come back through
                    // sugg.
                    DataTable dt1 = pc.GetExcelData(file, 0, ref sugg);
                    // Gives the table the column names that the entity conversion below works
                    // with.
                    pc.RenameTable(dt1, "User_Login_ID,PG0,PG1,PG2,PG3,SLC_ID,OC_ID,LoA_Discount_Off,Active_Time,Inactive_Time");
                    // Each added column carries a DefaultValue, so every row already in the table
                    // takes that value without a per-row loop.
                    DataColumn dc = new DataColumn();
                    dc = new DataColumn();
                    dc.ColumnName = "Create_On";
                    dc.DefaultValue = DateTime.Now;
                    dt1.Columns.Add(dc);
                    dc = new DataColumn();
                    dc.ColumnName = "Create_By";
                    // Imported rows get 0 for Create_By and Update_By rather than the current
                    // user's ID.
                    dc.DefaultValue = 0;
                    dt1.Columns.Add(dc);
                    dc = new DataColumn();
                    dc.ColumnName = "Update_On";
                    dc.DefaultValue = DateTime.Now;
                    dt1.Columns.Add(dc);
                    dc = new DataColumn();
                    dc.ColumnName = "Update_By";
                    dc.DefaultValue = 0;
                    dt1.Columns.Add(dc);
                    dc = new DataColumn();
                    dc.ColumnName = "Org1";
                    // A missing or empty Org1 form field falls back to the fixed code shown here;
                    // Org2 below works the same way.
                    dc.DefaultValue =string.IsNullOrEmpty(org1)?"0001": org1;
                    dt1.Columns.Add(dc);
                    dc = new DataColumn();
                    dc.ColumnName = "Org2";
                    dc.DefaultValue = string.IsNullOrEmpty(org2) ? "00010001" : org2;
                    dt1.Columns.Add(dc);
                    // Rows become Base_LoA_PG entities and are inserted in one call per file.
                    List<Base_LoA_PG> boolIds = ToEntity.GetEntities<Base_LoA_PG>(dt1);
                    BaseLoAPGService.Insert(boolIds);
                    suggest += sugg;
                }
            }
            return null;
        }


        [HttpPost]
        public string Post_SearchBaseMasterPGManagementList(dynamic obj)
        {   //分页信息
            // Follows the same paging, filtering and sorting steps as the LoA PG search, against
            // the PG list view.
            PageInfo page = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder sb_where = new StringBuilder();
            #region 组合检索条件
            //局
            string org1 = obj.ItemParam.Org1;
            //处
            string org2 = obj.ItemParam.Org2;
            //PG0
            string pg0 = obj.ItemParam.PG0;
            //PG1
            string pg1 = obj.ItemParam.PG1;
            //PG2
            string pg2 = obj.ItemParam.PG2;
            //PG3
            string pg3 = obj.ItemParam.PG3;
            //PG6
            string pg6 = obj.ItemParam.PG6;
            //PG7
            string pg7 = obj.ItemParam.PG7;
            //状态
            string pgStatus = obj.ItemParam.Status;
            // Every filter in this search is an exact match, unlike the LIKE matching in
            // Post_SearchBaseMasterPG.
            string sql = @" select * from V_Base_PGList where 1=1 ";
            string sordSql = "";
            List<System.Data.SqlClient.SqlParameter> sl = new List<System.Data.SqlClient.SqlParameter>();
            if (!string.IsNullOrEmpty(org1))
            {
                sb_where.Append(" and Org1=@ORG1");
                sl.Add(new System.Data.SqlClient.SqlParameter("@ORG1", org1));

            }
            if (!string.IsNullOrEmpty(org2))
            {
                sb_where.Append(" and Org2=@ORG2");
                sl.Add(new System.Data.SqlClient.SqlParameter("@ORG2", org2));

            }
            if (!string.IsNullOrEmpty(pg0))
            {
                sb_where.Append(" and pg0=@pg0");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg0", pg0));
            }
            if (!string.IsNullOrEmpty(pg1))
            {
                sb_where.Append(" and pg1=@pg1");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg1", pg1));
            }
            if (!string.IsNullOrEmpty(pg2))
            {
                sb_where.Append(" and pg2=@pg2");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg2", pg2));
            }
            if (!string.IsNullOrEmpty(pg3))
            {
                sb_where.Append(" and pg3=@pg3");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg3", pg3));
            }
            if (!string.IsNullOrEmpty(pg6))
            {
                sb_where.Append(" and pg6=@pg6");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg6", pg6));
            }
            if (!string.IsNullOrEmpty(pg7))
            {
                sb_where.Append(" and pg7=@pg7");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg7", pg7));
            }
            if (!string.IsNullOrEmpty(pgStatus))
            {
                sb_where.Append(" and status=@Status");
                sl.Add(new System.Data.SqlClient.SqlParameter("@Status", pgStatus));
            }
            #endregion
            //检索是否包含排序字段
            if (string.IsNullOrEmpty(page.sortItem))
            {
                sordSql = " order by id desc ";
            }
            else
            {
                var fInfo = new Base_PGList();
                // The sort field is checked against Base_PGList's public properties,
                // case-insensitively, before it is put into ORDER BY.
                if (fInfo.GetType().GetProperty(page.sortItem, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    if (page.sortType.ToLower() == "asc")
                    {
                        sordSql = " order by " + page.sortItem + " ";
                    }
                    else
                    {
                        sordSql = " order by " + page.sortItem + " desc ";
                    }
                }
            }
            DataTable dt = pc.ExecuteSkipDataTable(sql + sb_where?.ToString(), sordSql.ToString(), page, "", sl.ToArray());
            // 把结果集和分页对象赋值给临时匿名对象datenew
            datenew = new { PageResult = dt, PageInfo = page };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpPost]
        public string Post_SearchBaseMasterPG(dynamic obj)
        {
            // Filters are read straight from the posted object, not from ItemParam, and no paging
            // is applied.
            StringBuilder sb_where = new StringBuilder();
            #region 组合检索条件
            //局
            string org1 = obj.Org1;
            //处
            string org2 = obj.Org2;
            //PG0
            string pg0 = obj.PG0;
            //PG1
            string pg1 = obj.PG1;
            //PG2
            string pg2 = obj.PG2;
            //PG3
            string pg3 = obj.PG3;
            string type= obj.Type;
            // Only the four PG columns and the two org columns are selected, since only one PG
            // column is returned.
            string sql = @" select PG0,PG1,PG2,PG3,ORG1,ORG2 from V_Base_PGList where 1=1 ";
            List<System.Data.SqlClient.SqlParameter> sl = new List<System.Data.SqlClient.SqlParameter>();
            if (!string.IsNullOrEmpty(org1))
            {
                sb_where.Append(" and Org1= @ORG1");
                sl.Add(new System.Data.SqlClient.SqlParameter("@ORG1", org1));

            }
            if (!string.IsNullOrEmpty(org2))
            {
                sb_where.Append(" and Org2= @ORG2");
                sl.Add(new System.Data.SqlClient.SqlParameter("@ORG2", org2));

            }
            if (!string.IsNullOrEmpty(pg0))
            {
                // PG filters are contains matches, e.g. "12" becomes "%12%" and matches "A12B".
                sb_where.Append(" and pg0 like  @pg0");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg0", "%" + pg0 + "%"));
            }
            if (!string.IsNullOrEmpty(pg1))
            {
                sb_where.Append(" and pg1 like  @pg1");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg1", "%" + pg1 + "%"));
            }
            if (!string.IsNullOrEmpty(pg2))
            {
                sb_where.Append(" and pg2 like  @pg2");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg2", "%" + pg2 + "%"));
            }
            if (!string.IsNullOrEmpty(pg3))
            {
                sb_where.Append(" and pg3 like  @pg3");
                sl.Add(new System.Data.SqlClient.SqlParameter("@pg3", "%" + pg3 + "%"));
            }
            #endregion
            sql += sb_where?.ToString();
            // The fixed ordering decides the output order: Distinct below keeps each value at its
            // first appearance in this sort.
            sql += " order by pg0,pg1,pg2 ";
            DataTable dt = pc.ExecuteDataTable(sql, sl.ToArray());
            List<string> list = new List<string>();
            // Type names the single column to return, e.g. "PG1" gives the distinct PG1 values of
            // the matching rows; null or any other value leaves the list empty.
            if (type != null)
            {
                switch (type)
                {
                    case "PG0":
                        list = dt.AsEnumerable().Select(d => d.Field<string>("PG0")).ToList();
                        break;
                    case "PG1":
                        list = dt.AsEnumerable().Select(d => d.Field<string>("PG1")).ToList();
                        break;
                    case "PG2":
                        list = dt.AsEnumerable().Select(d => d.Field<string>("PG2")).ToList();
                        break;
                    case "PG3":
                        list = dt.AsEnumerable().Select(d => d.Field<string>("PG3")).ToList();
                        break;
                    default:
                        break;
                }
            }
           
            // Duplicate values are dropped; a database NULL comes through Field<string> as a null
            // entry.
            datenew = new { DataList =list.Distinct().ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpPost]
        public string Post_BaseMasterPG_Disable(string Ids)
        {
            IEnumerable<int> ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            // The matching rows are loaded first, then each one is passed back to Update as
            // loaded.
            var list = BasePGListService.IQueryable(u => ids.Contains(u.ID)).ToList();
            // An exception from any Update stops the remaining updates and sets the failure
            // message; the reported count is still the number of rows loaded.
            try
            {
                list.ForEach(pginfo => {
                    BasePGListService.Update(pginfo);
                });
            }
            catch
            {
                message = Enum_Message.操作失败;
            }
            datenew = new { result = list.Count() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpPost]
        public string Post_BasePGSave([FromBody]Base_PGList PG)
        {
            // PG list audit fields use the user's Login_ID, whereas the LoA PG save uses ID.
            Auth_User loginUser = currentUserInfo.GetAuthUser();
            int res = 0;
            if (PG != null)
            {
                //新建实体
                if (PG.ID == 0)
                {
                    // An ID of 0 means insert, with creation and update stamps set together.
                    PG.Create_Date = DateTime.Now;
                    PG.Create_By = loginUser.Login_ID;
                    PG.Update_Date = DateTime.Now;
                    PG.Update_By = loginUser.Login_ID;
                    res = BasePGListService.Insert(PG);
                }
                else
                {
                    // A posted record without Create_Date gets the current time instead of
                    // DateTime's default.
                    if (PG.Create_Date == default(DateTime))
                    {
                        PG.Create_Date = DateTime.Now;
                    }
                    PG.Update_Date = DateTime.Now;
                    PG.Update_By = loginUser.Login_ID;
                    res = BasePGListService.Update(PG);
                }
                // As in the LoA PG save, a positive count is success and anything else is failure.
                if (res > 0)
                {
                    message = Enum_Message.保存成功;
                }
                else
                {
                    message = Enum_Message.保存失败;
                }
            }
            else
            {
                // A null body gets the "update and retry" message and nothing is written.
                message = Enum_Message.保存失败_请更新后重试;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpGet]
        public string Get_MasterPG_Info(int ID)
        {
            // DataList holds the rows with this ID, empty when there are none.
            var infos = BasePGListService.IQueryable(u => u.ID == ID);
            datenew = new { DataList = infos.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpPost]
        public string Post_MasterPG_Del(string Ids)
        {
            // Parses Ids the same way as the LoA PG delete, so "2,9" removes rows 2 and 9 and a
            // non-numeric piece throws.
            IEnumerable<int> ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int res = BasePGListService.Delete(u => ids.Contains(u.ID));
            // Only a negative count is treated as failure; the raw count is returned as result.
            if (res < 0)
            {
                message = Enum_Message.操作失败;
            }
            datenew = new { result = res };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
