/*
 * Web API actions to search, delete, save and fetch Base_View_Management records through the
 * injected service. Each action stores its payload in datenew and returns it through
 * APIResult.ResponseJson along with the message and status values. Search pages by ID order. Save
 * rejects a second record for the same user in the same Org2, then inserts when ID is 0 and
 * updates otherwise.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 视图用户管理
    /// </summary>
    public class BaseViewManagementController : BaseApiController
    {
        /// <summary>
        /// Set from outside the class and used by all four actions.
        /// </summary>
        public IBase_View_ManagementService BaseViewManagementService { get; set; }

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseViewManagementList(dynamic obj)
        {
            // PageParam arrives as JSON text and is deserialized into paging settings.
            PageInfo DataModel = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            string userID = (obj.ItemParam.User_ID);
            string org1 = (obj.ItemParam.Org1);
            string org2 = (obj.ItemParam.Org2);
            // The Org1 and Org2 filters always apply. The user filter is added only when User_ID
            // is non-empty.
            var query = BaseViewManagementService.IQueryable(u => u.Org1 == org1 && u.Org2 == org2);
            if (!string.IsNullOrEmpty(userID))
                query = query.Where(u => u.User_ID == userID);

            // Counted before paging, so totalnum covers every match rather than the current page.
            DataModel.totalnum = query.Count();
            // Ordering by ID keeps page boundaries stable. For example, pageSize 10 and pageNum 3
            // skip 20 rows and take rows 21 to 30.
            var list = query.OrderBy(u => u.ID).Skip(DataModel.pageSize * (DataModel.pageNum - 1)).Take(DataModel.pageSize);

            datenew = new
            {
                page = list.ToList(),
                PageInfo = DataModel
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 数据删除
        /// </summary>
        /// <param name="Ids">ID，逗号分隔</param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseViewManagement_Del(string Ids)
        {
            // "1,5,9" becomes 1, 5 and 9. An empty or non-numeric piece makes Convert.ToInt32
            // throw a FormatException.
            IEnumerable<int> code = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int result = BaseViewManagementService.Delete(u => code.Contains(u.ID));
            // Only a negative count changes the message. Zero deleted rows still goes out with the
            // current message.
            if (result < 0)
                message = Enum_Message.ExecuteFail;
            datenew = new { obj = result };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="ViewManagement"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseViewManagementSave([FromBody]Base_View_Management ViewManagement)
        {
            Auth_User user = currentUserInfo.GetAuthUser();
            int result = 0;
            if (ViewManagement != null)
            {
                // Excluding the record's own ID lets an update keep its user and Org2 without
                // matching itself.
                Base_View_Management curViewManagement = BaseViewManagementService.FindEntityByNoTracking(u => u.User_ID == ViewManagement.User_ID && u.ID != ViewManagement.ID && u.Org2 == ViewManagement.Org2);
                if (curViewManagement != null)
                {
                    //添加重复
                    message = Enum_Message.UpdateFail;
                    // Returns early with an empty placeholder payload, and nothing is written.
                    datenew = new { Base_View_Management = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                if (ViewManagement.ID == 0)
                {
                    // A new record gets both creation and update stamps from the current user.
                    ViewManagement.Create_On = DateTime.Now;
                    ViewManagement.Create_By = user.ID;
                    ViewManagement.Update_On = DateTime.Now;
                    ViewManagement.Update_By = user.ID;
                    result = BaseViewManagementService.Insert(ViewManagement);
                }
                else
                {
                    // Keeps a creation time the client sent and fills one in only when it was left
                    // at the DateTime default.
                    if (ViewManagement.Create_On == default(DateTime))
                    {
                        ViewManagement.Create_On = DateTime.Now;
                    }
                    ViewManagement.Update_On = DateTime.Now;
                    ViewManagement.Update_By = user.ID;
                    result = BaseViewManagementService.Update(ViewManagement);
                }

                // Insert and update share the InsertSuccess and InsertFail messages.
                if (result > 0)
                {
                    message = Enum_Message.InsertSuccess;
                }
                else
                {
                    message = Enum_Message.InsertFail;
                }
            }
            else
            {
                message = Enum_Message.ParameterException;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 获取模块信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseViewManagement_Info(int ID)
        {
            // Returns a list, which is empty when no record has this ID.
            var list = BaseViewManagementService.IQueryable(u => u.ID == ID);
            datenew = new
            {
                Base_View_Management = list.ToList(),
            };
            return APIResult.ResponseJson(true, message, status, datenew);

        }
    }
}
