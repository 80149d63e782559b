/*
 * Looks up users through a three-step chain: role IDs come from AuthRoleService by role mark (and,
 * in the POST endpoints, by org substrings), user IDs from the user-role relation rows for those
 * roles, then rows from the V_UserService view. Each endpoint stores an anonymous object with a
 * list property in datenew and returns it through APIResult.ResponseJson with the controller's
 * message and status.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class UserController : BaseApiController
    {
        /// <summary>
        /// 查下所有销售员信息
        /// </summary>
       [HttpPost]
        public string Post_SalesListData(dynamic obj)
        {
            string Sales_Name_CN = obj.Sales_Name_CN;
            // An empty recordNo becomes 0, which later selects the unfiltered list.
            int Records_qty = obj.recordNo == "" ? 0 : obj.recordNo;
            string org1 = obj.Org1;
            string org2 = obj.Org2;
            // Role marks are compared lower-cased, so "Sales" matches; org filters are substring
            // matches, and the ID lists are materialized so the next query can test Contains
            // against them.
            List<int> roleList = AuthRoleService.IQueryable(u => u.Role_Mark.ToLower() == "sales"&& u.Org1.Contains(org1)&& u.Org2.Contains(org2)).Select(u => u.Role_ID).ToList();
            List<int> userID = AuthUserRelationService.IQueryable(u=> roleList.Contains(u.Role_ID)).Select(u=>u.User_ID).ToList();
            List<V_User_Info> li = V_UserService.IQueryable(u => userID.Contains(u.ID)).OrderBy(x=>x.User_Name_EN).ToList();
            // Filtering applies only with both a name and a positive count: name "王" with recordNo
            // 5 yields the first five matches in English-name order; otherwise every sales user
            // found is returned.
            if (string.IsNullOrEmpty(Sales_Name_CN) || Records_qty <= 0)
            {
                datenew = new
                {
                    list = li.ToList(),
                };
            }
            else
            {
                 datenew = new
                {
                    list = li.Where(u => u.User_Name_CN.Contains(Sales_Name_CN)).Take(Records_qty),
                };

            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 返回所有销售员
        /// </summary>
        [HttpGet]
        public string Get_SalesListData()
        {
            List<int> roleList = AuthRoleService.IQueryable(u => u.Role_Mark.ToLower() == "sales").Select(u => u.Role_ID).ToList();
            List<int> userID = AuthUserRelationService.IQueryable(u => roleList.Contains(u.Role_ID)).Select(u => u.User_ID).ToList();
            // Unlike the POST version, no org filter applies and only users with Is_Valid set are
            // kept; the query runs at ToList.
            var user= V_UserService.IQueryable(u => userID.Contains(u.ID) && u.Is_Valid);

            datenew = new
            {
                list = user.ToList(),
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 根据传入的CN中文名模糊查下人员信息
        /// </summary>
        [HttpPost]
        public string Post_UserListData(dynamic obj)
        {
            string User_Name_CN = obj.User_Name_CN;
            string Role_Mark = obj.Role_Mark;
            string org1 = obj.Org1;
            string org2 = obj.Org2;
            int Records_qty = obj.recordNo == "" ? 0 : obj.recordNo;
            // Starts from all valid users; a non-empty Role_Mark narrows this to users holding a
            // matching role within the org filters.
            var user = V_UserService.IQueryable(u => u.Is_Valid);
            if (!string.IsNullOrEmpty(Role_Mark))
            {
                List<int> roleList = AuthRoleService.IQueryable(u => u.Role_Mark.ToLower() == Role_Mark.ToLower() && u.Org1.Contains(org1) && u.Org2.Contains(org2)).Select(u => u.Role_ID).ToList();
                List<int> userID = AuthUserRelationService.IQueryable(u => roleList.Contains(u.Role_ID)).Select(u => u.User_ID).ToList();
                user = V_UserService.IQueryable(u => userID.Contains(u.ID) && u.Is_Valid);
            }
            


            // The name filter and count always apply here, so a recordNo of "" becomes Take(0) and
            // yields an empty list.
            datenew = new
            {
                list = user.Where(u => u.User_Name_CN.Contains(User_Name_CN)).Take(Records_qty),
            };

            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
