/*
 * Exports PAB orders to an Excel download. Post_Pab_MyAssignmentExcelOutput reads filter values
 * from obj.ItemParam and an optional id list from obj.Ids. It builds a parameterized query on
 * V_PabOrder_Info from three pieces joined in order: the base select with its WHERE, the optional
 * filter clauses, and the ORDER BY. It runs the query through pc.ExecuteDataTable, has ExcelHelper
 * write the table to an .xlsx file, and streams that file back as an attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using SPR.WebAPI.Controllers;
using EMSPR.Model;
using EMSPR.Common;
using System.Web.Mvc;
using Spire.Xls;
using Spire.Xls.Core;
using System.Dynamic;
using System.Data;
using System.Data.SqlClient;


namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {



        [System.Web.Mvc.HttpPost]
        public HttpResponseMessage Post_Pab_MyAssignmentExcelOutput(dynamic obj)
        {
            StringBuilder strSql = new StringBuilder();
            StringBuilder strSqlOrderBy = new StringBuilder();
            var user = currentUserInfo.GetUserInfo();
            //判断当前用户角色是否具有管理员角色
            var proUserRole = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            var ProCode = (string)obj.ItemParam.Project_Name;
            var ReqNO = (string)obj.ItemParam.Req_NO;
            var dateStart = (string)obj.ItemParam.Submit_Date_Start;
            var dateEnd = (string)obj.ItemParam.Submit_Date_End;
            var Status = (string)obj.ItemParam.Status;
            var Dis_Name = (string)obj.ItemParam.Dis_Name;
            var Pab_Name = (string)obj.ItemParam.Pab_Name;
            var fullText = (string)obj.ItemParam.FullText;

            List<SqlParameter> parameters = new List<SqlParameter>();

            //添加查询条件
            string strSqlString = @"select Project_Name '项目名称',Req_NO '需求单号',StatusName '订单状态',Pab_Name '询价盘厂',Dis_Name '报价分销商',Modified_Date '更新时间',Created_Date '提交日期' from V_PabOrder_Info " +
                                     " where PAB_NO=@PAB_NO and (status in (0,2,9,5,6) or Ship_Batch>0)  ";
            // Admins and users with a negative ID get the query without @PAB_NO. Only the other
            // branch adds that parameter, because only the first query text references it.
            if (proUserRole.Count > 0 || user.ID < 0)
                strSqlString = @" select Project_Name '项目名称',Req_NO '需求单号',StatusName '订单状态',Pab_Name '询价盘厂',Dis_Name '报价分销商',Modified_Date '更新时间',Created_Date '提交日期' from V_PabOrder_Info " +
                                     " where 1=1 and (status in (0,2,9,5,6) or Ship_Batch>0)  ";
            else
                parameters.Add(new SqlParameter("@PAB_NO", user.PAB_NO));

            // Each non-empty filter appends its own " and" clause with a matching parameter. LIKE
            // filters wrap the value in %, so ProCode "AB" matches any project name that contains
            // "AB".
            if (!string.IsNullOrEmpty(ProCode))
            {
                strSql.Append(" and Project_Name like @Project_Name ");
                parameters.Add(new SqlParameter("@Project_Name", "%" + ProCode + "%"));
            }
            if (!string.IsNullOrEmpty(ReqNO))
            {
                strSql.Append(" and Req_NO like @Req_NO ");
                parameters.Add(new SqlParameter("@Req_NO", "%" + ReqNO + "%"));
            }

            if (!string.IsNullOrEmpty(dateStart))
            {
                // Style 23 turns Created_Date into yyyy-mm-dd text, so both bounds are inclusive
                // string comparisons. They order correctly only when the inputs use the same
                // yyyy-mm-dd shape.
                strSql.Append(" and CONVERT(varchar(100), Created_Date, 23) >= @Submit_Date_Start ");
                parameters.Add(new SqlParameter("@Submit_Date_Start", dateStart));
            }
            if (!string.IsNullOrEmpty(dateEnd))
            {
                strSql.Append(" and CONVERT(varchar(100), Created_Date, 23) <= @Submit_Date_End ");
                parameters.Add(new SqlParameter("@Submit_Date_End", dateEnd));
            }
            if (!string.IsNullOrEmpty(Status))
            {
                // Matches the status display name exactly rather than a status code.
                strSql.Append(" and StatusName = @Status ");
                parameters.Add(new SqlParameter("@Status", Status));
            }
            if (!string.IsNullOrEmpty(Dis_Name))
            {
                strSql.Append(" and Dis_Name like @Dis_Name ");
                parameters.Add(new SqlParameter("@Dis_Name", "%" + Dis_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Pab_Name))
            {
                strSql.Append(" and Pab_Name like @Pab_Name ");
                parameters.Add(new SqlParameter("@Pab_Name", "%" + Pab_Name + "%"));
            }
            parameters.Add(new SqlParameter("@TopPerson", user.ID));

            DataTable ordertab = new DataTable();
            //table 导出值
            if (obj.Ids != null)
            {
                var id = "";
                // ToString on the JSON array is flattened by removing brackets, line breaks and
                // spaces. For example, ["a1","b2"] becomes "a1","b2", which splits into two
                // values. After quotes are trimmed, these become @Id0 = a1 and @Id1 = b2.
                id = obj.Ids.ToString().Replace("[", "").Replace("]", "").Replace("\r", "").Replace("\n", "").Replace(" ", "");
                if (!string.IsNullOrEmpty(id))
                {
                    var idValues = id.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var idNames = new List<string>();
                    for (int i = 0; i < idValues.Length; i++)
                    {
                        idNames.Add("@Id" + i);
                        parameters.Add(new SqlParameter("@Id" + i, idValues[i].Trim('"', '\'')));
                    }
                    if (idNames.Count > 0)
                    {
                        strSql.Append(" and Id in (" + string.Join(",", idNames) + ")");
                    }
                    else
                    {
                        // An id list that was sent but yields no usable values produces a clause
                        // that is always false. The export then has no rows instead of every row.
                        // When Ids is null, no id restriction is added.
                        strSql.Append(" and 1!=1");
                    }
                }
                else
                {
                    strSql.Append(" and 1!=1");
                }
            }

            // Sorts descending by Top_Date_Pab first, then by Modified_Date.
            strSqlOrderBy.Append(" order by Top_Date_Pab DESC, Modified_Date desc ");

            // The filter text begins with " and", so it must follow the base WHERE and come before
            // the ORDER BY.
            ordertab = pc.ExecuteDataTable(strSqlString + strSql + strSqlOrderBy, parameters.ToArray());

            // The timestamp in the name keeps repeated exports apart.
            string excelFileName = "PabOrderView_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            // ExportExport returns a file path, which is opened with FileMode.Open. The file must
            // therefore already exist when this line runs.
            System.IO.FileStream fs = new System.IO.FileStream(new ExcelHelper().ExportExport(excelFileName, ordertab), System.IO.FileMode.Open);
            HttpResponseMessage response = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            response.Content = new StreamContent(fs);
            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            // The attachment disposition makes clients save the stream under excelFileName.
            response.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment") { FileName = excelFileName };
            return response;
        }
    }
}
