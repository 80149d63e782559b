/*
 * Serves registry HTTP endpoints. One exports a project's change-log rows as an Excel download,
 * and one pages product change-log rows for a project. Another reads a user's region rows by login
 * through a parameterized SQL query on a view, and the rest return distinct PG0, PG1 and PG2
 * values from a mapping service for cascading selection. The JSON endpoints store their payload in
 * the shared datenew field and wrap it, with the shared message and status, through
 * APIResult.ResponseJson. The export instead streams a generated file.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using System.Data;
using SPR.WebAPI.Models;
using System.Data.SqlClient;
using System.IO;
using System.Linq.Expressions;
using System.Net.Http.Headers;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {
        /// <summary>
        /// 变更记录导出
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage Post_ChangeLogExcelOutput(dynamic obj)
        {
            string Project_NO = obj.Project_NO;
            string Modify_Element = obj.Modify_Element;
            var list = VDgChangeLogService.IQueryable(u => u.Project_NO == Project_NO);
            if (!String.IsNullOrEmpty(Modify_Element))
            {
                // Modify_Element is a comma-separated list, so "A,B" becomes ["A","B"]. Entries
                // are not trimmed, so "A, B" yields " B".
                var PatientNoList = Modify_Element.Split(',').ToList();
                // Narrows the project-filtered query to rows whose element is in the list. An
                // empty or null Modify_Element keeps all rows of the project.
                list = list.Where(u => PatientNoList.Contains(u.Modify_Element));
            }

            var obilist = list;
            // These six projected properties become the columns of the exported sheet.
            var res = from u in obilist
                      select new
                      {
                          User_Name_CN = u.User_Name_CN,
                          Modify_BY = u.Modify_BY,
                          Modify_Date = u.Modify_Date,
                          Modify_Element = u.Modify_Element,
                          Original_Data = u.Original_Data,
                          New_Data = u.New_Data
                      };

            // AsEnumerable runs the query here, so the DataTable conversion works on in-memory
            // rows.
            DataTable dt = res.AsEnumerable().ConvertToDataTable();


            DataTable datatable = dt;
            string file_name = ("DGProjectChangeLog_" + DateTime.Now.ToString("yyyyMMddhhmmss")) + ".xlsx";
            // ExportExport writes the workbook and returns the path that is opened next.
            string url = new ExcelHelper().ExportExport(file_name, datatable);
            FileStream file = new FileStream(url, FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            // StreamContent owns the file stream, which is disposed when the response content is
            // disposed.
            result.Content = new StreamContent(file);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            // The octet-stream type with an attachment disposition makes clients download the body
            // as file_name.
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = file_name
            };
            return result;
        }

        /// <summary>
        /// 项目制程匹配变更记录查询
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_ProductChangeLogdata(dynamic obj)
        {
            //查询所有变更记录
            var datalist = VDgProductChangeLogService.IQueryable();
            string Project_NO = obj.ItemParam.Project_NO;
            //查询条件
            PageInfo pageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
          


            datalist = datalist.Where(u => u.Project_NO == Project_NO);


            // Counts the filtered rows before paging, so totalnum is the full total and not the
            // page size.
            pageParam.totalnum = datalist.Count();
            // pageNum is 1-based. For example, pageSize 20 and pageNum 3 skip 40 rows and take 20,
            // newest Modify_Date first.
            var data = datalist.OrderByDescending(u=>u.Modify_Date).Skip(pageParam.pageSize * (pageParam.pageNum - 1)).Take(pageParam.pageSize);

            datenew = new { pageinof = data.ToList(), pageParam };


            return APIResult.ResponseJson(true, message, status, datenew);

        }

        /// <summary>
        /// 通过登录账号获取KK办事处数据
        /// </summary>
        /// <param name="login_id"></param>
        /// <returns></returns>
        public string Get_UserOfferRegion(string login_id)
        {
            if (string.IsNullOrEmpty(login_id))
            {
                // The response still reports true, and datenew keeps whatever value it already
                // held.
                message = Enum_Message.PARAM_ERROR;
            }
            else
            {
                // login_id is bound as @login_id instead of being concatenated into the SQL text.
                string strSql = "select * from V_DG_UserOfferRegion where login_id=@login_id ";
                SqlParameter[] sp = {
                    new SqlParameter("@login_id", login_id)
                };
                DataTable dt = pc.ExecuteDataTable(strSql, sp);
                datenew = new { kkmcdata = dt };

            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }



        /// <summary>
        /// 制程查询第一层级关系
        /// </summary>
        /// <returns></returns>
        public string Get_PG0()
        {
            // Distinct on a one-property anonymous type removes duplicate PG0 values by value.
            datenew = new { PG0 = DgPg1Pg2MappingService.IQueryable().Select(u => new { PG0 = u.PG0 }).Distinct().ToList() };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 查询PG1对应关系
        /// </summary>
        /// <param name="pg0"></param>
        /// <returns></returns>
        public string Get_PG0LevelChild(string pg0)
        {
   
            var PG1 = DgPg1Pg2MappingService.IQueryable(u=>u.PG0==pg0).Select(u => new { PG1 = u.PG1 }).Distinct().ToList();
            // This is a separate query, so PG2 lists every PG2 under pg0 regardless of PG1.
            var PG2 = DgPg1Pg2MappingService.IQueryable(u=>u.PG0==pg0).Select(u => new { PG2=u.PG2}).Distinct().ToList();

            datenew = new {PG1,PG2};

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 查询PG1下的制程2
        /// </summary>
        /// <param name="pg1"></param>
        /// <returns></returns>
        public string Get_PG1LevelChild(string pg1)
        {
            // Returns the distinct PG2 values mapped under pg1 for the next selection level.
            var PG2=DgPg1Pg2MappingService.IQueryable(u=>u.PG1==pg1).Select(u => new { PG2 = u.PG2 }).Distinct().ToList();
            datenew = new {PG2=PG2};

            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
