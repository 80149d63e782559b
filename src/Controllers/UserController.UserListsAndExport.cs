/*
 * Serves user data for the controller: users who hold a given role mark, internal sales profiles
 * that an external login may open an account under for an agreement, and an Excel download of user
 * and role data. The first two return a JSON string built by APIResult.ResponseJson from the
 * shared message, status and datenew values. The export picks its SQL scope from the caller's
 * identity, runs two queries, writes both tables to one workbook through ExcelHelper, and streams
 * the saved file back as an attachment.
 */
using EMSPR.Model;
using EMSPR.IBLL;
using EMSPR.Common;
using SPR.WebAPI.Models;
using System;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Data;
using System.IO;

namespace SPR.WebAPI.Controllers
{
    public partial class UserController : BaseApiController
    {
        private MenuClass menuClass=new MenuClass();

        /// <summary>
        /// 根据角色获取用户列表
        /// </summary>
        /// <param name="roleMark">roleMark</param>
        /// <returns>返回用户列表</returns>
        [HttpGet]
        public string Get_UserListByRoleMark(string roleMark)
        {
            // Resolves in three steps: role IDs whose mark matches without regard to case, then
            // user IDs linked to those roles, then valid users among them. A user holding several
            // matching roles still appears once, because the last query filters the view rather
            // than joining. An unmatched mark yields an empty data list.
            var roleList = AuthRoleService.IQueryable(u => u.Role_Mark.ToLower() == (roleMark.ToLower())).Select(u => u.Role_ID).ToList();
            var userId = AuthUserRelationService.IQueryable(u => roleList.Contains(u.Role_ID)).Select(u => u.User_ID).ToList();
            var query = V_UserService.IQueryable(u => userId.Contains(u.ID) && u.Is_Valid == true);
            datenew = (new { data = query.ToList() });
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取对外销售信息开账户（Add_User/ExternalAdd）
        /// </summary>
        /// <param name="Main_Office_ID">Main_Office_ID</param>
        /// <param name="Ext_Login_ID">Ext_Login_ID</param>
        /// <param name="Agreement_No">Agreement_No</param>
        /// <returns>返回销售范围和用户类型列表</returns>
        [HttpGet]
        public string Get_ExternalSalesList(string Main_Office_ID, string Ext_Login_ID, string Agreement_No)
        {
            // Returns internal profiles that share the external login's main office. An agreement
            // with an empty Multi_Sales_Type or Multi_Sales_Sub_Type accepts every type. Otherwise
            // the profile's code must occur as a substring of that list (charindex). The sub-type
            // check also passes a profile with no sub type and sales type '0001' when the
            // agreement's org2 is '00010003'.
            string sqlList = @"select b.* from auth_external_user_profile a left join auth_internal_user_profile b on a.main_office_id=b.main_office_id 
                 where  a.main_office_id=@Main_Office_ID and a.login_id=@Ext_Login_ID
                 and exists(
                 select Multi_Sales_Type from Base_Agreement where Agreement_NO = @Agreement_No 
                 and((len(Multi_Sales_Type) > 0 and charindex(b.Sales_Type, Multi_Sales_Type) > 0) or isnull(Multi_Sales_Type, '') = '')) 
                 and exists(
                 select Multi_Sales_Sub_Type from Base_Agreement where Agreement_NO = @Agreement_No
                 and ((len(Multi_Sales_Sub_Type)> 0 and charindex(b.Sales_Sub_Type, Multi_Sales_Sub_Type)> 0) 
                 or ((len(isnull(b.sales_sub_type,''))=0 and b.sales_type='0001') and base_agreement.org2='00010003')
                 or isnull(Multi_Sales_Sub_Type,'')= '')) 
                 ";

            List<SqlParameter> paras = new List<SqlParameter>();
            // A null argument is sent as an empty string, so each parameter carries a value, and a
            // missing argument then matches no rows.
            paras.Add(new SqlParameter("@Main_Office_ID", Main_Office_ID ?? string.Empty));
            paras.Add(new SqlParameter("@Ext_Login_ID", Ext_Login_ID ?? string.Empty));
            paras.Add(new SqlParameter("@Agreement_No", Agreement_No ?? string.Empty));

            var query = pc.ExecuteDataTable(sqlList, paras.ToArray());
            datenew = (new { data = query});
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 输出用户信息到EXCEL
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage Post_UserInfoExcelOutput(dynamic obj)
        {
            string sqlCmd_UserInfo, sqlCmd_RoleInfo;
            List<SqlParameter> paras = new List<SqlParameter>();

            // A positive auth-user ID takes the CSR branch, limited to one Org1/Org2 pair. Any
            // other ID exports every row of both views with no parameters.
            if (currentUserInfo.GetAuthUser().ID > 0)//CSR用户
            {
                var roleInfo = currentUserInfo.GetAuthRoleOrg();
                // Only the first role-org entry sets the scope, so the user must have at least
                // one.
                string CSROrg1 = roleInfo[0].Org1;
                string CSROrg2 = roleInfo[0].Org2;
                //CSR 用户内/外权限基本信息
                sqlCmd_UserInfo = "SELECT LOGIN_ID,GID,USER_TYPE,Vbez_Info as VBEZ,IS_VALID,USER_NAME_CN,OFFICE_NAME,EMAIL,ORG1_NAME,ORG2_NAME FROM V_EXPORT_USER where Org1=@Org1 and Org2 = @Org2";
                //CSR 角色权限信息
                sqlCmd_RoleInfo = "SELECT LOGIN_ID,ROLE_NAME,ORG1_NAME,ORG2_NAME FROM V_EXPORT_USER_ROLE where Org1 = @Org1 and Org2 = @Org2";

                paras.Add(new SqlParameter("@Org1", CSROrg1));
                paras.Add(new SqlParameter("@Org2", CSROrg2));
            }
            else
            {
                //全部负责人账户的基本信息
                sqlCmd_UserInfo = "SELECT * FROM V_EXPORT_USER";
                //全部负责人账户角色权限信息
                sqlCmd_RoleInfo = "SELECT * FROM V_EXPORT_USER_ROLE";
            }

            var result_UserInfo = pc.ExecuteDataTable(sqlCmd_UserInfo,paras.ToArray());
            var result_RoleInfo = pc.ExecuteDataTable(sqlCmd_RoleInfo,paras.ToArray());

            DataSet inDataSet = new DataSet();
            inDataSet.Tables.Add(result_UserInfo);
            inDataSet.Tables.Add(result_RoleInfo);

            // The timestamped name is both the workbook name and the download file name.
            string tabName = "User_Info_" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            // Sheet names follow table order: user info goes on the first sheet, roles on the
            // second.
            List<string> sheetNames = new List<string>();
            sheetNames.Add("BasicInfo");
            sheetNames.Add("RoleInfo");

            string exLocalPath = new ExcelHelper().ExportExport(tabName, inDataSet, sheetNames);

            // The opened stream becomes the response body, so the file is read as the response is
            // sent.
            System.IO.FileStream fs = new System.IO.FileStream(exLocalPath, System.IO.FileMode.Open);

            HttpResponseMessage result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new StreamContent(fs);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = tabName
            };

            return result;
        }
    }
}
