/*
 * Counts the orders in V_PabOrder_Info that have one of several statuses or a positive Ship_Batch,
 * and returns the number as JSON. Admin-role users and users with a negative ID get the count over
 * all PAB numbers, while everyone else gets only their own PAB_NO.
 */
using CsvHelper;
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using Spire.Xls;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Mvc;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        #region PAB显示主页面数据

        /// <summary>
        /// 获取tasknumber数量
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_PabOrderTaskNumberForPab()
        {
            V_User_Info userinfo = currentUserInfo.GetUserInfo();
            // Role_Mark is lower-cased first, so "Admin" and "ADMIN" also count as admin.
            List<Auth_Role> authlist = currentUserInfo.GetAuthRoleOrg().Where(u =>u.Role_Mark.ToLower()=="admin").ToList();
            List<SqlParameter> parms = new List<SqlParameter>();
            string Strsql = " select count(1) from V_PabOrder_Info where PAB_NO=@PAB_NO and (status in (0,2,9,5,6) or Ship_Batch>0) ";
            // The unfiltered query has no @PAB_NO placeholder, so parms must stay empty on this
            // branch.
            if (authlist.Count > 0 || userinfo.ID < 0)
            {
                Strsql = " select count(1) from V_PabOrder_Info  where 1=1 and (status in (0,2,9,5,6) or Ship_Batch>0)  ";
            }
            else
            {
                // The parameter is added only here, paired with the filtered default query.
                parms.Add(new SqlParameter("@PAB_NO", userinfo.PAB_NO));
            }
            int count= Convert.ToInt32(pc.ExecuteScalar(Strsql, parms.ToArray()));
            var datenew = new { taskNumber=count};
            // The count is wrapped as { taskNumber = n } in the response payload.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion 
    }
}
