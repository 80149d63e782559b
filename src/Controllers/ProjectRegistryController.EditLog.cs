/*
 * Returns one page of change-log entries for a single project, optionally narrowed by a
 * comma-separated list of modified elements and a date range. Filters are added to the query one
 * at a time, then the full match count is taken and a newest-first page is sent back in the
 * standard JSON response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Newtonsoft.Json;
using EMSPR.IBLL;
using EMSPR.Model;
using System.Linq.Expressions;
using System.Data;
using EMSPR.Common;
using System.Dynamic;
using System.Data.SqlClient;
using EMSPR.DALFactory;
using EMSPR.IDAL;
using CsvHelper;


using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 项目库
    /// </summary>
    public partial class ProjectRegistryController : BaseApiController
    {
        /// <summary>
        /// 展示变更记录数据
        /// </summary>
        /// <param name="obj">ItemParam:Project_NO,Modify_Element(以逗号分割),Modify_Date_Start,Modify_Date_End;PageParam:pageNum,pageSize</param>
        /// <returns></returns>
        [HttpPost]
        public string Post_RPEditLogdata(dynamic obj)
        {
            var data = VProjectChangeLog.IQueryable();
            int Project_NO = obj.ItemParam.Project_NO;
            // An empty string is turned into null, so the date filter below is skipped.
            var Modify_Date_Start = obj.ItemParam.Modify_Date_Start == "" ? null : obj.ItemParam.Modify_Date_Start;
            var Modify_Date_End = obj.ItemParam.Modify_Date_End == "" ? null : obj.ItemParam.Modify_Date_End;
            string Modify_Element = obj.ItemParam.Modify_Element;
            // Turns the paging object back into JSON text so it can be read as a typed PageInfo.
            EMSPR.Model.PageInfo page = JsonConvert.DeserializeObject<EMSPR.Model.PageInfo>(obj.PageParam.ToString());
            data = data.Where(u => u.Project_NO == Project_NO);

            if (!string.IsNullOrEmpty(Modify_Element))
            {
                // Values are split exactly on commas and not trimmed, so each item must match
                // Modify_Element character for character.
                List<string> Elementlist = Modify_Element.Split(',').ToList();
                data = data.Where(u => Elementlist.Contains(u.Modify_Element));
            }
            if (Modify_Date_Start != null)
            {
                DateTime starTime = Convert.ToDateTime(Modify_Date_Start);
                data = data.Where(u => u.Modify_Date >= starTime);
            }
            if (Modify_Date_End != null)
            {
                DateTime endTime = Convert.ToDateTime(Modify_Date_End);
                // Both date bounds are inclusive.
                data = data.Where(u => u.Modify_Date <= endTime);
            }

            // The count is taken before paging, so it gives the total number of matches, not the
            // size of this page.
            page.totalnum = data.Count();
            //按修改时间倒序分页
            var dataFit = data.OrderByDescending(u => u.Modify_Date).Skip(page.pageSize * (page.pageNum - 1)).Take(page.pageSize);
            var datenew = new { items = dataFit.ToList(), page };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
