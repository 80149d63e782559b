/*
 * Saves a user posted as a dynamic payload with UserInfo, UserRalate and UserVbezs members, all
 * inside one transaction scope. The method deserializes the user row, an internal or external
 * profile chosen by User_Type, the role relations and the VBEZ entries. It then picks one of three
 * paths by comparing the posted ID with the rows found by ID and by Login_ID: add roles to an
 * existing login, create a new user, or update an existing one. Each early return leaves the scope
 * without Complete, so writes made before it roll back, and the message, status and datenew
 * members carry the outcome into the JSON response.
 */
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Transactions;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.Model;
using EMSPR.Model.Enum;

namespace SPR.WebAPI.Controllers
{
    public partial class UserController : BaseApiController
    {
        #region 保存用户信息
        /// <summary>
        /// 保存用户信息
        /// </summary>
        /// <param name="authUser">保存的用户信息</param>
        /// <returns>返回IsSuccess：保存成功/失败 ，Message：保存成功/失败提示信息</returns>
        [HttpPost]
        public string Post_UserSave(dynamic authUser)
        {
            // ReadCommitted isolation with a 60-second timeout; Required joins an ambient
            // transaction if one already exists.
            TransactionOptions options = new TransactionOptions();
            options.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            options.Timeout = new TimeSpan(0, 0, 60);
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, options))
            {
                try
                {
                    // The caller's ID stamps Create_By and Update_By on every row inserted or
                    // updated below.
                    Auth_User loginUser = currentUserInfo.GetAuthUser();
                    // UserInfo is deserialized both as Auth_User and, below, as a profile type, so
                    // one JSON object must carry the user fields and the profile fields together.
                    Auth_User au = JsonConvert.DeserializeObject<Auth_User>(authUser.UserInfo.ToString());
                    string userType = au.User_Type;
                    // Both profiles start as empty objects; only the one matching User_Type is
                    // replaced from the payload.
                    Auth_Internal_User_Profile interUser = new Auth_Internal_User_Profile();                //内部用户
                    Auth_External_User_Profile exterUser = new Auth_External_User_Profile();                //外部用户
                    List<Auth_User_Relation> roleList = JsonConvert.DeserializeObject<List<Auth_User_Relation>>(authUser.UserRalate.ToString());
                    List<Base_VBEZ> vbezList = JsonConvert.DeserializeObject<List<Base_VBEZ>>(authUser.UserVbezs.ToString());
                    // Only the string "1" selects the internal profile; any other value, including
                    // null, takes the external branch.
                    if (userType == "1")
                    {
                        interUser = JsonConvert.DeserializeObject<Auth_Internal_User_Profile>(authUser.UserInfo.ToString());
                    }
                    else
                    {
                        exterUser = JsonConvert.DeserializeObject<Auth_External_User_Profile>(authUser.UserInfo.ToString());
                        if (exterUser.ExternalType == "1")
                        {
                            var customer = exterUser.Customer_NO;
                            var sub_customer = exterUser.Sub_Customer_Name;
                            var sub_office = exterUser.Main_Office_ID;
                            // Rejects the save when another profile has the same Customer_NO and
                            // Sub_Customer_Name but a different Main_Office_ID. For example,
                            // posting C1/S with office 5 while a row C1/S/office 7 exists returns
                            // errorMessage109.
                            if (AuthExternalUserProfileService.FindEntityByNoTracking(u => u.Customer_NO == customer && u.Sub_Customer_Name == sub_customer && u.Main_Office_ID != sub_office) != null)
                            {
                                message = Enum_Message.errorMessage109;
                                return APIResult.ResponseJson(true, message, status, datenew);
                            }
                        }
                    }
                    // au2 confirms the posted ID exists, and userData finds the owner of the
                    // login; together with au.ID they choose the branch.
                    Auth_User au2 = UserService.FindEntityByNoTracking(u => u.ID == au.ID);
                    Auth_User userData = UserService.FindEntityByNoTracking(u => u.Login_ID == au.Login_ID);
                    int result = 0;
                    // With ID 0 and an existing login, only roles are merged: the user row and
                    // profile stay untouched, and result is forced to 1 so the scope commits.
                    if (userData != null && au.ID == 0)                                                         //编辑的Login_ID已存在，则更新没有绑定过的角色
                    {
                        // Posted roles are deleted and reinserted, so other roles survive.
                        // Existing roles 2,5 with posted 5,7 end as 2,5,7 with no duplicate 5.
                        List<int> roleIdList = roleList.Select(u => u.Role_ID).ToList();
                        AuthUserRelationService.Delete(u => u.User_ID == userData.ID && roleIdList.Contains(u.Role_ID));
                        roleList.ForEach(u =>
                        {
                            u.User_ID = userData.ID;
                        });
                        AuthUserRelationService.Insert(roleList);
                        result = 1;
                    }
                    else if (userData == null && au.ID == 0)                                                    //编辑的Login_ID不存在，则新增，插入角色
                    {
                        au.Create_By = loginUser.ID;
                        au.Create_On = DateTime.Now;
                        au.Update_On = DateTime.Now;
                        au.Update_By = loginUser.ID;
                        // The insert result becomes the commit flag checked at the end; au.ID is
                        // read later when the role rows are linked.
                        result = UserService.Insert(au);
                        if (userType == "1")
                        {
                            interUser.Create_By = loginUser.ID;
                            interUser.Create_On = DateTime.Now;
                            interUser.Update_On = DateTime.Now;
                            interUser.Update_By = loginUser.ID;
                            AuthInternalUserProfileService.Insert(interUser);
                            List<string> vbez = vbezList.Select(u=>u.VBEZ_Info).ToList();
                            // Any posted VBEZ_Info already held by a different Login_ID aborts the
                            // save. The conflicting values are returned comma-joined in datenew,
                            // and the user and profile inserts above are never committed.
                            IQueryable<string> systemLinVbez = VbezService.IQueryable(u=>vbez.Contains(u.VBEZ_Info)&&u.Login_ID!=au.Login_ID).Select(u=>u.VBEZ_Info).AsNoTracking();
                            if (systemLinVbez.Any())
                            {
                                datenew = new { vbezList = String.Join(",", systemLinVbez.ToArray()) };
                                message = Enum_Message.errorMessage072;
                                return APIResult.ResponseJson(true, message, status, datenew);
                            }
                            VbezService.Insert(vbezList);
                        }
                        else
                        {
                            exterUser.Create_By = loginUser.ID;
                            exterUser.Create_On = DateTime.Now;
                            exterUser.Update_On = DateTime.Now;
                            exterUser.Update_By = loginUser.ID;
                            // An external user needs either a sold-to row with its customer number
                            // or a non-empty PAB_NO; lacking both returns errorMessage103.
                            if (BaseSoldToService.FindEntityByNoTracking(u => u.Cusomer_NO == exterUser.Customer_NO) == null && string.IsNullOrEmpty(exterUser.PAB_NO))
                            {
                                message = Enum_Message.errorMessage103;
                                return APIResult.ResponseJson(true, message, status, datenew);
                            }
                            else
                                AuthExternalUserProfileService.Insert(exterUser);
                        }
                        roleList.ForEach(u =>
                        {
                            u.User_ID = au.ID;
                        });
                        AuthUserRelationService.Insert(roleList);
                    }
                    else if (userData != null && au2 != null && userData.ID == au.ID)                                                    //编辑的Login_ID已存在，则更新User表和角色
                    {
                        au.Update_On = DateTime.Now;
                        au.Update_By = loginUser.ID;
                        // The navigation collection is cleared before the update; relations are
                        // rewritten from roleList further down instead.
                        au.Auth_User_Relation = null;
                        result = UserService.Update(au);
                        if (userType == "1")
                        {
                            // The profile is matched by Login_ID, not by the posted ID. A missing
                            // profile gives 0 and is inserted, otherwise the found row is updated.
                            interUser.ID = AuthInternalUserProfileService.FindEntityByNoTracking(u => u.Login_ID == au.Login_ID) == null ? 0 :
                                                         AuthInternalUserProfileService.FindEntityByNoTracking(u => u.Login_ID == au.Login_ID).ID;
                            if (interUser.ID == 0)
                            {
                                AuthInternalUserProfileService.Insert(interUser);
                            }
                            else
                            {
                                AuthInternalUserProfileService.Update(interUser);
                            }
                            List<string> vbez = vbezList.Select(u=>u.VBEZ_Info).ToList();
                            IQueryable<string> systemLinVbez = VbezService.IQueryable(u => vbez.Contains(u.VBEZ_Info) && u.Login_ID != au.Login_ID).Select(u => u.VBEZ_Info).AsNoTracking();
                            if (systemLinVbez.Any())
                            {
                                datenew = new { vbezList = String.Join(",", systemLinVbez.ToArray()) };
                                message = Enum_Message.errorMessage072;
                                return APIResult.ResponseJson(true, message, status, datenew);
                            }
                            // The login's VBEZ rows are replaced wholesale, and only after the
                            // conflict check has passed.
                            VbezService.Delete(u => u.Login_ID == au.Login_ID);
                            VbezService.Insert(vbezList);
                        }
                        else
                        {
                            exterUser.ID = AuthExternalUserProfileService.FindEntityByNoTracking(u => u.Login_ID == au.Login_ID) == null ? 0 :
                                AuthExternalUserProfileService.FindEntityByNoTracking(u => u.Login_ID == au.Login_ID).ID;
                            if (exterUser.ID == 0)
                            {
                                AuthExternalUserProfileService.Insert(exterUser);
                            }
                            else
                            {
                                AuthExternalUserProfileService.Update(exterUser);
                            }
                        }
                        // All of the user's roles are removed before the posted list is inserted,
                        // so roles missing from the payload are dropped.
                        AuthUserRelationService.Delete(u => u.User_ID == au.ID);
                        roleList.ForEach(u =>
                        {
                            u.User_ID = au.ID;
                        });
                        AuthUserRelationService.Insert(roleList);
                    }
                    else
                    {
                        message = Enum_Message.errorMessage008;
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                    // Only a positive result completes the transaction. A zero result reports
                    // errorMessage013 and lets every write in the scope roll back.
                    if (result > 0)
                    {
                        ts.Complete();
                        status = Enum_HttpStatus.OK;
                        message = Enum_Message.successMessage012;
                    }
                    else
                    {
                        status = Enum_HttpStatus.OK;
                        message = Enum_Message.errorMessage013;
                    }
                }
                catch (Exception ex)
                {
                    // The log line holds the time, exception text, source and stack. Status keeps
                    // whatever value it had, and the scope is not completed.
                    LogHelper.WriteLog("UserSave:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                    message = Enum_Message.errorMessage000;
                }
                finally
                {
                    // Disposing commits only if Complete ran earlier; otherwise all work in the
                    // scope is rolled back, including on the early returns.
                    ts.Dispose();
                }
            }
            // The response is built after the scope closes from the message, status and datenew
            // values set above.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
