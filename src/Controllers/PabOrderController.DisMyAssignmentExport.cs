/*
 * Builds a query over V_PabOrder_Info from a posted filter object, runs it, writes the rows to an
 * .xlsx file through ExcelHelper and returns that file as a download. Admins and users with a
 * negative ID get rows with status 1, 3 or 4. Other users get the scope clause from
 * DisAssignmentSQL. Each optional filter appends a parameterized clause to wheresql together with
 * its SqlParameter, and the ordering in endsql is concatenated last.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Net.Http.Formatting;
using Newtonsoft.Json;
using EMSPR.Common;
using System.IO;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController: BaseApiController
    {
        [System.Web.Mvc.HttpPost]
        public HttpResponseMessage Post_Dis_MyAssignmentExcelOutput(dynamic obj)
        {
            StringBuilder wheresql = new StringBuilder();
            StringBuilder endsql = new StringBuilder();
            
            var currentUser = currentUserInfo.GetUserInfo();
            var authroles = currentUserInfo.GetAuthRoleOrg();
            // The role match ignores case, so any role whose Role_Mark lowers to "admin" counts.
            var isAdmin = authroles.Where(u => u.Role_Mark.ToLower() == "admin").ToList();

            string Project_Name = obj.ItemParam.Project_Name;
            string Req_NO = obj.ItemParam.Req_NO;
            string Submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string Submit_Date_End = obj.ItemParam.Submit_Date_End;
            string Status = obj.ItemParam.Status;
            string Dis_Name = obj.ItemParam.Dis_Name;
            string Pab_Name = obj.ItemParam.Pab_Name;
            string FullText = obj.ItemParam.FullText;

            List<SqlParameter> sqlParams = new List<SqlParameter>();

            string sql = @"select Project_Name '项目名称',Req_NO '需求单号',SprOrders 'SPR Order编号',SprSoNos 'SO编号',StatusName '订单状态',Pab_Name '询价盘厂',Dis_Name '报价分销商',Modified_Date '更新时间',Created_Date '提交日期' from V_PabOrder_Info  where 1=1 ";


            // This branch replaces the base query outright, so no @Dis_NO or branch parameter is
            // added for it.
            if (isAdmin.Count > 0 || currentUser.ID < 0)
            {
                sql = @" select Project_Name '项目名称',Req_NO '需求单号',SprOrders 'SPR Order编号',SprSoNos 'SO编号',StatusName '订单状态',Pab_Name '询价盘厂',Dis_Name '报价分销商',Modified_Date '更新时间',Created_Date '提交日期' from V_PabOrder_Info  where 1=1 and status in (1,3,4) ";
            }
            else
            {
                // @Dis_NO is added whenever this branch runs, whether or not the clause from
                // DisAssignmentSQL refers to it.
                sqlParams.Add(new SqlParameter("@Dis_NO", currentUser.Customer_NO));
                sql += DisAssignmentSQL(authroles, currentUser);
                // The branch parameter is added only when the returned clause names it, and a null
                // or empty branch code is bound as an empty string.
                if (sql.Contains("@Sold_To_Branch_Code"))
                {
                    sqlParams.Add(new SqlParameter("@Sold_To_Branch_Code", string.IsNullOrEmpty(currentUser.Sold_To_Branch_Code) ? "" : currentUser.Sold_To_Branch_Code));
                }
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                wheresql.Append(" and Project_Name like @Project_Name ");
                // Wrapping the value in % makes this a substring match, so "abc" is sent as
                // "%abc%".
                sqlParams.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Req_NO))
            {
                wheresql.Append(" and Req_NO like @Req_NO ");
                sqlParams.Add(new SqlParameter("@Req_NO", "%" + Req_NO + "%"));
            }

            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 renders Created_Date as yyyy-mm-dd text, so this is a string comparison
                // at day granularity, and the input must use the same form to compare correctly.
                wheresql.Append(" and CONVERT(varchar(100), Created_Date, 23) >= @Submit_Date_Start ");
                sqlParams.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                wheresql.Append(" and CONVERT(varchar(100), Created_Date, 23) <= @Submit_Date_End ");
                sqlParams.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }
            if (!string.IsNullOrEmpty(Status))
            {
                // Status is matched exactly against the display name, not the numeric status.
                wheresql.Append(" and StatusName = @Status ");
                sqlParams.Add(new SqlParameter("@Status", Status));
            }

            if (!string.IsNullOrEmpty(Dis_Name))
            {
                wheresql.Append(" and Dis_Name like @Dis_Name ");
                sqlParams.Add(new SqlParameter("@Dis_Name", "%" + Dis_Name + "%"));
            }

            if (!string.IsNullOrEmpty(Pab_Name))
            {
                wheresql.Append(" and Pab_Name like @Pab_Name ");
                sqlParams.Add(new SqlParameter("@Pab_Name", "%" + Pab_Name + "%"));
            }

            if (obj.Ids != null)
            {
                // Ids is turned into text and stripped of brackets, line breaks and spaces. For
                // example, [ 5, 7 ] becomes "5,7", which binds @Id0=5 and @Id1=7 and appends "Id
                // in (@Id0,@Id1)".
                string ids = obj.Ids.ToString().Replace("[","").Replace("]","").Replace("\r","").Replace("\n","").Replace(" ","");
                if (!string.IsNullOrEmpty(ids))
                {
                    List<string> idNames = new List<string>();
                    foreach (string id in ids.Split(','))
                    {
                        string idName = "@Id" + idNames.Count;
                        idNames.Add(idName);
                        sqlParams.Add(new SqlParameter(idName, id));
                    }
                    wheresql.Append(" and Id in (" + string.Join(",", idNames) + ")");
                }
                else
                {
                    // When Ids is present but empty, nothing is exported. When Ids is absent, no
                    // id filter is applied.
                    wheresql.Append(" and 1!=1");
                }
            }
           
            // Rows sort by Top_Date_Dis first and use Modified_Date only to break ties.
            endsql.Append(" order by Top_Date_Dis DESC, Modified_Date desc ");
           var dt =pc.ExecuteDataTable(sql + wheresql + endsql, sqlParams.ToArray());
            string excelname = "PabOrderView_" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excelHelper = new ExcelHelper();
            string fileNamePath= excelHelper. ExportExport(excelname, dt);
            
            // The stream stays open here because StreamContent reads it when the response is sent
            // and disposes it together with the response.
            FileStream fileStream = new FileStream(fileNamePath, FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(fileStream);
            // The octet-stream type and the attachment disposition make the client save the file
            // under excelname.
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment") { FileName = excelname };
            return result;
        }
    }
}
