/*
 * Answers a paged search over the V_Base_MLFB view. The posted body holds PageParam, parsed as
 * PageInfo, and ItemParam, whose six optional filter strings each add one parameterized AND clause
 * when non-empty. The sort order comes from PageInfo and defaults to newest update first. The
 * filtered SQL, order clause, page info and parameters go to one query call, and the resulting
 * table and page info are returned as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using EMSPR.Model;
using EMSPR.IBLL;
using SPR.WebAPI.Models;
using Newtonsoft.Json;
using System.Web.Http;
using EMSPR.Common;
using System.Transactions;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 基础物料维护
    /// </summary>
    public partial class BaseMLFBController : BaseApiController
    {
        public EMSPR.IBLL.IBase_MLFBService BaseMLFBService { get; set; }
        public EMSPR.IBLL.IBase_MLFB_MDService BaseMLFBMDService { get; set; }
        public EMSPR.IBLL.IBase_MLFB_Vendor_ContactService BaseMLFBVendorContactService { get; set; }
        public EMSPR.IBLL.IV_Base_MLFB_Vendor_ContactService VBaseMLFBVendorContactService { get; set; }
        public IBase_DictionaryService DictionaryService { get; set; }

        [HttpPost]
        public string Post_SearchBaseMLFBManagementList(dynamic obj)
        {
            // PageParam is turned back into text and parsed into PageInfo, which supplies the sort
            // settings and is passed with the query below.
            PageInfo pageinfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder condition = new StringBuilder();
            string order = "";
            string Org1 = obj.ItemParam.Org1;
            string Org2 = obj.ItemParam.Org2;
            string Mlfb_Sort_Option = obj.ItemParam.Mlfb_Sort_Option;
            string Is_Valid = obj.ItemParam.Is_Valid;
            string Active_Time = obj.ItemParam.Active_Time;
            string PG0 = obj.ItemParam.PG0;

            // The constant 1=1 lets every filter be appended the same way, as " and (...)",
            // without checking whether it is the first condition.
            string sql = @" select * from V_Base_MLFB where 1=1 ";
            List<SqlParameter> sqlParas = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(Mlfb_Sort_Option))
            {
                // Sort option uses substring matching: AB is bound as %AB%, so any value
                // containing AB matches, while the other filters require exact equality.
                condition.Append(" and (Mlfb_Sort_Option like  @Mlfb_Sort_Option)");
                sqlParas.Add(new SqlParameter("@Mlfb_Sort_Option", "%" + Mlfb_Sort_Option + "%"));
            }
            if (!string.IsNullOrEmpty(Is_Valid))
            {
                condition.Append(" and (Is_Valid = @Is_Valid)");
                sqlParas.Add(new SqlParameter("@Is_Valid", Is_Valid));
            }
            if (!string.IsNullOrEmpty(Active_Time))
            {
                condition.Append(" and (Active_Time = @Active_Time)");
                sqlParas.Add(new SqlParameter("@Active_Time", Active_Time));
            }
            if (!string.IsNullOrEmpty(PG0))
            {
                condition.Append(" and (PG0 = @PG0)");
                sqlParas.Add(new SqlParameter("@PG0", PG0));
            }
            if (!string.IsNullOrEmpty(Org1))
            {
                condition.Append(" and (Org1 = @Org1)");
                sqlParas.Add(new SqlParameter("@Org1", Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                condition.Append(" and (Org2 = @Org2)");
                sqlParas.Add(new SqlParameter("@Org2", Org2));
            }
            // With no sort column requested, rows are ordered by update_on, newest first.
            if (string.IsNullOrEmpty(pageinfo.sortItem))
            {
                order = " order by update_on desc ";
            }
            else
            {
                EMSPR.Model.Base_MLFB obj_sortItem = new EMSPR.Model.Base_MLFB();
                // The requested column must match a public instance property of Base_MLFB,
                // ignoring case. If none matches, order stays empty and no sort clause is sent.
                System.Reflection.PropertyInfo sortItem = obj_sortItem.GetType().GetProperty(pageinfo.sortItem, System.Reflection.BindingFlags.Instance
                                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase);
                if (sortItem != null)
                {
                    // Only asc, in any letter case, sorts ascending. Any other sort type sorts
                    // descending.
                    if (pageinfo.sortType.ToLower() == "asc")
                    {
                        order = " order by " + pageinfo.sortItem + " ";
                    }
                    else
                    {
                        order = " order by " + pageinfo.sortItem + " desc ";
                    }
                }
            }
            // Filters are joined to the base select, while the order clause is passed separately
            // along with the page info and parameters.
            DataTable dt = pc.ExecuteSkipDataTable(sql + condition, order, pageinfo, "", sqlParas.ToArray());
            datenew = new h<DataTable, PageInfo>(dt, pageinfo);
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
