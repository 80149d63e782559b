/*
 * Returns one page of a project's change-log rows as a JSON response. Optional element-name and
 * modification-date filters are stacked onto one query, the full match count is written into the
 * page info, and then a newest-first page is taken.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {

        [HttpPost]
        public string Post_ChangeLogdata(dynamic obj)
        {
            var queraybale = VDgChangeLogService.IQueryable();
            string Project_NO = obj.ItemParam.Project_NO;
            // An empty string becomes null, so the date filter below is skipped; any other value
            // goes through Convert.ToDateTime and throws if it is not a date.
            var startDate = obj.ItemParam.Modify_Date_Start == "" ? null : obj.ItemParam.Modify_Date_Start;
            var endDate = obj.ItemParam.Modify_Date_End == "" ? null : obj.ItemParam.Modify_Date_End;
            string Modify_Element = obj.ItemParam.Modify_Element;
            PageInfo pageparam= Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfo>((obj.PageParam).ToString());
            queraybale = queraybale.Where(u => u.Project_NO==Project_NO);
            if (!string.IsNullOrEmpty(Modify_Element))
            {
                // Comma-separated names: "A,B" keeps rows whose element is A or B.
                var menbers = Modify_Element.Split(',').ToList();
                queraybale = queraybale.Where(u => menbers.Contains(u.Modify_Element));
            }
            if (startDate != null)
            {
                DateTime starTime = Convert.ToDateTime(startDate);
                queraybale = queraybale.Where(u => u.Modify_Date >= starTime);
            }
            if (endDate != null)
            {
                DateTime endTime = Convert.ToDateTime(endDate);
                queraybale = queraybale.Where(u => u.Modify_Date <= endTime);
            }
            // Counted before paging, so totalnum covers every matching row.
            pageparam.totalnum = queraybale.Count();
            // pageNum is 1-based: pageSize 20 with pageNum 3 skips 40 rows and takes 20.
            var mylist = queraybale.OrderByDescending(u => u.Modify_Date).Skip(pageparam.pageSize * (pageparam.pageNum - 1)).Take(pageparam.pageSize);
            datenew = new h<List<V_DG_Change_Log>, PageInfo>(mylist.ToList(), pageparam);
            return APIResult.ResponseJson(true, message, status, datenew);
        }


    }
}
