/*
 * Web API actions for branch organization records: a paged, filtered search, delete by ID list, a
 * single-record save, a fetch by ID and an Excel bulk import. Searches read the view service
 * VBaseBranchService, while every write and the ID fetch use BaseBranchService, so both properties
 * must be set before these actions run. Most actions put their outcome in the inherited message,
 * status and datenew members and return them through APIResult.ResponseJson. The upload action
 * instead returns plain error text or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using log4net;
using SPR.WebAPI.Models;
using EMSPR.Model;
using EMSPR.IBLL;
using System.Data;
using System.Data.Entity;
using System.Web;
using EMSPR.Common;
using EMSPR.Model.Enum;
using Newtonsoft.Json;

namespace SPR.WebAPI.Controllers
{
    public class BaseBranchController:BaseApiController
    {
        /// <summary>
        /// 注入Service层Branch
        /// </summary>
        public IBase_BranchService BaseBranchService
        {
            get;
            set;
        }

        /// <summary>
        /// 注入Service层Branch
        /// </summary>
        public IV_Base_BranchService VBaseBranchService
        {
            get;
            set;
        }

        /// <summary>
        ///搜索人员组织架构列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseBranchManagementList(dynamic obj)
        {
            // PageParam arrives as JSON text inside the dynamic body, so it is converted to a
            // string and deserialized into PageInfo before paging uses it.
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var tempQuery = VBaseBranchService.IQueryable();
           string Level1 = obj.ItemParam.Level_1;
           string Org1 = obj.ItemParam.Org1;
           string Org2 = obj.ItemParam.Org2;
            string Level_4_CN = obj.ItemParam.Level_4_CN;
            string Level_4_EN = obj.ItemParam.Level_4_EN;
            string Project_Special_Label = obj.ItemParam.Project_Special_Label;
            // Each filter is added only when its value is non-empty and uses a substring match.
            // Filters stack as AND conditions, so with none given every row in the view is
            // searched.
            if (!string.IsNullOrEmpty(Level1))
            {
                tempQuery = tempQuery.Where(u => u.Level_1.Contains(Level1));
            }
            if (!string.IsNullOrEmpty(Org1))
            {
                tempQuery = tempQuery.Where(u => u.Org1.Contains(Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                tempQuery = tempQuery.Where(u => u.Org2.Contains(Org2));
            }
            if (!string.IsNullOrEmpty(Level_4_CN))
            {
                tempQuery = tempQuery.Where(u => u.Level_4_CN.Contains(Level_4_CN));
            }
            if (!string.IsNullOrEmpty(Level_4_EN))
            {
                tempQuery = tempQuery.Where(u => u.Level_4_EN.Contains(Level_4_EN));
            }
            if (!string.IsNullOrEmpty(Project_Special_Label))
            {
                tempQuery = tempQuery.Where(u => u.Project_Special_Label.Contains(Project_Special_Label));
            }
            // The count runs before paging, so totalnum is the number of all matches, not just
            // this page. For example, pageSize 10 and pageNum 3 skip 20 rows and return rows 21 to
            // 30. The OrderBy on ID keeps pages stable, and LINQ to Entities needs an ordering
            // before Skip.
            PageParam.totalnum = tempQuery.Count();
            var query = tempQuery.OrderBy(u=>u.ID).Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            datenew = new { rows = query.ToList(), pageParam = PageParam };
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 删除人员组织架构
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseBranch_Del(string Ids)
        {
            // "3,7" becomes the IDs 3 and 7; a piece that is not a number makes Convert.ToInt32
            // throw.
            var iDs = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u)); //将选择项拆分，转换成集合
            var result=BaseBranchService.Delete(u => iDs.Contains(u.ID));
            // A negative result only changes the message; the response still carries true and the
            // raw result.
            if (result < 0)
            {
                message = Enum_Message.base_ERROR;
            }
            datenew = new { result=result };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        ///保存人员组织架构
        /// </summary>
        /// <param name="Branch"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseBranchSave([FromBody]Base_Branch Branch)
        {
            Auth_User UserModel = currentUserInfo.GetAuthUser();
            int result = 0;
            if (Branch != null)
            {
                // A stored row matches when Org1 and Org2 are equal and each level field is either
                // empty on the stored row or equal to the incoming value. For example, a stored
                // row with a blank Level_3 matches any incoming Level_3.
                var task = BaseBranchService.FindEntityByNoTracking(u => u.Org1==Branch.Org1 && u.Org2==Branch.Org2 && (string.IsNullOrEmpty(u.Level_1) || u.Level_1 == Branch.Level_1) && (string.IsNullOrEmpty(u.Level_2) || u.Level_2 == Branch.Level_2) && (string.IsNullOrEmpty(u.Level_3) || u.Level_3 == Branch.Level_3) && (string.IsNullOrEmpty(u.Level_4_Code) || u.Level_4_Code == Branch.Level_4_Code) && (string.IsNullOrEmpty(u.Level_4_EN) || u.Level_4_EN == Branch.Level_4_EN) && (string.IsNullOrEmpty(u.Level_4_CN) || u.Level_4_CN == Branch.Level_4_CN));
                // The duplicate check only blocks inserts (ID 0); an update goes ahead even when a
                // matching row exists.
                if (task != null && Branch.ID == 0)
                {
                    message = Enum_Message.Data_ALREADY_EXIST;
                    datenew = new { date = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                if (Branch.ID == 0)
                {
                    Branch.Create_On = DateTime.Now;
                    Branch.Create_By = UserModel.ID;
                    Branch.Update_On = DateTime.Now;
                    Branch.Update_By = UserModel.ID;
                    result = BaseBranchService.Insert(Branch);
                }
                else
                {
                    // On update, Create_On is filled only when the client sent none. Create_By is
                    // kept as sent.
                    if (Branch.Create_On == default(DateTime))
                    {
                        Branch.Create_On = DateTime.Now;
                    }
                    Branch.Update_By = UserModel.ID;
                    Branch.Update_On = DateTime.Now;
                    result = BaseBranchService.Update(Branch);
                }
                // Any positive count from Insert or Update counts as success.
                if (result > 0)
                {
                    message = Enum_Message.base_SAVE_SUCCESS;
                }
                else
                {
                    message = Enum_Message.base_SAVE_FAIL;
                }
            }
            else
            {
                message = Enum_Message.Branch_Parameter_NULL;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取基础人员组织信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseBranch_Info(int ID)
        {
            // Returns a list, which is empty when no row has this ID.
            var task = BaseBranchService.IQueryable(u=>u.ID==ID);
            datenew = new { date = task.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpPost]
        public string Post_BaseBranch_Upload()
        {
            // Every uploaded file is read in turn; a file with an empty name is skipped.
            HttpFileCollection hfc = HttpContext.Current.Request.Files;
            // This local message hides the inherited one and gathers the error text from
            // ExcelHelper across all files.
            var message = "";
            foreach (string key in hfc.AllKeys)
            {
                var eachFile = hfc[key];
                if (!string.IsNullOrEmpty(eachFile.FileName))
                {

                    ExcelHelper efile = new ExcelHelper();
                    string error = "";
                    DataTable tables = efile.GetExcelData(eachFile, 0, ref error);
                    // The sheet headers are renamed to Base_Branch property names so
                    // ToEntity.GetEntities can map the columns. A sheet that lacks any of these
                    // headers makes Columns[...] return null, and the rename throws.
                    tables.Columns["BU-Level 1"].ColumnName = "Level_1";
                    tables.Columns["BU-Level 2"].ColumnName = "Level_2";
                    tables.Columns["BU-Level 3"].ColumnName = "Level_3";
                    tables.Columns["L4_Code(Brirenia Added)"].ColumnName = "Level_4_Code";
                    tables.Columns["BU-Level 4 CN"].ColumnName = "Level_4_CN";
                    tables.Columns["BU-Level 4 EN"].ColumnName = "Level_4_EN";
                    tables.Columns["Project Special label"].ColumnName = "Project_Special_Label";
                    // The added columns give every row the same values: a fixed string for Org1
                    // and Org2, the upload time for the create and update dates, and 0 for both
                    // user IDs.
                    DataColumn column = new DataColumn();
                    column.ColumnName = "Org1";
                    column.DefaultValue = "QQ";
                    tables.Columns.Add(column);
                    column = new DataColumn();
                    column.ColumnName = "Org2";
                    column.DefaultValue = "QQ";
                    tables.Columns.Add(column);
                    column = new DataColumn();
                    column.ColumnName = "Create_On";
                    column.DefaultValue = DateTime.Now;
                    tables.Columns.Add(column);
                    column = new DataColumn();
                    column.ColumnName = "Create_By";
                    column.DefaultValue = 0;
                    tables.Columns.Add(column);
                    column = new DataColumn();
                    column.ColumnName = "Update_On";
                    column.DefaultValue = DateTime.Now;
                    tables.Columns.Add(column);
                    column = new DataColumn();
                    column.ColumnName = "Update_By";
                    column.DefaultValue = 0;
                    tables.Columns.Add(column);
                    List<Base_Branch> m = ToEntity.GetEntities<Base_Branch>(tables);
                    // The rows are inserted in one call, and the result is not checked.
                    BaseBranchService.Insert(m);
                    message += error;
                }
            }
            // Returns null when no errors were collected; otherwise it returns the joined error
            // text.
            return string.IsNullOrEmpty(message) ? null : message;

        }

    }
}
