/*
 * Web API controller for end-user records: a paged and filtered search, a delete by a list of IDs,
 * a save that inserts or updates, and a lookup by ID. Each action sets the base class's message
 * and datenew values and returns them with status through APIResult.ResponseJson. Data access goes
 * through the BaseEndUserService property, except the search, which builds SQL against
 * V_Base_End_User and runs it through pc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EMSPR.IBLL;
using System.Web.Http;
using EMSPR.Model;
using EMSPR.Common;
using Newtonsoft.Json;
using EMSPR.Model.Enum;
using System.Data;
using SPR.WebAPI.Models;
using System.Transactions;
using System.Data.SqlClient;
using System.Reflection;

namespace SPR.WebAPI.Controllers
{
    public class BaseEndUserController : BaseApiController
    {
        public EMSPR.IBLL.IBase_End_UserService BaseEndUserService { get; set; }

        /// <summary>
        /// 客户列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public String Post_SearchBaseEndUserManagementList(dynamic obj)
        {
            PageInfo pageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder Excute_sql = new StringBuilder();
            string string_orderby = "";
            string qEnd_User_NO = obj.ItemParam.End_User_NO;
            string qCompany_Name_EN = obj.ItemParam.Company_Name_EN;
            string qCompany_Name_CN = obj.ItemParam.Company_Name_CN;
            // The always-true "1=1" lets each filter below start with " and" whether or not an
            // earlier filter was added.
            string sql = @" select * from V_Base_End_User where 1=1 ";
            //创建参数
            List<SqlParameter> sp = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(qEnd_User_NO))
            {
                Excute_sql.Append(" and (End_User_NO like @End_User_NO)");
                // The value is wrapped in wildcards for a contains match, so "AB" becomes "%AB%";
                // it is sent as a parameter and never spliced into the SQL text.
                sp.Add(new SqlParameter("@End_User_NO", "%" + qEnd_User_NO + "%"));
            }
            if (!string.IsNullOrEmpty(qCompany_Name_EN))
            {
                Excute_sql.Append(" and (Company_Name_EN like @Company_Name_EN)");
                sp.Add(new SqlParameter("@Company_Name_EN", "%" + qCompany_Name_EN + "%"));
            }
            if (!string.IsNullOrEmpty(qCompany_Name_CN))
            {
                Excute_sql.Append(" and (Company_Name_CN like @Company_Name_CN)");
                sp.Add(new SqlParameter("@Company_Name_CN", "%" + qCompany_Name_CN + "%"));
            }

            // With no sort item, the newest rows come first by id.
            if (string.IsNullOrEmpty(pageParam.sortItem))
            {
                string_orderby = " order by id desc ";
            }
            else
            {
                Base_End_User pb = new Base_End_User();
                // The sort column is used only if Base_End_User has a public instance property of
                // that name, matched case-insensitively; otherwise string_orderby stays empty.
                if (pb.GetType().GetProperty(pageParam.sortItem, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase) != null)
                {
                    // Any sortType other than "asc", in any letter case, sorts descending.
                    if (pageParam.sortType.ToLower() == "asc")
                    {
                        string_orderby = " order by " + pageParam.sortItem + " ";
                    }
                    else
                    {
                        string_orderby = " order by " + pageParam.sortItem + " desc ";
                    }

                }
            }
            // The filtered query, the order clause and pageParam are passed separately, and the
            // returned table is wrapped together with pageParam.
            DataTable list = pc.ExecuteSkipDataTable(sql + Excute_sql?.ToString(), string_orderby.ToString(), pageParam, "", sp.ToArray());
            datenew = new PageModel<DataTable, PageInfo>(list, pageParam);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除客户信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public String Post_BaseEndUser_Del(string Ids)
        {
            // Ids is a comma-separated list, so "3,7" becomes 3 and 7; the conversion runs lazily
            // when Delete enumerates the sequence.
            var ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int isok = BaseEndUserService.Delete(u => ids.Contains(u.ID));
            // Only a negative count is reported as an error; zero rows deleted still returns the
            // default message.
            if (isok < 0)
            {
                message = Enum_Message.发生错误;
            }
            datenew = new ModelMsg<int>(isok);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存客户数据
        /// </summary>
        /// <param name="EndUser"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseEndUserSave([FromBody]Base_End_User EndUser)
        {
            Auth_User user = currentUserInfo.GetAuthUser();//获取当前登录人
            int EndUserCount = 0;
            if (EndUser == null)
            {
                message = Enum_Message.没有正常的请求数据;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // A different record (other ID) sharing either the English or the Chinese name blocks
            // the save; a new record has ID 0, so any match counts.
            Base_End_User endUser = BaseEndUserService.FindEntityByNoTracking(u => (u.Company_Name_EN == EndUser.Company_Name_EN || u.Company_Name_CN == EndUser.Company_Name_CN) && u.ID != EndUser.ID);
            if (endUser != null)
            {
                message = Enum_Message.贸易客户已存在;
                datenew = new ModelMsg<string>("");
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            //不存在ID为添加操作
            if (EndUser.ID == 0)
            {
                EndUser.Create_On = DateTime.Now;
                EndUser.Create_By = user.ID;
                EndUser.Update_On = DateTime.Now;
                EndUser.Update_By = user.ID;
                EndUserCount = BaseEndUserService.Insert(EndUser);
            }
            else { //更新操作
                //公司CreateOn如果为空，则修改为当前时间
                if (EndUser.Create_On == null || EndUser.Create_On == default(DateTime))
                {
                    EndUser.Create_On = DateTime.Now;
                }
                EndUser.Update_On = DateTime.Now;
                EndUser.Update_By = user.ID;
                EndUserCount = BaseEndUserService.Update(EndUser);
            }

            // The message depends only on whether the insert or update reported at least one
            // affected row.
            if (EndUserCount > 0)
                message = Enum_Message.修改成功;
            else
                message = Enum_Message.修改失败;
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 读取客户信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public String Get_BaseEndUser_Info(int ID)
        {
            // A list is returned, which is empty when no record has this ID.
            var EndUser = BaseEndUserService.IQueryable(u => u.ID == ID);
            datenew = new ModelMsg<List<Base_End_User>>(EndUser.ToList());
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
