/*
 * Two POST search actions that each build a filtered SELECT over a database view and return one
 * page of rows as JSON. Each reads page settings from obj.PageParam and optional filter strings
 * from obj.ItemParam. Every filter that has a value adds an " and" clause plus a matching
 * SqlParameter. The query text, ordering, page info and parameters then go to
 * pc.ExecuteSkipDataTable. The resulting table and PageParam are stored in the class member
 * datenew and returned through APIResult.ResponseJson.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;

#region 增加引用
using Newtonsoft.Json;
using EMSPR.Common;
using SPR.WebAPI.Models;
using EMSPR.IBLL;
using EMSPR.IDAL;
using EMSPR.DALFactory;
using EMSPR.Model;
#endregion

namespace SPR.WebAPI.Controllers
{
    public partial class BaseMLFBController : BaseApiController
    {
        /// <summary>
        /// 新增Mlfb报备管理查询
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchNewMLFBManagementList(dynamic obj)
        {
            // PageParam is deserialized from the string form of obj.PageParam; the same object is
            // passed to ExecuteSkipDataTable and returned to the caller.
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder TxtWhere = new StringBuilder();
            string TxtCommpletedSql = "";

            // Each filter is optional: a null or empty value leaves its clause and parameter out.
            string Mlfb = obj.ItemParam.Mlfb;
            string submitDate_S = obj.ItemParam.submitDate_S;
            string submitDate_E = obj.ItemParam.submitDate_E;

            // "where 1=1" lets every optional clause begin with " and". With only submitDate_S
            // set, the text becomes "... where 1=1  and (submitDate >= @submitDateS)".
            string TxtSqlString = " select * from V_Proc_NewMLFB where 1=1 ";
            List<SqlParameter> list = new List<SqlParameter>();

            if (!string.IsNullOrEmpty(Mlfb))
            {
                // The Mlfb value is matched exactly against Mlfb_Sort_Option, not against a column
                // named Mlfb.
                TxtWhere.Append(" and (Mlfb_Sort_Option = @Mlfb)");
                list.Add(new SqlParameter("@Mlfb", Mlfb));
            }
            if (!string.IsNullOrEmpty(submitDate_S))
            {
                // Both date bounds are inclusive, and the dates are passed as the raw strings
                // received.
                TxtWhere.Append(" and (submitDate >= @submitDateS)");
                list.Add(new SqlParameter("@submitDateS", submitDate_S));
            }
            if (!string.IsNullOrEmpty(submitDate_E))
            {
                TxtWhere.Append(" and (submitDate <= @submitDateE)");
                list.Add(new SqlParameter("@submitDateE", submitDate_E));
            }

            // Ordering is kept apart from the query text and passed as its own argument; newest
            // submissions come first.
            TxtCommpletedSql = " order by submitDate desc ";

            // Every @name appended to TxtWhere needs a SqlParameter in list, so the clauses and
            // parameters must be added together.
            DataTable data = pc.ExecuteSkipDataTable(TxtSqlString + TxtWhere?.ToString(), TxtCommpletedSql, PageParam, "", list.ToArray());
            // datenew is a class member that each call overwrites, not a local.
            datenew = new
            {
                data = data,
                PageParam = PageParam
            };

            // message and status are class members; nothing in this method sets them.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 新增报备单管理查询
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchNewMLFBOrderManagementList(dynamic obj)
        {
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder TxtWhere = new StringBuilder();
            string TxtCommpletedSql = "";

            string Mlfb = obj.ItemParam.Mlfb;

            // DISTINCT merges view rows that are identical across the listed columns. Mlfb is
            // filtered on but is not among them.
            string TxtSqlString = " select distinct Id, Order_NO, Offer_Form_ID, Offer_No, Pre_Order_No, SO_No, SO_Date, Project_Id, Project_Name, End_User_No, End_User_Name_EN, End_User_Name_CN, Pab_Name, Di_Name, Customer_No, Sold_To_Name_CN, Sold_To_Name_EN, Sold_To_Branch_Code, Sold_To_Province, Sold_To_City, Sold_To_Address_EN, Sold_To_Address_CN, EPC_Name, Key_Account_Name, Special_Agreement_No, Application, Order_Requet_Type, Level_4_Code, Requested_Discount_Off, Special_Discount_Off, Final_Discount_Off, Reason, Currency, Total_Price, Total_Net_Price, Est_Bidding_Date, Est_OI_Date, Est_Delivery_Date, Sales_BA_Name, Valid_Date, DAMEX_File_NO, Is_Cdd, Cdd_Choice, Cdd_NO, Cdd_Expire_Date, Gross_Margin, Category, Round, Is_Bonus, Bonus_Type, Coordinator, CoC, BDM, BD_TL, SM, GM, Is_PK, Is_HK, Is_SK, PK_Profit, HK_Profit, SK_Profit, Created_By, Created_Date, FORMID, Modified_By, Modified_Date, WF_Definition_ID, ProcessName, Incident, Applicant, Status, Sold_To_Contact, Sold_To_Tel, Ship_To_Code, Ship_To_Name_CN, Ship_To_Name_EN, Ship_To_Province, Ship_To_City, Ship_To_Address_EN, Ship_To_Address_CN, Ship_To_Contact, Ship_To_Tel from V_Proc_Order where 1=1 ";

            List<SqlParameter> list = new List<SqlParameter>();

            if (!string.IsNullOrEmpty(Mlfb))
            {
                TxtWhere.Append(" and (Mlfb = @Mlfb)");
                list.Add(new SqlParameter("@Mlfb", Mlfb));
            }

            TxtCommpletedSql = " order by id desc ";

            // Same paging call as the MLFB search, ordered by highest id first.
            DataTable data = pc.ExecuteSkipDataTable(TxtSqlString + TxtWhere?.ToString(), TxtCommpletedSql, PageParam, "", list.ToArray());
            datenew = new
            {
                data = data,
                PageParam = PageParam
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
