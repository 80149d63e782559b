/*
 * Serves notification mail templates over Web API: a filtered, paged list read from the view
 * service, deletion by a comma-separated ID string, insert-or-update guarded by a
 * category/sub-category uniqueness check, and lookup by ID. Both services are property-injected
 * and must be set before any action runs. Each action writes into the inherited message, status
 * and datenew fields and returns the JSON that APIResult.ResponseJson builds from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Http;
using EMSPR.IBLL;
using Newtonsoft.Json;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using EMSPR.Common;
using System.Data;
using Spire.Xls;
using Newtonsoft.Json.Linq;
namespace SPR.WebAPI.Controllers
{
    public class BaseMailController : BaseApiController
    {
        #region 通知邮件
        #region 属性注入
        /// <summary>
        /// Delete, save and single-record lookup go through this service, while the list action
        /// reads from VBaseMailService.
        /// </summary>
        public IBase_MailService BaseMailService { get; set; }
        public IV_Base_MailService VBaseMailService { get; set; }
        #endregion

        /// <summary>
        /// 获取通知邮件列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseMailManagementList(dynamic obj)
        {
            // obj is dynamic, so PageParam and the ItemParam members are resolved at runtime;
            // pageNum is treated as 1-based.
            PageInfo Page = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var Query = VBaseMailService.IQueryable();
            string mailCategory = obj.ItemParam.Mail_Category;
            string mailSubCategory = obj.ItemParam.Mail_Sub_Category;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            // Each non-empty filter adds a substring (Contains) condition, the conditions combine
            // with AND, and null or empty filters add nothing.
            if (!string.IsNullOrEmpty(mailCategory))
            {
                Query = Query.Where(u => u.Mail_Category.Contains(mailCategory));
            }
            if (!string.IsNullOrEmpty(mailSubCategory))
            {
                Query = Query.Where(u => u.Mail_Sub_Category.Contains(mailSubCategory));
            }
            if (!string.IsNullOrEmpty(org1))
            {
                Query = Query.Where(u => u.Org1.Contains(org1));
            }
            if (!string.IsNullOrEmpty(org2))
            {
                Query = Query.Where(u => u.Org2.Contains(org2));
            }
            // The total is counted after filtering but before paging, so the client gets the full
            // match count for its pager.
            Page.totalnum = Query.Count();
            // Ordering by ID gives a stable page order; with pageSize 20 and pageNum 3,
            // Skip(40).Take(20) returns matches 41 to 60.
            var re = Query.OrderBy(u => u.ID).Skip(Page.pageSize * (Page.pageNum - 1)).Take(Page.pageSize);
            datenew = new { List = re.ToList(), Page };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除邮件
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseMail_Del(string Ids)
        {
            // "3,7,12" becomes 3, 7 and 12; any part that is not an integer, including an empty
            // Ids string, makes Convert.ToInt32 throw FormatException.
            var ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int ig = BaseMailService.Delete(u => ids.Contains(u.ID));
            // A negative delete result only changes the message, and the response is still sent
            // with true.
            if (ig < 0)
            {
                message = Enum_Message.Tip6;
            }
            datenew = new { ig };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存邮件模板
        /// </summary>
        /// <param name="Mail"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseMailSave([FromBody]Base_Mail Mail)
        {
            var Auth_User = currentUserInfo.GetAuthUser();
            int resultid = 0;
            if (Mail != null)
            {
                //邮件类别查重
                var rulec = BaseMailService.FindEntityByNoTracking(u => u.Mail_Category == Mail.Mail_Category && u.Mail_Sub_Category == Mail.Mail_Sub_Category && u.ID != Mail.ID);
                // A match is another record with the same category and sub-category; excluding
                // Mail.ID lets an update keep its own pair, and a duplicate returns early with
                // Tip37.
                if (rulec != null)
                {
                    message = Enum_Message.Tip37;
                    datenew = new { Info = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // ID 0 marks a new record, so creation and update fields are all stamped with the
                // current user and time.
                if (Mail.ID == 0)
                {
                    Mail.Create_On = DateTime.Now;
                    Mail.Create_By = Auth_User.ID;
                    Mail.Update_On = DateTime.Now;
                    Mail.Update_By = Auth_User.ID;
                    resultid = BaseMailService.Insert(Mail);
                }
                else
                {
                    // If the posted record omits Create_On, it arrives as DateTime.MinValue and is
                    // replaced with the current time.
                    if (Mail.Create_On == default(DateTime))
                    {
                        Mail.Create_On = DateTime.Now;
                    }
                    Mail.Update_On = DateTime.Now;
                    Mail.Update_By = Auth_User.ID;
                    resultid = BaseMailService.Update(Mail);
                }
                // Insert and Update results above zero count as success, with Tip12; otherwise
                // Tip13.
                if (resultid > 0)
                {
                    message = Enum_Message.Tip12;
                }
                else
                {
                    message = Enum_Message.Tip13;
                }
            }
            else
            {
                message = Enum_Message.Tip18;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 根据Id获取邮件信息
        /// </summary>
        /// <param name="ID">邮件Id</param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseMail_Info(int ID)
        {
            // Filtering on ID yields a list, which is empty when no record has that ID.
            var Info = BaseMailService.IQueryable(u => u.ID == ID);
            datenew = new { Info = Info.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
