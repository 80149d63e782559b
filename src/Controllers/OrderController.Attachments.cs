/*
 * Exposes two order-related operations: one returns the attachment rows linked to an order number
 * as JSON, the other checks that a customer holds a currently valid branch code for every product
 * group in an order's lines. They do not call each other. Both query through the shared `pc`
 * member, and the attachment endpoint also uses the shared `message`, `status` and `datenew`
 * members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        /// <summary>
        /// 获取订单全部附件文件
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_OrderAllAttachment(dynamic obj)
        {
            // A null body returns a parameter-error response without running the query.
            if (obj == null)
            {
                return APIResult.ResponseJson(false, Enum_Message.参数错误, Enum_HttpStatus.RequestError, null);
            }
            
            #region SPR
            LogHelper.WriteLog(typeof(LogHelper), "order_no:" + obj.Order_No);

            // The WHERE on b.order_no drops attachment rows with no matching order, so an unknown
            // order number yields an empty table.
            string strsql = "select a.*,b.order_no from V_Attachment a left join proc_order b on a.formid=b.formid where b.order_no=@order_no";
            SqlParameter[] para = { new SqlParameter("@order_no", Convert.ToString((object)obj.Order_No)) };
            DataTable dt = pc.ExecuteDataTable(strsql, para);
            
            // Writes the shared datenew field, wrapping the table under "data".
            datenew = new { data = dt };

            return APIResult.ResponseJson(true, message, status, datenew);
            #endregion
        }

        /// <summary>
        /// 验证KEY-券码
        /// </summary>
        /// <param name="orderDts"></param>
        /// <returns></returns>
        public int BranchCodeVerfic(List<Proc_Order_DT> orderDts,Proc_Order order)
        {
            // Maps each line's PG0 and Product_Source through ConversionName, drops DB and SE, and
            // deduplicates; for example, groups CP, CP, DB become [CP].
            var pgs = orderDts.AsEnumerable().Select(t => t).Select(u => new { PG = ConversionName(u.PG0, u.Product_Source), PN = u.Mlfb }).Where(u => u.PG != "DB" && u.PG != "SE").Select(u => u.PG).Distinct().ToList();
            // With no groups left, the order passes and 1 is returned.
            if (pgs.Count > 0)
            {
                foreach (var pg in pgs)
                {
                    // Takes only the customer's newest row (by End_Date) whose code maps to @pg,
                    // then keeps it only if today falls in its range; an older valid row cannot
                    // satisfy the check.
                    string strsql = @" with t as 
                                        (select top 1 ID,Sign_Product_Code,Start_Date,End_Date
                                         from Base_Branch_Code
                                         where Customer_NO = @Customer_NO
                                         and(case when Sign_Product_Code = '5SL' then 'CP'
                                                  when Sign_Product_Code = 'PMC' then 'PD'
                                                  when Sign_Product_Code = 'LocalVCB' then 'LMVC'
                                                  when Sign_Product_Code = 'ImportVCB' then 'IMVC'
                                                  when Sign_Product_Code = 'LocalVI' then 'LMVC'
                                                  else Sign_Product_Code
                                                  end) = @pg
                                         order by End_Date desc)
                                    select ID 
                                    from t
                                    where getdate()>=Start_Date and CONVERT(varchar(100), GETDATE(), 23)<=End_Date";

                    SqlParameter[] para = { new SqlParameter("@Customer_NO",order.Customer_No),new SqlParameter("@pg",pg) };
                    DataTable dt = pc.ExecuteDataTable(strsql,para);

                    // The first group without a valid code returns 0, and later groups are not
                    // checked.
                    if (dt.Rows.Count==0)
                    {
                        return 0;
                    }
                }
            }
            return 1;
        }
    }
}
