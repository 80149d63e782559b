/*
 * Declares the part of the user API controller that holds the business-layer service interfaces it
 * works with, each exposed as a public settable property so an instance can be supplied from
 * outside; this part adds no actions or logic of its own.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using System.Net.Http;
using System.Web.Http;


namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 用户
    /// </summary>
    public partial class UserController : BaseApiController
    {

        /// <summary>
        /// Nothing in this declaration assigns these properties, so each stays null until it is set
        /// from outside the class.
        /// </summary>
        public IAuth_UserService UserService { get; set; }
        public IV_User_InfoService V_UserService { get; set; }
        public IAuth_External_User_ProfileService AuthExternalUserProfileService { get; set; }
        public IAuth_Internal_User_ProfileService AuthInternalUserProfileService { get; set; }
        public IAuth_User_RelationService AuthUserRelationService { get; set; }
        public IAuth_RoleService AuthRoleService { get; set; }
        public IV_Auth_RoleService VAuthRoleService { get; set; }
        public IAuth_AuthorizationService AuthorizationService { get; set; }
        public IAuth_MenuService MenuService { get; set; }       
        public IBase_VBEZService VbezService { get; set; }
        public IBase_Sold_ToService BaseSoldToService { get; set; }

    }
}
