/*
 * Resolves the caller's user record, user-info view row and roles from the request's identity name
 * and session. The login is the identity name unless the session holds a non-empty
 * "CurrentLoginID", which then replaces it; GetOriUserInfo alone ignores that override. Roles
 * depend on "CurrentRoleID": 0 or absent gives every valid role the user holds through
 * Auth_User_Relation, any other id gives just that role. GetActingRoleMark builds on that role
 * list, and all queries go through one DbSession held per instance.
 */
using EMSPR.DALFactory;
using EMSPR.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace SPR.WebAPI
{
    public class GetCurrentUserInfo
    {
        /// <summary>
        /// Shared by every method, so GetAuthRoleOrg and the GetAuthUser call inside it query
        /// through the same session.
        /// </summary>
        private DbSession db = new DbSession();

        /// <summary>
        /// 返回当前用户信息
        /// </summary>
        /// <returns>当前用户信息</returns>
        public Auth_User GetAuthUser()
        {
            #region 定义LoginId

            string loginName = HttpContext.Current.User.Identity.Name;
            // A non-empty session value lets the request act as a login other than the
            // authenticated identity.
            if (HttpContext.Current.Session["CurrentLoginID"] != null && HttpContext.Current.Session["CurrentLoginID"] != "")
            {
                loginName = HttpContext.Current.Session["CurrentLoginID"].ToString();
            }

            #endregion 定义LoginId 
            return db.Auth_UserDAL.FindEntityByNoTracking(u => u.Login_ID == loginName);
        }

        /// <summary>
        /// 获取公司角色信息
        /// </summary>
        /// <returns>返回公司角色信息</returns>
        public List<Auth_Role> GetAuthRoleOrg()
        {
            #region 定义当前公司角色Id
            // 0 means no role chosen; a non-numeric session value makes Convert.ToInt32 throw a
            // FormatException.
            int roleId = 0;
            if (HttpContext.Current.Session["CurrentRoleID"]!=null && HttpContext.Current.Session["CurrentRoleID"] != "")
            {
                roleId = Convert.ToInt32(HttpContext.Current.Session["CurrentRoleID"]);
            }
            #endregion 定义当前公司角色Id

            // Loads all valid roles into memory first, and both branches below only filter this
            // list.
            List<Auth_Role> AuthRoleList = db.Auth_RoleDAL.IQueryable(u => u.Is_Valid).ToList();

            //判断角色Id ==0 默认为当前用户的角色
            if (roleId == 0)
            {
                Auth_User userInfo = GetAuthUser();
                List<int> RoleList = db.Auth_User_RelationDAL.IQueryable(t => t.User_ID == userInfo.ID).Select(t=>t.Role_ID).ToList();

                // Example: the user holds roles 3 and 7 and role 7 is invalid, so only role 3 is
                // returned.
                AuthRoleList = AuthRoleList.Where(u =>RoleList.Contains(u.Role_ID)  && u.Is_Valid).ToList();
            }
            else
            {
                // The chosen id is matched only against valid roles, so an unknown or invalid id
                // yields an empty list.
                AuthRoleList = AuthRoleList.Where(u => u.Role_ID == roleId).ToList();
            }
            return AuthRoleList;
        }

        /// <summary>
        /// The role mark named, where the current user acts in a role of that mark; else the
        /// current role's mark ("" without a role).
        /// </summary>
        public string GetActingRoleMark(string roleMark)
        {
            List<Auth_Role> roles = GetAuthRoleOrg();
            // The match ignores case, but the argument is returned as passed, so "Admin" comes
            // back even when the stored mark is "admin".
            if (roles.Any(u => string.Equals(u.Role_Mark, roleMark, StringComparison.OrdinalIgnoreCase))) return roleMark;
            // Otherwise the first role's mark in query order, with a null mark turned into "".
            return roles.Count > 0 ? roles[0].Role_Mark ?? "" : "";
        }

        public V_User_Info GetUserInfo()
        {
            #region 定义LoginId

            string loginName = HttpContext.Current.User.Identity.Name;
            if (HttpContext.Current.Session["CurrentLoginID"] != null && HttpContext.Current.Session["CurrentLoginID"] != "")
            {
                loginName = HttpContext.Current.Session["CurrentLoginID"].ToString();
            }

            #endregion 定义LoginId 
            return db.V_User_InfoDAL.FindEntityByNoTracking(u => u.Login_ID == loginName);
        }

        /// <summary>
        /// Uses the identity name only, so it returns the ticket's own login even while
        /// CurrentLoginID names another.
        /// </summary>
        public V_User_Info GetOriUserInfo()
        {
            #region 定义LoginId

            string loginName = HttpContext.Current.User.Identity.Name;

            #endregion 定义LoginId 
            return db.V_User_InfoDAL.FindEntityByNoTracking(u => u.Login_ID == loginName);
        }
    }
}
