/*
 * Searches user records for a management list and returns one page of them. It reads text filters
 * and a page descriptor from a dynamic request body, narrows a user view query by substring
 * matches, then limits the results by role-organisation permissions before paging. A current auth
 * user with a positive ID is scoped by their own roles' Org1/Org2 values; otherwise the request's
 * Org1 and Org2 decide. The page goes into the shared datenew field, and message/status are set on
 * failure before everything is serialized.
 */
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using EMSPR.Common;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 用户API
    /// </summary>
    public partial class UserController : BaseApiController
    {
        #region 用户信息数据接口（需要携带在Header中）

        /// <summary>
        /// 查询用户管理信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchUserManagementList(dynamic obj)
        {
            try
            {
                string _loginName = obj.ItemParam.Login_Id;
                string _userName = obj.ItemParam.User_Name_CN;
                string _company = obj.ItemParam.Company_Name;
                //后台查询条件
                string Org1 = obj.ItemParam.Org1;
                string Org2 = obj.ItemParam.Org2;
                // PageParam is read back from its JSON text because obj is dynamic; pageNum is
                // treated as 1-based below.
                PageInfo PageParam = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
                //总列表
                var query = V_UserService.IQueryable(u => u.ID > 0);
                // Null or empty filters are skipped, so with no text filters every row with ID > 0
                // is kept.
                if (!string.IsNullOrEmpty(_loginName))
                {
                    query = query.Where(u => u.Login_ID.Contains(_loginName));
                }
                if (!string.IsNullOrEmpty(_userName))
                {
                    query = query.Where(u => u.User_Name_CN.Contains(_userName));
                }
                if (!string.IsNullOrEmpty(_company))
                {
                    query = query.Where(u => u.Com_Company_Name.Contains(_company));
                }
                // The query runs here; the Is_Valid and permission filters below work in memory.
                var list = query.ToList();
                // Applied only when Is_Valid has a non-empty string form, which must then convert
                // to bool.
                if (!string.IsNullOrEmpty(obj.ItemParam.Is_Valid.ToString()))
                {
                    bool valid = obj.ItemParam.Is_Valid;
                    list = list.Where(u => u.Is_Valid == valid).ToList();
                }
                #region 开始处理权限问题
                // Users with no role relation at all. Where keeps the list object from before the
                // permission filter, so reassigning list later does not change this set.
                IEnumerable<V_User_Info> notalluserlist = list.Where(u =>
                //只能看见没有关联角色的用户
                !AuthUserRelationService.IQueryable().Select(m => m.User_ID).Contains(u.ID)
                );
                // A positive ID selects role-based scope; otherwise the request's Org1/Org2 are
                // used.
                if (currentUserInfo.GetAuthUser().ID > 0)
                {
                    List<Auth_Role> rolelistauth = currentUserInfo.GetAuthRoleOrg();
                    // Org1 and Org2 are matched independently, so pairs (A,X) and (B,Y) also let a
                    // role with (A,Y) through.
                    List<string> org1 = rolelistauth.Select(u => u.Org1).Distinct().ToList();
                    List<string> org2 = rolelistauth.Select(u => u.Org2).Distinct().ToList();
                    //如果相关的org1和org2都是可用的就可以访问相关用户
                    List<int> roleList = AuthRoleService.IQueryable(u => org2.Contains(u.Org2) && org1.Contains(u.Org1))
                            .Select(u => u.Role_ID).ToList();
                    List<int> userlist = AuthUserRelationService.IQueryable(u => roleList.Contains(u.Role_ID)).Select(u => u.User_ID).Distinct().ToList();
                    //只能看见这些角色人员
                    list = list.Where(u => userlist.Contains(u.ID)).ToList();
                    //具有admin角色，加载
                    List<Auth_Role> adminroleList = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
                    // A role whose Role_Mark is "admin" in any case also sees role-less users,
                    // appended after the scoped ones.
                    if (adminroleList.Count > 0)
                    {
                       //所有的用户,只能看见没有关联角色的用户
                        list.AddRange(notalluserlist.ToList());
                    }
                }
                else
                {
                    List<int> roleList = AuthRoleService.IQueryable(u => u.Org1.Contains(Org1) && u.Org2.Contains(Org2)).Select(u => u.Role_ID).ToList();
                    List<int> userlist = AuthUserRelationService.IQueryable(u => roleList.Contains(u.Role_ID)).Select(u => u.User_ID).Distinct().ToList();
                    list = list.Where(u => userlist.Contains(u.ID)).ToList();
                }
                #endregion
                // The total counts users left after permission filtering, before paging.
                PageParam.totalnum = list.Count();
                // For example, pageSize 10 and pageNum 3 skip 20 users and take users 21–30.
                var userinfo = list.Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
                datenew= new h<List<V_User_Info>, PageInfo>(userinfo.ToList(), PageParam);
            }
            catch (Exception ex)
            {
                // Errors are logged and reported through message and status, while datenew keeps
                // whatever it held before.
                message = Enum_Message.Error;
                status = Enum_HttpStatus.ExpectationFailed;
                LogHelper.WriteLog($"Post_UserInfo:方法错误{ex.ToString()}错误源：{ex.Source}堆栈信息：{ex.StackTrace}");
            }
            var json = APIResult.ResponseJson(true, message, status, datenew);
            return json;
        }

        #endregion
    }
}
