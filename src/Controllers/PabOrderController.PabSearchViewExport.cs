/*
 * Exports PAB order rows as an .xlsx download: it builds a filtered query over the
 * V_PabOrder_Info_Export view from the posted search form, runs it, passes the resulting table to
 * ExcelHelper to write a file, and streams that file back. The query is assembled from three
 * pieces: the base select in sql, optional filter clauses in sb, and the ordering in sbOrder.
 * These are joined only at execution. Request values go into paramList as SqlParameters rather
 * than into the SQL text, and each clause added to sb has a matching parameter.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.IO;
using System.Text;
using System.Web.Mvc;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// 导出列表合并Post
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public HttpResponseMessage Post_Pab_SearchViewExcelOutput(dynamic obj)
        {
            var sb = new StringBuilder();
            var sbOrder = new StringBuilder();
            V_User_Info currentUser = currentUserInfo.GetUserInfo();
            // Only roles whose mark equals "admin", ignoring case, are kept; a non-empty list
            // removes the PAB_NO restriction below.
            var roleList = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            // Each filter is read from obj.ItemParam through dynamic binding, so a request without
            // ItemParam fails at runtime before any query runs.
            string project_name = obj.ItemParam.Project_Name, req_no = obj.ItemParam.Req_NO, submit_date_start = obj.ItemParam.Submit_Date_Start, submit_date_end = obj.ItemParam.Submit_Date_End, status = obj.ItemParam.Status, dis_name = obj.ItemParam.Dis_Name, pab_name = obj.ItemParam.Pab_Name, full_text = obj.ItemParam.FullText;
            List<SqlParameter> paramList = new List<SqlParameter>();
            string sql = @"select Req_NO '需求单号',Project_Name '项目名称',PAB_NO '盘厂编号',Pab_Name '询价盘厂',Dis_NO '分销商编号',Dis_Name '报价分销商',Sold_To_Branch_Code '地区牌照', Mlfb '订货号',Feedback_Qty '数量',Ship_Status '发货状态',StatusName '订单状态',List_Price '含税列表价',total_list_price '含税标折后总金额',PG0 'PG0',PG1 'PG1',PG2 'PG2',PG3 'PG3',Dis_Service_Attitude '分销商服务态度',Dis_Rechnology_Level '分销商服务技术水平',Dis_Delivery_Speed '发货速度',Dis_Goods_Good '收货商品完好',Dis_Total_Score '分销商总分数',Modified_Date '更新时间',Created_Date '提交日期',Comments_Closed '关闭原因' from V_PabOrder_Info_Export  where Status!=0 ";
            // Admins, or a user with a negative ID, get rows from every PAB; anyone else only gets
            // rows carrying their own PAB_NO.
            if (roleList.Count > 0 || currentUser.ID < 0)
            {
                sql = @"select Req_NO '需求单号',Project_Name '项目名称',PAB_NO '盘厂编号',Pab_Name '询价盘厂',Dis_NO '分销商编号',Dis_Name '报价分销商',Sold_To_Branch_Code '地区牌照', Mlfb '订货号',Feedback_Qty '数量',Ship_Status '发货状态',StatusName '订单状态',List_Price '含税列表价',total_list_price '含税标折后总金额',PG0 'PG0',PG1 'PG1',PG2 'PG2',PG3 'PG3',Dis_Service_Attitude '分销商服务态度',Dis_Rechnology_Level '分销商服务技术水平',Dis_Delivery_Speed '发货速度',Dis_Goods_Good '收货商品完好',Dis_Total_Score '分销商总分数',Modified_Date '更新时间',Created_Date '提交日期',Comments_Closed '关闭原因' from V_PabOrder_Info_Export  where Status!=0 ";
            }
            else
            {
                sql += " and PAB_NO=@PAB_NO";
                paramList.Add(new SqlParameter("@PAB_NO", currentUser.PAB_NO));
            }
            if (!string.IsNullOrEmpty(project_name))
            {
                sb.Append(" and Project_Name like @Project_Name ");
                // Wrapping the value in % makes this a contains match, so "abc" becomes "%abc%".
                paramList.Add(new SqlParameter("@Project_Name", "%" + project_name + "%"));
            }
            if (!string.IsNullOrEmpty(req_no))
            {
                sb.Append(" and Req_NO like @Req_NO ");
                paramList.Add(new SqlParameter("@Req_NO", "%" + req_no + "%"));
            }

            //开始时间
            if (!string.IsNullOrEmpty(submit_date_start))
            {
                // Style 23 renders Created_Date as yyyy-mm-dd text, so the bound is compared as a
                // string against the date part only, and a row created late on the start day still
                // matches.
                sb.Append(" and CONVERT(varchar(100), Created_Date, 23) >= @Submit_Date_Start ");
                paramList.Add(new SqlParameter("@Submit_Date_Start", submit_date_start));
            }
            //结束时间
            if (!string.IsNullOrEmpty(submit_date_end))
            {
                // Because only the date part is compared, rows from any time on the end day pass
                // this bound.
                sb.Append(" and CONVERT(varchar(100), Created_Date, 23) <= @Submit_Date_End ");
                paramList.Add(new SqlParameter("@Submit_Date_End", submit_date_end));
            }
            //订单状态
            if (!string.IsNullOrEmpty(status))
            {
                // This is an exact match on the display name of the status, not on the numeric
                // Status column.
                sb.Append(" and StatusName = @Status ");
                paramList.Add(new SqlParameter("@Status", status));
            }

            //分销商
            if (!string.IsNullOrEmpty(dis_name))
            {
                sb.Append(" and Dis_Name like @Dis_Name ");
                paramList.Add(new SqlParameter("@Dis_Name", "%" + dis_name + "%"));
            }
            //盘厂
            if (!string.IsNullOrEmpty(pab_name))
            {
                sb.Append(" and Pab_Name like @Pab_Name ");
                paramList.Add(new SqlParameter("@Pab_Name", "%" + pab_name + "%"));
            }

            // Ids narrows the export to chosen rows, applied on top of the other filters.
            if (obj.Ids != null)
            {
                string ids = string.Empty;
                // Removes brackets, line breaks and spaces from the array text, so "[1, 2]"
                // becomes "1,2" before splitting.
                ids = ((((((((obj.Ids.ToString()).Replace("[", "")).Replace("]", "")).Replace("\r", "")).Replace("\n", "")).Replace(" ", ""))));
                var idParams = new List<string>();
                foreach (var idText in ids.Split(','))
                {
                    long idValue;
                    // Entries that do not parse as long are skipped.
                    if (long.TryParse(idText, out idValue))
                    {
                        // Names come from the count of accepted ids, so they run @Id0, @Id1 and so
                        // on without gaps even when entries are skipped.
                        string idParamName = "@Id" + idParams.Count;
                        idParams.Add(idParamName);
                        paramList.Add(new SqlParameter(idParamName, idValue));
                    }
                }
                if (idParams.Count > 0)
                {
                    sb.Append(" and Id in (" + string.Join(",", idParams) + ")");
                }
                else
                {
                    // When Ids was sent but nothing parsed, this false condition yields no rows
                    // instead of dropping the filter and exporting everything.
                    sb.Append(" and 1!=1");
                }
            }

            // Rows are sorted by Top_Date_Pab first, then by most recent modification.
            sbOrder.Append(" order by Top_Date_Pab DESC, Modified_Date desc ");
            var dt = pc.ExecuteDataTable(sql + sb?.ToString() + sbOrder?.ToString(), paramList.ToArray());
            // The timestamped name is given to ExcelHelper, which returns the path that is opened
            // below.
            var fileName = "PabOrderView_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excel = new ExcelHelper();
            var filepath = excel.ExportExport(fileName, dt);
            System.IO.FileStream fs = new FileStream(filepath, FileMode.Open);
            var result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(fs);
            // Octet-stream with an attachment disposition makes the client save the body as a file
            // under fileName.
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result;
        }
    }
}
