/*
 * Serves country lookups from the country dictionary. The POST action narrows the query by a name
 * substring and an optional row limit, while the GET action returns every country. Both put the
 * list under allData and answer through APIResult.ResponseJson with the shared message and status.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EMSPR.IBLL;
using EMSPR.Model;
using SPR.WebAPI.Models;
using System.Transactions;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController: BaseApiController
    {
        #region 国家查询
        /// <summary>
        /// 国家查询
        /// </summary>
        /// <param name="obj">{"Name":"搜索的内容","recordNo":"条数"}</param>
        /// <returns>json数据</returns>
        [HttpPost]
        public string Post_NationList(dynamic obj)
        {
            var list = DicCountryService.IQueryable();
            string nameCn = obj.Name;
            int recordNo = obj.recordNo;
            if (!string.IsNullOrEmpty(nameCn))
            {
                // Filtering comes before Take, so the limit counts matching countries only.
                list = list.Where(u => u.cy_name.Contains(nameCn));
            }
            // Zero means no limit; recordNo 20 keeps up to 20 rows.
            if (recordNo!=0)
            {
                list=list.Take(recordNo);
            }
            // The query runs only at ToList, after every filter is composed.
            datenew = new { allData = list.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_NationList()
        {
            var list = DicCountryService.IQueryable();
            datenew = new { allData = list.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
