/*
 * Two POST actions return paged lists, one of offers and one of pre-orders, each optionally
 * filtered by an Mlfb value from the request body. Each builds a select over a view, adds an
 * optional parameterised condition, and passes the query, ordering and paging info to
 * pc.ExecuteSkipDataTable. The resulting table and pageParam are stored in the shared datenew
 * member and wrapped by APIResult.ResponseJson with the shared message and status values.
 */
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.Model;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Http;


namespace SPR.WebAPI.Controllers
{
    public partial class BaseMLFBController : BaseApiController
    {
         [HttpPost]
        public string Post_SearchNewMLFBOfferManagementList(dynamic obj)
        {
            // PageParam is turned back into JSON text and deserialized into PageInfo, which the
            // paging call then uses.
            PageInfo pageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder strWhere = new StringBuilder();
            string strOrderBy = "";
            // A null or empty Mlfb adds no condition, so the whole view is returned page by page.
            string Mlfb = obj.ItemParam.Mlfb;
            // The "where 1=1" base lets each optional condition be appended with a leading "and".
            string sql = @" select distinct Id, Offer_NO, Project_Id, Project_Name, End_User_No, End_User_Name_EN, End_User_Name_CN, Pab_Name, Di_Name, Customer_No, Sold_To_Name_CN, Sold_To_Name_EN, Sold_To_Branch_Code, Sold_To_Province, Sold_To_City, Sold_To_Address_EN, Sold_To_Address_CN, EPC_Name, Key_Account_Name, Special_Agreement_No, Application, Order_Requet_Type, Level_4_Code, Requested_Discount_Off, Special_Discount_Off, Final_Discount_Off, Reason, Currency, Total_Price, Total_Net_Price, Est_Bidding_Date, Est_OI_Date, Est_Delivery_Date, Sales_BA_Name, Valid_Date, DAMEX_File_NO, Is_Cdd, Cdd_Choice, Cdd_NO, Cdd_Expire_Date, Gross_Margin, Category, Round, Is_Win, Is_Bonus, Bonus_Type, Coordinator, CoC, BDM, BD_TL, SM, GM, Created_By, Created_Date, FORMID, Modified_By, Modified_Date, WF_Definition_ID, ProcessName, Incident, Applicant, Is_PK, Is_HK, Is_SK, PK_Profit, HK_Profit, SK_Profit, Status, Sold_To_Contact, Sold_To_Tel from V_Proc_Offer where 1=1 ";
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(Mlfb))
            {
                strWhere.Append(" and (Mlfb = @Mlfb)");
                // The value is bound as @Mlfb rather than written into the SQL text.
                parameters.Add(new SqlParameter("@Mlfb", Mlfb));
            }
            strOrderBy = " order by id desc ";
            // The order clause is passed as a separate argument, so it stays out of the query
            // text. Rows come back with the highest Id first.
            DataTable dt = pc.ExecuteSkipDataTable(sql + strWhere, strOrderBy, pageParam, "", parameters.ToArray());
            datenew = new { dt, pageParam };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

         /// <summary>
         /// Same flow as the offer search, but reads V_Proc_Pre_Order.
         /// </summary>
         [HttpPost]
         public string Post_SearchNewMLFBPre_OrderManagementList(dynamic obj)
         {
             PageInfo pageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
             StringBuilder strWhere = new StringBuilder();
             string strOrderBy = "";
             string Mlfb = obj.ItemParam.Mlfb;

             string sql = @" select distinct Id, Offer_Form_Id, Offer_No, Pre_Order_NO, Est_OI_Date, Est_Delivery_Date, Sales_Name, Offer_Name, Sales_BA_Name, BDM_Name, Approver_Login_ID, FORMID, Status, Created_By, Created_On, Update_By, Update_On from V_Proc_Pre_Order where 1=1 ";
             List<SqlParameter> parameters = new List<SqlParameter>();
             if (!string.IsNullOrEmpty(Mlfb))
             {
                 strWhere.Append(" and (Mlfb = @Mlfb)");
                 parameters.Add(new SqlParameter("@Mlfb", Mlfb));
             }
             strOrderBy = " order by id desc ";
             DataTable dt = pc.ExecuteSkipDataTable(sql + strWhere, strOrderBy, pageParam, "", parameters.ToArray());
             // dt and pageParam are returned together under datenew.
             datenew = new { dt, pageParam };

             return APIResult.ResponseJson(true, message, status, datenew);
         }
    }
}
