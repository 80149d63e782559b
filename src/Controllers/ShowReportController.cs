/*
 * Provides two POST endpoints. The first turns a report type and a set of filter values into a SQL
 * query against a reporting view, exports the rows to an .xlsx file and streams that file back as
 * a download. The second runs a stored procedure for the current user and month and returns the
 * rows as JSON. The export picks its view and date column from the report type and takes its
 * column list and headings from per-role template tables. It then either appends filters to that
 * query or, for the forecast and PG summary views, replaces it with a select-all query that has
 * its own parameter list. Database access goes through pc, and user data comes from
 * currentUserInfo.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spire.Xls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using SPR.WebAPI.Models;
using EMSPR.Model;
using System.Linq;
using log4net;

namespace SPR.WebAPI.Controllers
{
    public class ShowReportController : BaseApiController
    {
        [HttpPost]
        public HttpResponseMessage Post_ReportExcelOutput(dynamic obj)
        {
            StringBuilder SB = new StringBuilder();
            string RptType_SqlTable = "";
            string RptType_SqlTable_FisYear = "";
            
            string Date_S = obj.Date_S;
            string Date_E = obj.Date_E;

            string PG0 = obj.PG0;
            string PG1 = obj.PG1;
            string PG2 = obj.PG2;
            string PG3 = obj.PG3;
            string FiscalYear = obj.FiscalYear;

            string RptType = obj.ReportType;
            string Org1 = obj.Org1;
            string Org2 = obj.Org2;

            // Date column for the generic date filters in SB; it only matters for views that leave
            // the forecast branch, and the switch sets it to Created_Date for all of those.
            string Date_Name = "Process_End_Date";
            string Date_Name2 = "Process_End_Date";

            //切换导出模板
            switch (RptType)
            {
                // Each known report type sets the view to read and the file-name prefix; an
                // unknown type leaves both empty.
                case "EmReportByQty":
                    RptType_SqlTable = "V_SummaryForecastByQty";
                    RptType_SqlTable_FisYear = "EmReportByQty";
                    break;
                case "EmReportByVol":
                    RptType_SqlTable = "V_SummaryForecastByVol";
                    RptType_SqlTable_FisYear = "EmReportByVol";
                    break;
                case "ProjectSummaryList":
                    RptType_SqlTable = "V_ProjectSummaryList";
                    RptType_SqlTable_FisYear = "ProjectSummaryList";
                    Date_Name = "Created_Date";
                    Date_Name2 = "Created_Date";
                    break;
                case "SummaryByCaseOffer":
                    RptType_SqlTable = "V_SummaryByCaseOffer";
                    RptType_SqlTable_FisYear = "SummaryByCaseOffer";
                    Date_Name = "Created_Date";
                    Date_Name2 = "Created_Date";
                    break;
                case "SummaryByCaseOrder":
                    RptType_SqlTable = "V_SummaryByCaseOrder";
                    RptType_SqlTable_FisYear = "SummaryByCaseOrder";
                    Date_Name = "Created_Date";
                    Date_Name2 = "Created_Date";
                    break;
                case "SummaryByMLFBOffer":
                    RptType_SqlTable = "V_SummaryByMLFBOffer";
                    RptType_SqlTable_FisYear = "SummaryByMLFBOffer";
                    Date_Name = "Created_Date";
                    Date_Name2 = "Created_Date";
                    break;
                case "SummaryByMLFBOrder":
                    RptType_SqlTable = "V_SummaryByMLFBOrder";
                    RptType_SqlTable_FisYear = "SummaryByMLFBOrder";
                    Date_Name = "Created_Date";
                    Date_Name2 = "Created_Date";
                    break;
                case "SummaryByPGOffer":
                    RptType_SqlTable = "V_SummaryOfferByPG";
                    RptType_SqlTable_FisYear = "SummaryOfferByPG";
                    Date_Name = "Created_Date";
                    Date_Name2 = "Created_Date";
                    break;
                case "SummaryByPGOrder":
                    RptType_SqlTable = "V_SummaryOrderByPG";
                    RptType_SqlTable_FisYear = "SummaryOrderByPG";
                    Date_Name = "Created_Date";
                    Date_Name2 = "Created_Date";
                    break;
                default:
                    break;
            }
            // Stays empty when the template query finds no row for this report type.
            string ShowName_List = "";
            // Only the first role entry's Role_Mark decides which template columns are shown.
            var role_no = currentUserInfo.GetAuthRoleOrg().First().Role_Mark;
            // For the given report type, builds one "FiledName as [ShowName]" entry per template
            // field whose iShow is non-zero for this role, in OrderBy order; FOR XML PATH joins
            // them with leading commas and STUFF drops the first character, so fields A and B
            // shown as X and Y give "A as [X],B as [Y]".
            string ShowName_SQL = "SELECT  RptType ,ShowName = ( STUFF(( SELECT ',' +x.FiledName+' as ['+ x.ShowName+']' FROM ReportTemplate x inner join ReportTemplateByUser y on x.RptType=y.RptType and x.FiledName=y.FiledName WHERE  x.RptType = A.RptType and isnull(y.iShow,0)<>0 and y.UserRole=@UserRole order by OrderBy FOR XML PATH('')), 1, 1, '') ) FROM ReportTemplate AS A where RptType=@RptType GROUP BY RptType";
            List<SqlParameter> show_list = new List<SqlParameter>();
            show_list.Add(new SqlParameter { ParameterName = "@UserRole", Value = role_no ?? "" });
            show_list.Add(new SqlParameter { ParameterName = "@RptType", Value = RptType ?? "" });

            DataTable dt_ShowName = pc.ExecuteDataTable(ShowName_SQL, 600, show_list.ToArray());

            if (dt_ShowName != null && dt_ShowName.Rows.Count > 0)
            {
                // Only the first row is read; grouping by RptType while filtering on one RptType
                // yields at most one row.
                ShowName_List = dt_ShowName.Rows[0]["ShowName"].ToString();
            }

            // The "where 1=1" lets every later filter be appended as " and ..." without checking
            // whether it is the first condition.
            string exp_SQL = " select " + ShowName_List + " from " + RptType_SqlTable + " where 1=1 ";

            //新机会点 summary视图特殊处理
            if (RptType_SqlTable == "V_SummaryForecastByPG")
            {
                exp_SQL = " select * from " + RptType_SqlTable + " where 1=1 ";
            }

            List<SqlParameter> pram_list = new List<SqlParameter>();

            // For these five views the Org filter applies only when both Org1 and Org2 are given;
            // either one alone is ignored, unlike the forecast branch below, which filters on each
            // independently.
            if (RptType_SqlTable == "V_ProjectSummaryList"
                || RptType_SqlTable == "V_SummaryByCaseOffer"
                || RptType_SqlTable == "V_SummaryByCaseOrder"
                || RptType_SqlTable == "V_SummaryByMLFBOffer"
                || RptType_SqlTable == "V_SummaryByMLFBOrder")
            {

                if (!(string.IsNullOrEmpty(Org1) || string.IsNullOrEmpty(Org2)))
                {
                    exp_SQL = exp_SQL + " and Org1 = @Org1 and Org2 = @Org2";
                    pram_list.Add(new SqlParameter { ParameterName = "@Org1", Value = Org1 });
                    pram_list.Add(new SqlParameter { ParameterName = "@Org2", Value = Org2 });
                }
            }

            //年月份
            if (!string.IsNullOrEmpty(Date_S))
            {
                // Date conditions go into SB rather than exp_SQL so they end up after the PG
                // filters; parameter names are built from the column, so Created_Date gives
                // @Created_Date1 and @Created_Date2.
                SB.Append(" and (" + Date_Name + " >= @" + Date_Name + "1)");
                pram_list.Add(new SqlParameter { ParameterName = "@" + Date_Name + "1", Value = Date_S });
            }
            if (!string.IsNullOrEmpty(Date_E))
            {
                SB.Append(" and (" + Date_Name2 + " <= @" + Date_Name2 + "2)");
                pram_list.Add(new SqlParameter { ParameterName = "@" + Date_Name2 + "2", Value = Date_E });
            }

            DataTable dt = new DataTable();
            // Forecast and PG summary views discard the template column list, the Org pair filter,
            // SB and pram_list, and build a fresh select-all query with its own parameter list,
            // sum_list.
            if (RptType_SqlTable == "V_SummaryForecastByQty" || RptType_SqlTable == "V_SummaryForecastByVol" || RptType_SqlTable == "V_SummaryOfferByPG" || RptType_SqlTable == "V_SummaryOrderByPG")
            {
                exp_SQL = " select * from " + RptType_SqlTable + " where 1=1 ";
                List<SqlParameter> sum_list = new List<SqlParameter>();

                if (!string.IsNullOrEmpty(FiscalYear))
                {
                    // A fiscal year only fills the bounds the caller left empty: FiscalYear "2020"
                    // with Date_E "2020-03-31" gives Date_S "2019-10-01" and keeps the given end.
                    // An unmapped year returns an empty list, so FirstOrDefault yields null and
                    // that bound stays unfiltered.
                    var listDate = ConvertFisYear(FiscalYear);
                    Date_S = string.IsNullOrEmpty(Date_S) ? listDate.FirstOrDefault() : Date_S;
                    Date_E = string.IsNullOrEmpty(Date_E) ? listDate.LastOrDefault() : Date_E;

                }
                if (!string.IsNullOrEmpty(Date_S))
                {
                    // These views filter on their [提交时间] column instead of on Date_Name.
                    exp_SQL = exp_SQL + " and [提交时间]>=@SubmitDate_S";
                    sum_list.Add(new SqlParameter { ParameterName = "@SubmitDate_S", Value = Date_S });
                }
                if (!string.IsNullOrEmpty(Date_E))
                {
                    exp_SQL = exp_SQL + " and [提交时间]<=@SubmitDate_E";
                    sum_list.Add(new SqlParameter { ParameterName = "@SubmitDate_E", Value = Date_E });
                }

                if (!string.IsNullOrEmpty(PG0))
                {
                    exp_SQL = exp_SQL + " and pg0=@PG0";
                    sum_list.Add(new SqlParameter { ParameterName = "@PG0", Value = PG0 });
                }
                if (!string.IsNullOrEmpty(PG1))
                {
                    exp_SQL = exp_SQL + " and pg1=@PG1";
                    sum_list.Add(new SqlParameter { ParameterName = "@PG1", Value = PG1 });
                }
                if (!string.IsNullOrEmpty(PG2))
                {
                    exp_SQL = exp_SQL + " and pg2=@PG2";
                    sum_list.Add(new SqlParameter { ParameterName = "@PG2", Value = PG2 });
                }
                if (!string.IsNullOrEmpty(PG3))
                {
                    exp_SQL = exp_SQL + " and pg3=@PG3";
                    sum_list.Add(new SqlParameter { ParameterName = "@PG3", Value = PG3 });
                }

                // Here Org1 and Org2 each filter on their own, so either one can be given alone.
                if (!string.IsNullOrEmpty(Org1))
                {
                    exp_SQL = exp_SQL + " and Org1 = @Org1";
                    sum_list.Add(new SqlParameter { ParameterName = "@Org1", Value = Org1 });
                }
                if (!string.IsNullOrEmpty(Org2))
                {
                    exp_SQL = exp_SQL + " and Org2 = @Org2";
                    sum_list.Add(new SqlParameter { ParameterName = "@Org2", Value = Org2 });
                }

                dt = pc.ExecuteDataTable(exp_SQL, 600, sum_list.ToArray());

            }
            else
            {
                // The remaining report types get their PG filters added to exp_SQL; the date
                // conditions held in SB are added when the query runs.
                if (!string.IsNullOrEmpty(PG0))
                {
                    exp_SQL = exp_SQL + " and pg0=@PG0";
                    pram_list.Add(new SqlParameter { ParameterName = "@PG0", Value = PG0 });
                }
                if (!string.IsNullOrEmpty(PG1))
                {
                    exp_SQL = exp_SQL + " and pg1=@PG1";
                    pram_list.Add(new SqlParameter { ParameterName = "@PG1", Value = PG1 });
                }
                if (!string.IsNullOrEmpty(PG2))
                {
                    exp_SQL = exp_SQL + " and pg2=@PG2";
                    pram_list.Add(new SqlParameter { ParameterName = "@PG2", Value = PG2 });
                }
                if (!string.IsNullOrEmpty(PG3))
                {
                    exp_SQL = exp_SQL + " and pg3=@PG3";
                    pram_list.Add(new SqlParameter { ParameterName = "@PG3", Value = PG3 });
                }


                // SB is appended last, so the conditions run in the order org, PG, then dates; all
                // of their parameters share pram_list.
                dt = pc.ExecuteDataTable(exp_SQL + SB, 600, pram_list.ToArray());

            }


            // The name is the report prefix, an underscore, a yyyyMMddhhmmss timestamp and
            // ".xlsx", so the prefix EmReportByQty gives "EmReportByQty_" followed by fourteen
            // digits; the same name is used for the saved file and for the download.
            string fileName = RptType_SqlTable_FisYear + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";


            //保存文件
            ExcelHelper excel = new EMSPR.Common.ExcelHelper();
            // ExportExport writes dt under fileName and returns the local path that is opened
            // next.
            var locPath = excel.ExportExport(fileName, dt);

            //生成导出文件
            FileStream fs = new FileStream(locPath, FileMode.Open);

            //返回值
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            // The open FileStream becomes the response body, so the file is read while the
            // response is sent.
            result.Content = new StreamContent(fs);
            // The octet-stream type plus an attachment disposition makes browsers save the file
            // under fileName instead of displaying it.
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };

            return result;
        }

        /// <summary>
        /// Maps a fiscal year to its start and end dates: year N runs from October 1 of N-1 to
        /// September 30 of N, so "2019" gives "2018-10-01" and "2019-09-30". Only 2018 to 2022 are
        /// mapped; any other value, including null, falls to default and returns an empty list.
        /// </summary>
        private List<string> ConvertFisYear(string year)
        {
            List<string> listsString = new List<string>();
            switch (year)
            {
                case "2018":
                    listsString.Add("2017-10-01");
                    listsString.Add("2018-09-30");
                    break;
                case "2019":
                    listsString.Add("2018-10-01");
                    listsString.Add("2019-09-30");
                    break;
                case "2020":
                    listsString.Add("2019-10-01");
                    listsString.Add("2020-09-30");
                    break;
                case "2021":
                    listsString.Add("2020-10-01");
                    listsString.Add("2021-09-30");
                    break;
                case "2022":
                    listsString.Add("2021-10-01");
                    listsString.Add("2022-09-30");
                    break;
                default:
                    break;
            }
            return listsString;
        }
        [HttpPost]
        public string Post_SearchSIPManagementList()
        {
            Auth_User user = currentUserInfo.GetAuthUser();
            int current_month = DateTime.Now.Month;
            int current_year = DateTime.Now.Year;
            // Uses the Auth_Role of the user's first relation; First throws if the user has no
            // relation.
            string roleMark = user.Auth_User_Relation.Select(u => u.Auth_Role).First().Role_Mark;
            string loginId = user.Login_ID;
            string searchList = "";
            searchList = "exec Exec_SIP @Year,@Month,@RoleMark,@LoginId";
            List<SqlParameter> sip_list = new List<SqlParameter>();
            sip_list.Add(new SqlParameter { ParameterName = "@Year", Value = current_year });
            sip_list.Add(new SqlParameter { ParameterName = "@Month", Value = current_month });
            // A null role mark or login id is sent as DBNull.Value, because a SqlParameter whose
            // Value is null is treated as not supplied rather than as SQL NULL.
            sip_list.Add(new SqlParameter { ParameterName = "@RoleMark", Value = (object)roleMark ?? DBNull.Value });
            sip_list.Add(new SqlParameter { ParameterName = "@LoginId", Value = (object)loginId ?? DBNull.Value });
            DataTable systemMessageListTB = pc.ExecuteDataTable(searchList, 600, sip_list.ToArray());
            // The rows are wrapped and stored in datenew, which ResponseJson returns together with
            // message and status; none of these three is declared in this method.
            datenew = new j<DataTable>(systemMessageListTB);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
