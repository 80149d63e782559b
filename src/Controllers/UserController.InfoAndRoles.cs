/*
 * Serves user and role endpoints. One returns a user's profile with valid roles and BU rows;
 * others list or page roles scoped to the caller's orgs, delete roles with their user links and
 * menu grants, and return a role's menu grants and users. Each method sets the shared message,
 * status and datenew and passes them to APIResult.ResponseJson, so a path that skips setting
 * datenew sends its existing value. Scoping applies only when currentUserInfo reports a positive
 * user ID; a role is then kept if its Org1 and Org2 both occur among the caller's role orgs.
 */
using EMSPR.Model;
using Model = EMSPR.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;
using SPR.WebAPI.Models;
using EMSPR.IBLL;
using EMSPR.Common;

namespace SPR.WebAPI.Controllers
{
    public partial class UserController : BaseApiController
    {
        #region 获取用户信息
        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <returns>jo</returns>
        [HttpGet]
        public string Get_User_Info(string Login_Id)
        {
            // A null or empty Login_Id skips every query and reports the not-found message.
            if (!string.IsNullOrEmpty(Login_Id))
            {
                V_User_Info userInfo = V_UserService.IQueryable(u => u.Login_ID == Login_Id).FirstOrDefault();
                if (userInfo == null)
                {
                    message = Model.Enum.Enum_Message.账户不存在;
                    // Returns early without setting datenew.
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // Only valid roles are queried, so the join below drops the user's links to
                // invalid roles: links to roles 3 and 7, with 7 invalid, yield one entry.
                var role = AuthRoleService.IQueryable(u => u.Is_Valid);//角色表信息
                var authUserRelation = AuthUserRelationService.IQueryable(u => u.User_ID == userInfo.ID);
                var c = role.Join(authUserRelation, u => u.Role_ID, t => t.Role_ID, (u, t) => new
                {
                    Role_ID = u.Role_ID,
                    Role_Name = u.Role_Name,
                    Role_Mark = u.Role_Mark,
                    Org1 = u.Org1,
                    Org2 = u.Org2
                }).Select(m => m).ToList();//用户角色
                var vbez = VbezService.IQueryable(u => u.Login_ID == Login_Id).ToList();//bu信息
                // Distinct on the anonymous objects compares all five properties by value, so
                // repeated relation rows for one role collapse to a single entry.
                datenew = new { list = userInfo, rolelist = c.Distinct().ToList(), bululist = vbez };
            }
            else
            {
                message = Model.Enum.Enum_Message.账户不存在;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
        #region  权限角色管理
        /// <summary>
        /// 获取Bu角色下拉
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_GetBuRoleList()
        {
            // Materialized before the scope check, so the org filter below runs in memory.
            var BuList = VAuthRoleService.IQueryable(u => u.Is_Valid).ToList();//BU角色

            // An ID of 0 or less skips scoping and returns every valid BU role.
            if (currentUserInfo.GetAuthUser().ID > 0)
            {
                var roles = currentUserInfo.GetAuthRoleOrg();//当前角色权限范围
                var org1 = roles.Select(u => u.Org1).Distinct().ToList();
                var org2 = roles.Select(u => u.Org2).Distinct().ToList();
                // Org1 and Org2 are checked separately, so a role whose Org1 comes from one caller
                // role and Org2 from another still passes.
                BuList = BuList.Where(u => org1.Contains(u.Org1)
                                           && org2.Contains(u.Org2)).ToList();
            }
            datenew = new { list = BuList };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 获取角色列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_GetRoles(dynamic obj)
        {
            try
            {
                var vRole = VAuthRoleService.IQueryable();
                if (currentUserInfo.GetAuthUser().ID > 0)
                {
                    var roles = currentUserInfo.GetAuthRoleOrg();
                    var org1 = roles.Select(u => u.Org1).Distinct().ToList();
                    var org2 = roles.Select(u => u.Org2).Distinct().ToList();
                    // Here the scope filter stays on the query, and no Is_Valid condition is
                    // applied.
                    vRole = vRole.Where(u => org1.Contains(u.Org1)
                                             && org2.Contains(u.Org2));
                }
                // obj must carry ItemParam and PageParam; a failure here falls to the catch, which
                // sets the failure message and status.
                V_Auth_Role vAuthRole = JsonConvert.DeserializeObject<V_Auth_Role>(obj.ItemParam.ToString());//查询条件
                PageInfo pageinfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());//分页信息
                // All three substring filters must match together.
                var _vRole = vRole.Where(u => u.Role_Name.Contains(vAuthRole.Role_Name) && u.Org1.Contains(vAuthRole.Org1) && u.Org2.Contains(vAuthRole.Org2)).ToList();//所有角色数据
                pageinfo.totalnum = _vRole.Count();
                // pageNum counts from 1: pageNum 2 with pageSize 10 skips 10 rows and returns rows
                // 11 to 20.
                var list = _vRole.Skip((pageinfo.pageNum - 1) * pageinfo.pageSize).Take(pageinfo.pageSize);//当前页数据
                datenew = new { list = list.ToList(), pageInfo = pageinfo };
            }
            catch (Exception ex)
            {
                message = Model.Enum.Enum_Message.查询失败;
                status = Model.Enum_HttpStatus.Fail;
                LogHelper.WriteLog("Post_GetRoles:方法错误" + ex + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 删除角色
        /// </summary>
        /// <param name="roleIDs">roleIDlist</param>
        /// <returns></returns>
        [HttpPost]
        public string Post_Roles_Delete(string roleIDs)
        {
            // "3,5" gives IDs 3 and 5; a non-numeric item makes Convert.ToInt32 throw.
            var roleIDlist = roleIDs.Split(',').ToList().Select(u => Convert.ToInt32(u));//角色表ID集合
            // Dependent rows go first: user links, then grants with Object_Type 1, then the roles.
            AuthUserRelationService.Delete(u => roleIDlist.Contains(u.Role_ID));//删除用户角色Relation
            AuthorizationService.Delete(u => roleIDlist.Contains(u.Object_ID) && u.Object_Type == 1);//删除角色菜单权限
            var res = AuthRoleService.Delete(u => roleIDlist.Contains(u.Role_ID));
            // Only a negative count sets the failure message; zero deleted rows keeps the default
            // message, and res is returned either way.
            if (res < 0)
            {
                message = Model.Enum.Enum_Message.删除失败;
            }
            return APIResult.ResponseJson(true, message, status, new { result = res });
        }
        /// <summary>
        /// 根据角色ID获取角色详情
        /// </summary>
        /// <param name="Role_ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Role_Info(int Role_ID)
        {
            // Role_ID 0 sets the parameter message and leaves datenew unset here.
            if (Role_ID != 0)
            {
                var vAuthRole = VAuthRoleService.IQueryable(u => u.Role_ID == Role_ID).FirstOrDefault();//查询当前角色信息
                var menuList = MenuService.IQueryable(u => u.Is_Valid == true).ToList();//菜单项
                var authorizationList = AuthorizationService.IQueryable(t => t.Resource_Type == 1 && t.Object_ID == Role_ID).ToList();
                // The in-memory join keeps only grants whose Resource_ID matches a valid menu's
                // Menu_ID.
                var roleLists = menuList.Join(authorizationList, u => u.Menu_ID, t => t.Resource_ID, (u, t) => new
                {
                    Menu_ID = u.Menu_ID, 
                    Menu_Key = u.Menu_Key,
                    Menu_Key_Parent = u.Menu_Key_Parent
                }).Select(m => m).ToList();
                // User IDs linked to the role; only valid users among them are returned.
                var relation = AuthUserRelationService.IQueryable(t => t.Role_ID == Role_ID).Select(m => m.User_ID).ToList();
                var userLists = V_UserService.IQueryable(u => u.Is_Valid == true && relation.Contains(u.ID)).ToList();//查 询用户列表

                datenew = new { roleInfo = vAuthRole, roleList = roleLists, userList = userLists.Distinct().ToList() };
            }
            else
            {
                message = Model.Enum.Enum_Message.参数有误;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
