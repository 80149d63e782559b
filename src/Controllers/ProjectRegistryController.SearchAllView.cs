/*
 * Serves a paged search over the project registry view. It reads paging settings and an optional
 * name filter from the posted object, then filters and de-duplicates the rows and counts them. It
 * then orders the rows and returns one page, together with the updated page info, as a JSON
 * result.
 */
using EMSPR.Common.OrderBy;
using EMSPR.Model;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace SPR.WebAPI.Controllers
{
    public partial class ProjectRegistryController : BaseApiController
    {
        #region 搜索项目登记表

        [System.Web.Http.HttpPost]
        public string Post_SearchAllView(dynamic obj)
        {
            // PageParam arrives as JSON text and becomes the paging and sorting settings; the
            // search text comes from ItemParam.Project_Name_CN.
            PageInfo objPageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            string _fullText = obj.ItemParam.Project_Name_CN;
            #region 分页返回
            //*************筛选******************//
            currentUserInfo.GetUserInfo();
            currentUserInfo.GetAuthRoleOrg();
            IQueryable<V_Project_Registry> objiqueryable = VProjectRegistryService.IQueryable();
            
            //项目名称搜索条件
            if (!string.IsNullOrEmpty(_fullText))
            {
                // One search text is matched against both the Chinese and English names, so a hit
                // in either name keeps the row.
                objiqueryable = objiqueryable.Where(u => u.Project_Name_CN.Contains(_fullText) || u.Project_Name_EN.Contains(_fullText));
            }
            objiqueryable = objiqueryable.Distinct();
            var potential_Volume = objiqueryable.Sum(u => (decimal?)u.Potential_Volume) ?? 00;
            // Each project number is wrapped as a Unicode literal with inner quotes doubled, so
            // AB'1 becomes N'AB''1', and the literals are joined with commas for the IN list
            // below.
            string projectnos = string.Join(",", objiqueryable.Select(u => u.Project_NO).ToList().Select(no => "N'" + Convert.ToString(no).Replace("'", "''") + "'"));
            DataTable object22 = null;
            if (!string.IsNullOrEmpty(projectnos))
            {
                object22 = pc.ExecuteDataTable(@"select sum(Approved_Offer_Total_Net_Price) Approved_Offer_Total_Net_Price,
sum(Win_Offer_Total_Net_Price) Win_Offer_Total_Net_Price,sum(Approved_Order_Total_Net_Price) Approved_Order_Total_Net_Price
 from  Project_ETL_Summary   where Project_NO in (" + projectnos + ")");
                if (object22.Rows.Count > 0)
                {
                    var offerTotalPrice = object22.Rows[0]["Approved_Offer_Total_Net_Price"].ToString();
                    var offerTotalPriceWin = object22.Rows[0]["Win_Offer_Total_Net_Price"].ToString();
                    var orderTotalPrice = object22.Rows[0]["Approved_Order_Total_Net_Price"].ToString();
                }
            }

            #region 总条数
            // The count is taken before ordering and paging, so totalnum reflects every match, not
            // just the returned page.
            objPageInfo.totalnum = (objiqueryable.ToList()).Count();
            #endregion

            //排序
            if (string.IsNullOrEmpty(objPageInfo.sortItem))
            {
                objiqueryable = objiqueryable.OrderByDescending(u => u.ID);
            }
            else
            {
                objiqueryable = objiqueryable.OrderBySelf(objPageInfo.sortItem, objPageInfo.sortType);
            }

            //返回部分列
            IQueryable<V_Project_Registry> partcolumn = objiqueryable.Skip(objPageInfo.pageSize * (objPageInfo.pageNum - 1)).Take(objPageInfo.pageSize);

            // dt holds the page cut above: with pageSize 20 and pageNum 3 it skips 40 rows and
            // takes rows 41–60.
            datenew = new { dt = partcolumn.ToList<V_Project_Registry>(), pageinfo = objPageInfo };
            return Models.APIResult.ResponseJson(true, message, status, datenew);
            #endregion
        }
        #endregion
    }
}
