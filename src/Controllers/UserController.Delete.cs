/*
 * Deletes users named by a comma-separated list of login IDs: it finds their numeric IDs, removes
 * role links, external and internal profiles and Vbez records, then the user rows, and returns the
 * delete count as JSON.
 */
using EMSPR.Model;
using SPR.WebAPI.Models;
using EMSPR.IBLL;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using EMSPR.Model.Enum;

namespace SPR.WebAPI.Controllers
{
    public partial class UserController : BaseApiController
    {
        /// <summary>
        /// 删除员工
        /// </summary>
        [HttpPost]
        public string Post_User_Del(string userIDs)
        {
            var userList = userIDs.Split(',').ToList();
            // Numeric IDs must be read before the user rows are deleted, because role links are
            // matched on User_ID, not on login ID.
            var idList = UserService.IQueryable(u => userList.Contains(u.Login_ID)).Select(u => u.ID).ToList();
            if (idList.Where(u => u < 0).ToList().Count > 0)
            {
                message = Enum_Message.notFound;
            }
            else
            {
                // Dependent records go before the users themselves.
                AuthUserRelationService.Delete(u => idList.Contains(u.User_ID));
                AuthExternalUserProfileService.Delete(u => userList.Contains(u.Login_ID));
                AuthInternalUserProfileService.Delete(u => userList.Contains(u.Login_ID));
                VbezService.Delete(u => userList.Contains(u.Login_ID));

                var delNum = UserService.Delete(u => userList.Contains(u.Login_ID));
                // A negative count marks failure; otherwise message keeps its prior value.
                if (delNum < 0) message = Enum_Message.failure;
                datenew = new { i = delNum };
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
