/*
 * Builds a filtered Excel export of the distributor list view and returns it as a download. Each
 * optional field of the POST body's ItemParam adds one WHERE condition and a matching
 * SqlParameter. The base query, the collected conditions and the ordering clause are joined in
 * that order and executed. ExcelHelper writes the resulting DataTable to a file, and the path it
 * returns is opened and streamed back as an attachment.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Transactions;
using System.Data;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Configuration;
using CsvHelper;
using System.Text;
using SPR.WebAPI.Models;
using System.Web;
using EMSPR.Common;
using System.Net;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
                             
        public PabOrderController()
        { }

        #region 词语定义
        //分销商采购
        public static string Dis_Buyer = "分销商采购";

        //分销商PDP专员
        public static string Dis_PDP = "分销商PDP专员";

        //分销商销售
        public static string Dis_Sales = "分销商销售";

        //分销商商务
        public static string Dis_BA = "分销商商务";
        #endregion

        #region 工商信息导出
        [System.Web.Mvc.HttpPost]
        public HttpResponseMessage Post_Pab_Distributor_Output(dynamic obj)
        {
            // Every condition starts with " and ", so it can follow the query's "where 1=1"
            // without tracking which condition is first.
            StringBuilder StringQuery = new StringBuilder();
            StringBuilder StringOrder = new StringBuilder();

            // A field that is null or empty adds no filter, so an ItemParam with no values exports
            // every row of the view.
            string PAB_NAME = obj.ItemParam.PAB_NAME;
            string PAB_NO = obj.ItemParam.PAB_NO;
            string Dis_NAME = obj.ItemParam.Dis_NAME;
            string Dis_NO = obj.ItemParam.Dis_NO;
            string IsVaild = obj.ItemParam.Is_valid;
            string Is_3PA = obj.ItemParam.Is_3PA;
            string Sold_To_Branch_Code = obj.ItemParam.Sold_To_Branch_Code;
            string IsGroup = obj.ItemParam.IsGroup;

            List<SqlParameter> ListSQLParam = new List<SqlParameter>();

            // These aliases become the DataTable's column names that are handed to the Excel
            // export.
            string sql = @" select PAB_NAME  '盘厂名称',PAB_NO '盘厂编号',Dis_NAME '经销商名称',Dis_NO '经销商编号',Is_valid_CN '是否有效',Is_3PA_CN  '是否3PA',START_DATE '开始时间',end_date '结束时间',Created_Date '创建时间',Updated_Date '修改时间',Sold_To_Branch_Code '办事处/地区牌照',IsGroup_CN '是否总公司' from V_Pab_Distributor_List  where 1=1 ";

            if (!string.IsNullOrEmpty(PAB_NAME))
            {
                // Text filters match substrings: an input of AB is bound as %AB%. The value is
                // bound as a parameter and is not inlined into the SQL text.
                StringQuery.Append(@" and PAB_NAME like @PAB_NAME ");
                ListSQLParam.Add(new SqlParameter("@PAB_NAME", "%" + PAB_NAME + "%"));
            }

            if (!string.IsNullOrEmpty(PAB_NO))
            {
                StringQuery.Append(@" and PAB_NO like @PAB_NO ");
                ListSQLParam.Add(new SqlParameter("@PAB_NO", "%" + PAB_NO + "%"));
            }

            if (!string.IsNullOrEmpty(Dis_NAME))
            {
                StringQuery.Append(@" and Dis_NAME like @Dis_NAME ");
                ListSQLParam.Add(new SqlParameter("@Dis_NAME", "%" + Dis_NAME + "%"));
            }

            if (!string.IsNullOrEmpty(Dis_NO))
            {
                StringQuery.Append(@" and Dis_NO like @Dis_NO ");
                ListSQLParam.Add(new SqlParameter("@Dis_NO", "%" + Dis_NO + "%"));
            }

            if (!string.IsNullOrEmpty(IsVaild))
            {
                // bool.Parse accepts only "true" or "false", ignoring case and surrounding
                // whitespace. Any other text, such as "1", throws FormatException, and the request
                // fails before the query runs.
                bool val = bool.Parse(IsVaild);

                StringQuery.Append(@" and Is_valid = @Is_valid ");
                ListSQLParam.Add(new SqlParameter("@Is_valid", val));
            }

            if (!string.IsNullOrEmpty(Is_3PA))
            {
                bool val = bool.Parse(Is_3PA);

                StringQuery.Append(@" and Is_3PA = @Is_3PA ");
                ListSQLParam.Add(new SqlParameter("@Is_3PA", val));
            }

            if (!string.IsNullOrEmpty(Sold_To_Branch_Code))
            {
                StringQuery.Append(@" and Sold_To_Branch_Code like @Sold_To_Branch_Code ");
                ListSQLParam.Add(new SqlParameter("@Sold_To_Branch_Code", "%" + Sold_To_Branch_Code + "%"));
            }

            if (!string.IsNullOrEmpty(IsGroup))
            {
                bool val = bool.Parse(IsGroup);

                StringQuery.Append(@" and IsGroup = @IsGroup ");
                ListSQLParam.Add(new SqlParameter("@IsGroup", val));
            }

            // The ordering is appended after all conditions, because ORDER BY must come after the
            // WHERE clause.
            StringOrder.Append(@" order by PAB_NO");

            DataTable dt = pc.ExecuteDataTable(sql + StringQuery + StringOrder, ListSQLParam.ToArray());

            // The timestamp down to the second goes into both the saved file's name and the
            // download's name.
            string filename = "PabDisView_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";

            string path = new ExcelHelper().ExportExport(filename, dt);
            // The open stream becomes the response body and is read when the response is written.
            FileStream fs = new FileStream(path, FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(fs);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // An attachment disposition with the same file name, together with a generic
            // octet-stream type, makes the client save the workbook rather than display it.
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment");
            result.Content.Headers.ContentDisposition.FileName = filename;
            return result;
        }
        #endregion
    }

}
