/*
 * Exports a project's change log to Excel and serves three filtered lookups: end users,
 * distributors and DI records. The export filters change-log view rows by project number and a
 * comma-separated list of modified elements. It converts them to a DataTable, writes an Excel file
 * through ExcelHelper and streams that file back as a download. Each lookup reads its filters from
 * a dynamic body and stacks a Contains condition for every non-empty filter. It then caps the row
 * count and sets the shared datenew field before serializing it, with message and status, through
 * APIResult.ResponseJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using SPR.WebAPI.Models;
using EMSPR.IBLL;
using System.Linq.Expressions;
using EMSPR.Model;
using EMSPR.IDAL;
using System.IO;
using EMSPR.DALFactory;
using System.Data;
using EMSPR.Common;
using EMSPR.Model.Enum;
using System.Data.Entity;

namespace SPR.WebAPI.Controllers
{
    public partial class ProjectRegistryController : BaseApiController
    {
        [HttpGet]
        public HttpResponseMessage Get_ChangeLogExcelOutput(int Project_NO, string Modify_Element)
        {
            // Split does not trim, so "A,B" matches elements "A" and "B", but "A, B" looks for "
            // B" with a leading space.
            List<string> Modify_Element_ = Modify_Element.Split(',').ToList();
            // Only these six fields are projected, so they are the only data handed on to the
            // DataTable.
            var result = VProjectChangeLog.IQueryable(u => u.Project_NO == Project_NO && Modify_Element_.Contains(u.Modify_Element)).Select(u => new { u.User_Name_CN, u.Modify_BY, u.Modify_Date, u.Modify_Element, u.Original_Data, u.New_Data });

            DataTable dt = result.ConvertToDataTable();
            // The same name is used for the file written by ExcelHelper and for the download name
            // in the Content-Disposition header.
            string fileName = "ProjectChangeLog_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            // FileMode.Open requires the file at the path returned by ExportExport to already
            // exist; the stream is then handed to the response content instead of being closed
            // here.
            FileStream fs = new FileStream(new ExcelHelper().ExportExport(fileName, dt), FileMode.Open);
            var result1 = new HttpResponseMessage(HttpStatusCode.OK);
            result1.Content = new StreamContent(fs);
            // A generic binary type plus the attachment disposition makes clients save the file
            // rather than try to display it.
            result1.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result1.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result1;
        }

        /// <summary>
        /// 终端客户条件查询
        /// </summary>
        /// <param name="obj">参数</param>
        /// <returns>返回参数</returns>
        [HttpPost]
        public string Post_CheckEndUserData(dynamic obj)
        {
            var result = BaseEndUserService.IQueryable();
            string endUserNumber = obj.End_User_Number;
            string companyNameEn = obj.Company_Name_En;
            string CompanyNameCn = obj.Company_Name_Cn;
            // Converting the dynamic recordNo to int fails at runtime if the value cannot be bound
            // to int.
            int recordNo = obj.recordNo;
            if (!string.IsNullOrEmpty(endUserNumber))
            {
                // Each non-empty filter adds another Where, so all supplied filters must match
                // together (AND).
                result = result.Where(u => u.End_User_NO.Contains(endUserNumber));
            }
            if (!string.IsNullOrEmpty(companyNameEn))
            {
                result = result.Where(u => u.Company_Name_EN.Contains(companyNameEn));
            }
            if (!string.IsNullOrEmpty(CompanyNameCn))
            {
                result = result.Where(u => u.Company_Name_CN.Contains(CompanyNameCn));
            }
            // Zero means no row limit; for example, recordNo 20 returns at most 20 matches.
            if (recordNo != 0)
            {
                result = result.Take(recordNo);
            }
            // datenew, message and status are controller fields shared with the other actions.
            datenew = new Result<List<Base_End_User>>(result.ToList());
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 代理商条件查询
        /// </summary>
        /// <param name="obj">参数</param>
        /// <returns>返回参数</returns>
        [HttpPost]
        public string Post_CheckSoldToData(dynamic obj)
        {
            // The base query keeps only records marked as distributors whose Is_Valid value is
            // true.
            var result = BaseSoldToService.IQueryable(u => u.Is_Distributor && u.Is_Valid.Value);
            string customerNO = obj.Customer_NO;
            string companyNameEn = obj.Company_Name_En;
            string CompanyNameCn = obj.Company_Name_Cn;
            int recordNo = obj.recordNo;
            if (!string.IsNullOrEmpty(customerNO))
            {
                result = result.Where(u => u.Cusomer_NO.Contains(customerNO));
            }
            if (!string.IsNullOrEmpty(companyNameEn))
            {
                result = result.Where(u => u.Company_Name_EN.Contains(companyNameEn));
            }
            if (!string.IsNullOrEmpty(CompanyNameCn))
            {
                result = result.Where(u => u.Company_Name_CN.Contains(CompanyNameCn));
            }
            if (recordNo != 0)
            {
                result = result.Take(recordNo);
            }
            datenew = new Result<List<Base_Sold_To>>(result.ToList());
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// DI条件查询
        /// </summary>
        /// <param name="obj">参数</param>
        /// <returns>返回参数</returns>
        [HttpPost]
        public string Post_DIBasicInfo(dynamic obj)
        {
            var result = BASE_DI_BASIC_INFOService.IQueryable();
            string DINameCn = obj.DI_Name_Cn;
            int recordNo = obj.recordNo;
            // A name and a positive recordNo are both needed, so this lookup never runs unfiltered
            // or unbounded.
            if (!string.IsNullOrEmpty(DINameCn) && recordNo > 0)
            {
                result = result.Where(u => u.Di_Name_Cn.Contains(DINameCn)).Take(recordNo);
                datenew = new Result<List<Base_DI_Basic_Info>>(result.ToList());
            }
            else
            {
                // datenew is not set on this path, yet the response still reports true with the
                // NoConditionQuery message.
                message = Enum_Message.NoConditionQuery;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
