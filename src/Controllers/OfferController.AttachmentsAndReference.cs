/*
 * Serves offer data to API clients. It returns the attachments of an offer as JSON. It builds a
 * reference table from two stored procedures, filling first and last offer numbers per group, and
 * exports that data as an Excel download. It also checks that a customer holds a current branch
 * code for each product group. The JSON results are wrapped in the shared datenew field and sent
 * with the controller's message and status values.
 */
using EMSPR.Common;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {
        /// <summary>
        /// 获取单线多线附件
        /// </summary>        
        [HttpPost]
        public string Post_OfferAllAttachment(dynamic obj)
        {
            // A null body returns an internal-error response and does not query the database.
            if (obj == null)
            {
                return APIResult.ResponseJson(false, Enum_Message.内部错误, (EMSPR.Model.Enum_HttpStatus.Error), null);
            }
            LogHelper.WriteLog(typeof(LogHelper), "order_no:" + obj.Offer_No);
            // The join to proc_offer lets attachments keyed by formid be looked up by the offer
            // number the client sends.
            string strSql = "select a.*,b.offer_no from V_Attachment a left join proc_offer b on a.formid=b.formid where b.offer_no=@offer_no";
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@offer_no", (object)Convert.ToString(obj.Offer_No)) };
            datenew = new BaseResponse<DataTable>(CPQ.ExecuteDataTable(strSql, parameters));

            return APIResult.ResponseJson(true, message, status, datenew);

        }
        /// <summary>
        /// 获取ReferenceNo
        /// </summary>
        /// <param name="formid"></param>
        /// <param name="start_date"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public string GetOfferReference(string formid, string start_date, string type)
        {
            // Null arguments become empty strings, so both procedures always receive all three
            // parameters.
            DataTable dt = CPQ.ExecuteDataTable("exec Exec_Offer_Reference @formid=@formid,@start_date=@start_date,@type=@type",
                new SqlParameter[] { new SqlParameter("@formid", formid ?? ""), new SqlParameter("@start_date", start_date ?? ""), new SqlParameter("@type", type ?? "") });

            // The export procedure runs with the same arguments and supplies the offer numbers
            // merged into the rows of the first result.
            DataTable dtotherinfo = CPQ.ExecuteDataTable("exec Exec_Offer_Reference_Export @formid=@formid,@start_date=@start_date,@type=@type",
                new SqlParameter[] { new SqlParameter("@formid", formid ?? ""), new SqlParameter("@start_date", start_date ?? ""), new SqlParameter("@type", type ?? "") });
            foreach (DataRow dr in dt.Rows)
            {
                // The rows of the second result are matched on pg2. Rows of the first result with
                // no match keep their original first_agrade and last_agrade values.
                DataRow[] drotherinfo = dtotherinfo.Select("pg2='" + dr["pg2"].ToString() + "'");
                if (drotherinfo.Length>0)
                {
                    // When several rows match, the first match gives first_agrade and the last
                    // gives last_agrade. With a single match, both get the same offer_no.
                    dr["first_agrade"] = drotherinfo[0]["offer_no"];
                    dr["last_agrade"] = drotherinfo[drotherinfo.Length - 1]["offer_no"];
                }
            }

            datenew = new BaseResponse<DataTable>(dt);

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// excel报价参考
        /// </summary>
        /// <param name="formid"></param>
        /// <param name="start_date"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        [HttpGet]
        public HttpResponseMessage GetOfferReferenceExport(string formid, string start_date, string type)
        {
            DataTable dt = CPQ.ExecuteDataTable("exec Exec_Offer_Reference_Export @formid=@formid,@start_date=@start_date,@type=@type",
                new SqlParameter[] { new SqlParameter("@formid", formid ?? ""), new SqlParameter("@start_date", start_date ?? ""), new SqlParameter("@type", type ?? "") });
            string filename = "OfferReference_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            EMSPR.Common.ExcelHelper excel = new EMSPR.Common.ExcelHelper();
            // ExcelHelper writes the table to a file and returns its path, which is then opened
            // and streamed back.
            string paths = excel.ExportExport(filename, dt);
            FileStream stream = new FileStream(paths, FileMode.Open);
            var result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(stream);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = filename
            };
            return result;
        }
        public int BranchCodeVerfic(List<Proc_Offer_DT> offerDt, Proc_Offer offer)
        {
            // Each detail line's PG0 and Product_Source are converted to a product group. DB and
            // SE groups are dropped and duplicates removed. For example, lines giving CP, CP and
            // DB leave just [CP], so only one query runs.
            var items = offerDt.AsEnumerable().Select(t => t).Select(u => new { PG = ConversionName(u.PG0, u.Product_Source), Mlfb = u.Mlfb }).Where(u => u.PG != "DB" && u.PG != "SE").Select(u => u.PG).Distinct().ToList();
            if (items.Count > 0)
            {
                foreach (var item in items)
                {
                    // Only the record with the latest End_Date for this customer and mapped group
                    // is checked. The CASE maps codes such as 5SL to CP before comparing with @pg.
                    // If that newest record has not started yet or has already ended, no row comes
                    // back, even when an older record would be current.
                    string sqldatebrancode = @" with t as 
                                        (select top 1 ID,Sign_Product_Code,Start_Date,End_Date
                                         from Base_Branch_Code
                                         where Customer_NO = @Customer_NO
                                         and(case when Sign_Product_Code = '5SL' then 'CP'
                                                  when Sign_Product_Code = 'PMC' then 'PD'
                                                  when Sign_Product_Code = 'LocalVCB' then 'LMVC'
                                                  when Sign_Product_Code = 'ImportVCB' then 'IMVC'
                                                  when Sign_Product_Code = 'LocalVI' then 'LMVC'
                                                  else Sign_Product_Code
                                                  end) = @pg
                                         order by End_Date desc)
                                    select ID 
                                    from t
                                    where getdate()>=Start_Date and CONVERT(varchar(100), GETDATE(), 23)<=End_Date";
                    SqlParameter[] parameterbranCode = new SqlParameter[] { new SqlParameter("@Customer_NO", offer.Customer_No) , new SqlParameter("@pg", item) };
                    DataTable dtbrancode = CPQ.ExecuteDataTable(sqldatebrancode, parameterbranCode);
                    if (dtbrancode.Rows.Count==0)
                    {
                        // The first group without a current branch code ends the check with 0, and
                        // the remaining groups are not queried.
                        return 0;
                    }
                }
            }
            // 1 is returned when every group passed, and also when no groups remained after
            // filtering.
            return 1;
        }
    }
}
