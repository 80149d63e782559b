/*
 * Controller actions that return, as JSON, the users or roles the caller may see, limited by the
 * Org1 and Org2 values of the caller's own role assignments. The two user actions first build a
 * list of role IDs. They then turn it into the IDs of users linked to those roles through the
 * user-role relation table, and load the valid user rows for those IDs. Admins, and callers whose
 * user ID is negative, also receive every positive-ID user that has no role relation at all. The
 * role action limits valid roles by the same organisations and shapes its output by a type flag.
 */
namespace SPR.WebAPI.Controllers
{
    using EMSPR.Model;
    using SPR.WebAPI.Models;
    using System.Collections.Generic;
    using System.Linq;

    public partial class UserController : BaseApiController
    {
        /// <summary>
        /// 获取有效的用户
        /// </summary>
        [System.Web.Http.HttpGet]
        public string Get_ValidUsers(int Role_ID)
        {
            // roleList stays empty unless a branch below fills it, and an empty list means the
            // relation step yields no users.
            List<int> roleList = new List<int>();
            Auth_User user = currentUserInfo.GetAuthUser();
            if (Role_ID == 0)
            {
                // Callers with a positive ID are limited to roles in their organisations, while an
                // ID of zero or below sees every role here.
                if (user.ID > 0)
                {
                    var roles = currentUserInfo.GetAuthRoleOrg();
                    // Org1 and Org2 are matched separately, not as pairs: with assignments (A,X)
                    // and (B,Y), a role at (A,Y) also qualifies.
                    var org1 = roles.Select(u => u.Org1).Distinct().ToList();
                    var org2 = roles.Select(u => u.Org2).Distinct().ToList();

                    roleList = AuthRoleService.IQueryable(u => org2.Contains(u.Org2) && org1.Contains(u.Org1)).Select(u => u.Role_ID).ToList();
                }
                else
                {
                    roleList = AuthRoleService.IQueryable().Select(u => u.Role_ID).ToList();
                }
            }
            else
            {
                // If the requested role does not exist, inScope is false and roleList stays empty.
                var userRole = AuthRoleService.FindEntityByNoTracking(u => u.Role_ID == Role_ID);
                bool inScope = userRole != null;
                // A positive-ID caller may only query a role whose organisation lies within their
                // own; for other callers the role's existence alone decides.
                if (user.ID > 0 && userRole != null)
                {
                    var roles = currentUserInfo.GetAuthRoleOrg();
                    var org1 = roles.Select(u => u.Org1).Distinct().ToList();
                    var org2 = roles.Select(u => u.Org2).Distinct().ToList();
                    inScope = org2.Contains(userRole.Org2) && org1.Contains(userRole.Org1);
                }
                if (inScope)
                {
                    // Collects every role sharing the requested role's Org1 and Org2, the
                    // requested role included.
                    roleList = AuthRoleService.IQueryable(u => u.Org1 == userRole.Org1 && u.Org2 == userRole.Org2).Select(u => u.Role_ID).ToList();
                }
            }

            // Users with a positive ID that appear in no user-role relation; the rows are read
            // into memory first and the relation check then runs row by row.
            List<V_User_Info> list = V_UserService.IQueryable(u => u.ID > 0)
                .ToList()
                .Where(u => !AuthUserRelationService.IQueryable().Select(m => m.User_ID).Contains(u.ID))
                .ToList();

            // A user linked to several roles in roleList appears once per link, but the Contains
            // filter on the next query still yields each user once.
            List<int> relation = AuthUserRelationService.IQueryable(t => roleList.Contains(t.Role_ID)).Select(m => m.User_ID).ToList();

            List<V_User_Info> dataList = V_UserService.IQueryable(u => u.Is_Valid == true && relation.Contains(u.ID)).Distinct().ToList();
            // Role_Mark is lowercased before the comparison, so "Admin" and "ADMIN" both count.
            // The appended users have no relation rows, so none of them is already in dataList.
            if (currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList().Count > 0 || user.ID < 0)
            {
                dataList.AddRange(list.ToList());
            }

            // Only these fields are exposed, and the response nests them under data.data.
            var selectdata = dataList.Select(u => new { u.ID, u.Login_ID, u.User_Type, u.UserType_Name, u.User_Name_CN, u.Company_Name, u.Customer_NO, u.Email, u.Main_Office_ID, u.Main_Office_Name, u.Is_Valid, u.User_Name_EN }).ToList();
            datenew = new { data = new { data = selectdata } };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取有效的用户,不包含销售
        /// </summary>
        [System.Web.Http.HttpGet]
        public string Get_ValidUsersNew(int Role_ID)
        {
            // Works like Get_ValidUsers, except that roles whose Role_Mark lowercases to "sales"
            // are left out when Role_ID is 0.
            List<int> roleList = new List<int>();
            Auth_User user = currentUserInfo.GetAuthUser();
            if (Role_ID == 0)
            {
                if (user.ID > 0)
                {
                    var roles = currentUserInfo.GetAuthRoleOrg();
                    var org1 = roles.Select(u => u.Org1).Distinct().ToList();
                    var org2 = roles.Select(u => u.Org2).Distinct().ToList();

                    roleList = AuthRoleService.IQueryable(u => org2.Contains(u.Org2) && org1.Contains(u.Org1) && u.Role_Mark.ToLower() != "sales").Select(u => u.Role_ID).ToList();
                }
                else
                {
                    roleList = AuthRoleService.IQueryable(u => u.Role_Mark.ToLower() != "sales").Select(u => u.Role_ID).ToList();
                }
            }
            else
            {
                // This branch applies no sales exclusion, so asking for a sales role returns its
                // organisation's roles, sales ones included.
                var userRole = AuthRoleService.FindEntityByNoTracking(u => u.Role_ID == Role_ID);
                bool inScope = userRole != null;
                if (user.ID > 0 && userRole != null)
                {
                    var roles = currentUserInfo.GetAuthRoleOrg();
                    var org1 = roles.Select(u => u.Org1).Distinct().ToList();
                    var org2 = roles.Select(u => u.Org2).Distinct().ToList();
                    inScope = org2.Contains(userRole.Org2) && org1.Contains(userRole.Org1);
                }
                if (inScope)
                {
                    roleList = AuthRoleService.IQueryable(u => u.Org1 == userRole.Org1 && u.Org2 == userRole.Org2).Select(u => u.Role_ID).ToList();
                }
            }

            List<V_User_Info> list = V_UserService.IQueryable(u => u.ID > 0)
                .ToList()
                .Where(u => !AuthUserRelationService.IQueryable().Select(m => m.User_ID).Contains(u.ID))
                .ToList();

            List<int> relation = AuthUserRelationService.IQueryable(t => roleList.Contains(t.Role_ID)).Select(m => m.User_ID).ToList();

            List<V_User_Info> dataList = V_UserService.IQueryable(u => u.Is_Valid == true && relation.Contains(u.ID)).Distinct().ToList();
            if (currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList().Count > 0 || user.ID < 0)
            {
                dataList.AddRange(list.ToList());
            }

            var selectdata = dataList.Select(u => new { u.ID, u.Login_ID, u.User_Type, u.UserType_Name, u.User_Name_CN, u.Company_Name, u.Customer_NO, u.Email, u.Main_Office_ID, u.Main_Office_Name, u.Is_Valid, u.User_Name_EN }).ToList();
            datenew = new { data = new { data = selectdata } };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取当前用户的角色列表
        /// </summary>
        [System.Web.Http.HttpGet]
        public string Get_CurrentUserRoleList(string type)
        {
            // The query stays deferred, so the organisation filter below is added before any rows
            // are read.
            var data = VAuthRoleService.IQueryable(u => u.Is_Valid);

            if (currentUserInfo.GetAuthUser().ID > 0)
            {
                var roles = currentUserInfo.GetAuthRoleOrg();
                var org1 = roles.Select(u => u.Org1).Distinct().ToList();
                var org2 = roles.Select(u => u.Org2).Distinct().ToList();
                // Org1 and Org2 are tested separately here as well, and callers with a
                // non-positive ID see every valid role.
                data = data.Where(u => org2.Contains(u.Org2) && org1.Contains(u.Org1));
            }

            if (type == "1")//角色编码
            {
                // Role_Name fills both name_cn and name_en; any other type value, null included,
                // returns the full role rows.
                datenew = new { data = data.Select(u => new { code = u.Role_ID, name_cn = u.Role_Name, name_en = u.Role_Name }).ToList() };
            }
            else
            {
                datenew = new { data = data.ToList() };
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
