/*
 * Saves roles with their user and menu links, lists menus, and builds the current caller's menu
 * tree. Post_RoleSave writes the role, its user relations and its menu authorizations inside one
 * transaction, tagging each authorization with Object_Type 1 and Resource_Type 1. Get_UserMenuInfo
 * reads those same rows back to decide which valid menus a caller's roles unlock. Non-admin
 * callers then lose two menu keys unless the base_keyaccount table lists their login, which the
 * two private helpers check. Both menu endpoints pass the filtered list to menuClass.ToMenuJson.
 */
using EMSPR.Common;
using EMSPR.Model;
using EMSPR.Model.Enum;
using EMSPR.IBLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    using Models;
    public partial class UserController : BaseApiController
    {
        [HttpPost]
        public string Post_RoleSave(dynamic authRole)
        {
       
            TransactionOptions transactionOption = new TransactionOptions();
            transactionOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            // Zero hours, 4 minutes and 60 seconds give the whole scope a five-minute timeout.
            transactionOption.Timeout = new TimeSpan(0, 4, 60);
            using (TransactionScope tran = new TransactionScope(TransactionScopeOption.Required, transactionOption))
            {
                try
                {
                    Auth_User users = currentUserInfo.GetAuthUser();//获取当前用户
                    Auth_Role role = JsonConvert.DeserializeObject<Auth_Role>(authRole.RoleInfo.ToString());
                    // A null mark is stored as an empty string, and Get_UserMenuInfo calls ToLower
                    // on Role_Mark when it looks for admin roles.
                    if(role.Role_Mark==null)
                    {
                        role.Role_Mark = "";
                    }
                    List<Auth_Authorization> menulist = JsonConvert.DeserializeObject<List<Auth_Authorization>>(authRole.RoleMenus.ToString());//菜单
                    List<Auth_User_Relation> userlist = JsonConvert.DeserializeObject<List<Auth_User_Relation>>(authRole.RoleUsers.ToString());//用户
                    Auth_Role role_db = AuthRoleService.FindEntityByNoTracking(u => u.Role_ID == role.Role_ID);//是否存在
                    // A Role_ID of 0, or one not found in the table, takes the insert path. Any
                    // existing ID is treated as an edit.
                    if (role_db == null || role_db.Role_ID == 0)//新增
                    {
                        // A null Role_Name throws here and ends in the catch below as a failed
                        // operation. The validation returns leave the scope without Complete, so
                        // nothing is written.
                        if (string.IsNullOrEmpty(role.Role_Name.Trim()))
                        {
                            message = Enum_Message.角色名称不能为空;
                            return APIResult.ResponseJson(true, message, status, datenew);
                        }
                        if (AuthRoleService.FindEntityByNoTracking(u => u.Role_Name == role.Role_Name) != null)
                        {
                            message = Enum_Message.角色名称已存在;
                            return APIResult.ResponseJson(true, message, status, datenew);
                        }
                        role.Create_By = users.ID;
                        role.Create_On = DateTime.Now;
                        role.Update_By = users.ID;
                        role.Update_On = DateTime.Now;
                        // The user relations and authorizations below take role.Role_ID after this
                        // insert, so they depend on the insert filling in the new ID.
                        AuthRoleService.Insert(role);
                        userlist.ForEach(u => { u.Role_ID = role.Role_ID;});
                        AuthUserRelationService.Insert(userlist);
                        menulist.ForEach(u => { u.Object_ID = role.Role_ID;u.Object_Type =1;u.Resource_Type =1;});
                        AuthorizationService.Insert(menulist);
                    }
                    else
                    {//修改
                        // Relations are not saved through the role. They are rebuilt below by
                        // deleting every relation row for the role and inserting the posted list,
                        // so an empty list removes all of its users.
                        role.Auth_User_Relation = null;
                        role.Update_By = users.ID;
                        role.Update_On = DateTime.Now;
                        AuthRoleService.Update(role);
                        AuthUserRelationService.Delete(u => u.Role_ID == role.Role_ID);
                        userlist.ForEach(u => { u.Role_ID = role.Role_ID; });
                        AuthUserRelationService.Insert(userlist);
                        menulist.ForEach(u => { u.Object_ID = role.Role_ID; u.Object_Type = 1; u.Resource_Type = 1; });
                        // Only this role's menu authorizations (Object_Type 1) are removed before
                        // the posted list is inserted. Rows of other object types are kept.
                        AuthorizationService.Delete(u => u.Object_ID == role.Role_ID && u.Object_Type == 1);
                        AuthorizationService.Insert(menulist);
                    }
                    // Complete is reached only when every step has succeeded. After an exception
                    // the scope ends uncompleted, and all inserts, updates and deletes roll back.
                    tran.Complete();
                }
                catch (Exception ex)
                {
                    EMSPR.Common.LogHelper.WriteLog("RoleSave:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" +
                ex.StackTrace);
                    // The failure goes out through the shared message and status fields, which the
                    // return below sends instead of throwing.
                    message = Enum_Message.操作失败;
                    status = Enum_HttpStatus.ExpectationFailed;
                }
                finally
                {
                    tran.Dispose();
                }


            }
            return APIResult.ResponseJson(true, message, status, datenew);

        }
        [HttpGet]
        public string Get_AllMemus(string Is_Valid)
        {
            List<Auth_Menu> list = new List<Auth_Menu>();
            // A value of '1' gives valid menus and '0' gives invalid ones. Any other value,
            // including null, gives all menus, and each list is ordered by Sort.
            if(Is_Valid=="1")
            {
                list = MenuService.IQueryable(u => u.Is_Valid==true).OrderBy(u => u.Sort).ToList();
            }
            else if (Is_Valid == "0")
            {
                list = MenuService.IQueryable(u => u.Is_Valid == false).OrderBy(u => u.Sort).ToList();
            }
            else{
                list = MenuService.IQueryable().OrderBy(u => u.Sort).ToList();
            }
            return menuClass.ToMenuJson(list, null);
        }
        [HttpGet]
        public string Get_UserMenuInfo()
        {

            List<Auth_Menu> list = new List<Auth_Menu>();
            list = MenuService.IQueryable(u => u.Is_Valid == true).ToList();

            // A caller with a non-positive ID keeps every valid menu. Otherwise only menus
            // authorized to at least one of the caller's roles remain.
            if(currentUserInfo.GetAuthUser().ID > 0)
            {
                List<Auth_Role> rolelist = currentUserInfo.GetAuthRoleOrg();
                List<int> roleList = rolelist.Select(u => u.Role_ID).ToList();
                // These filters match what Post_RoleSave writes for menu authorizations, with
                // Resource_ID holding the menu ID.
                List<int> menulist = AuthorizationService.IQueryable(u => roleList.Contains(u.Object_ID) && u.Object_Type == 1 && u.Resource_Type == 1).Select(u => u.Resource_ID).Distinct().ToList();
                list = list.Where(u => menulist.Contains(u.Menu_ID)).ToList();
                //验证vip信息
                if (rolelist.Where(u => u.Role_Mark.ToLower() == "admin").ToList().Count <= 0)
                {
                    // A caller with no role marked admin (case-insensitive) loses MENU_002012
                    // unless they are a key-account offer salesperson. They also lose MENU_003011
                    // unless they are an order salesperson.
                    bool is_systemkaccount = CheckKeyAccountOffer(currentUserInfo.GetUserInfo().Login_ID);
                    bool is_systemkaccount2 = CheckKeyAccountOrder(currentUserInfo.GetUserInfo().Login_ID);
                    if (!is_systemkaccount)
                    {
                        list = list.Where(u => u.Menu_Key != "MENU_002012").ToList();
                    }
                    if (!is_systemkaccount2)
                    {
                        list = list.Where(u => u.Menu_Key != "MENU_003011").ToList();
                    }
                }
            }
            return menuClass.ToMenuJson(list, null);
        }

        //是否是报价 vip
        private bool CheckKeyAccountOffer(string login_id)
        {
            // Single quotes are doubled so the login stays inside the SQL literal, and null
            // becomes an empty string. The login must equal offersales exactly.
            string sql = string.Format("select count(*) from base_keyaccount where offersales='{0}'", (login_id ?? "").Replace("'", "''"));
            // Any count above zero means at least one key account names this login.
            if (int.Parse(pc.ExecuteScalar(sql)) <= 0)
            {
                return false;
            }
            return true;
        }
        //是否是订单 vip
        private bool CheckKeyAccountOrder(string login_id)
        {
            // Unlike the offer check, this is a substring match: the login only has to appear
            // somewhere inside ordersales.
            string sql = string.Format("select count(*) from base_keyaccount where ordersales like '%{0}%'", (login_id ?? "").Replace("'", "''"));
            if (int.Parse(pc.ExecuteScalar(sql)) <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
