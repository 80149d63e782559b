/*
 * Returns one page of product change log rows for a form as JSON. Rows are filtered by form id and
 * an optional modify-date range, counted, ordered by ID and paged. The page and the updated paging
 * info are stored in datenew and passed with message and status to APIResult.ResponseJson.
 */
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.Model;
using log4net;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// 根据form获取操作日志记录
        /// </summary>
        [System.Web.Mvc.HttpPost]
        public string Post_ProductChangeLogdata(dynamic obj)
        {
            var query = VPabProductChangeLogService.IQueryable();

            Guid FORMID = obj.ItemParam.FORMID;
            // An empty string means there is no start bound, so no start filter is applied.
            dynamic Modify_Date_Start = obj.ItemParam.Modify_Date_Start == "" ? null : obj.ItemParam.Modify_Date_Start;
            dynamic Modify_Date_End = obj.ItemParam.Modify_Date_End == "" ? null : obj.ItemParam.Modify_Date_End;
            // PageParam is turned back into JSON text and parsed into PageInfo.
            PageInfo pageinfo = JsonConvert.DeserializeObject<EMSPR.Model.PageInfo>(obj.PageParam.ToString());
            query = query.Where(u => u.FORMID == FORMID);
            if (Modify_Date_Start != null)
            {
                DateTime starTime = Convert.ToDateTime(Modify_Date_Start);
                query = query.Where(u => u.Modify_Date >= starTime);
            }
            if (Modify_Date_End != null)
            {
                // Adding 23:59:59 to the end value makes the whole end day count.
                DateTime endTime = Convert.ToDateTime(Modify_Date_End + " 23:59:59");
                query = query.Where(u => u.Modify_Date <= endTime);
            }

            // This counts the filtered rows before paging, so totalnum is the full match count.
            pageinfo.totalnum = query.Count();

            // Ordering by ID keeps pages stable; with pageNum 3 and pageSize 20, the query skips
            // 40 rows and takes 20.
            IQueryable<V_Pab_Product_Change_Log> localList = query.OrderBy(u => u.ID).Skip(pageinfo.pageSize * (pageinfo.pageNum - 1)).Take(pageinfo.pageSize);
            // ToList runs the query here.
            datenew = new EMSPR.Model.h<List<V_Pab_Product_Change_Log>, EMSPR.Model.PageInfo>(localList.ToList(), pageinfo);
            return Models.APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
