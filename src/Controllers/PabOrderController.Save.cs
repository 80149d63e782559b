/*
 * Holds the PAB order endpoints: saving an order header with its detail lines, reading one order
 * through four views, deleting an order, and listing a PAB's distributors with their current
 * agreement type. Each method writes its outcome into the shared message, status and datenew
 * members and returns them through APIResult.ResponseJson with a first argument of true. Saving
 * builds a dictionary of table names to entities and passes the add or edit choice to
 * PabOrderService.SaveData. The other methods query by FORMID or PAB number.
 */
using log4net;
using EMSPR.Common;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Http;
using SPR.WebAPI.Models;


/// <summary>
/// 业务类名:PAB订单接口
/// 作用:申请单数据维护 及相关业务逻辑
/// </summary>
namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController

    {
        #region PAB订单申请单操作(保留暂未有用)
        /// <summary>
        /// PAB下订单
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public string Post_SavePabOrder(dynamic obj)
        {

            //获取前端传过来的参数

            Proc_Pab_Order order = JsonConvert.DeserializeObject<Proc_Pab_Order>(obj.orderInfo.ToString());

            List<Proc_Pab_Order_DT> dt = JsonConvert.DeserializeObject<List<Proc_Pab_Order_DT>>(obj.dtInfo.ToString());

            //获取当前登录用户
            V_User_Info userinfo = currentUserInfo.GetUserInfo();
            #region 表单ID处理
            // Starts as an insert and switches to edit only when a row with the same FORMID
            // already exists.
            EMSPR.Common.SaveDataOperation type = SaveDataOperation.add;

            // A request number is drawn from snl.Getnumcode only when the client sent none, so an
            // existing ReqID is kept on re-save.
            if (order != null && string.IsNullOrEmpty(order.ReqID))
            {
                order.ReqID = snl.Getnumcode("PabReqID","REQID","","年月日",4);
            }
            #endregion

            #region PAB订单数据处理
            //PAB订单基本信息处理
            if (order != null)
            {
                // Modified stamps are set for both new and existing orders.
                order.Modified_Date = DateTime.Now;
                order.Modified_By = userinfo.ID;
                //判断当前数据是否已存在
                var orderIsExist = PabOrderService.FindEntityByNoTracking(u => u.FORMID == order.FORMID);
                // The FORMID lookup decides between add and edit. The creation fields, PAB_NO and
                // status are filled only for a new order.
                if (orderIsExist == null)
                {
                    //// 如果申请单不存在
                    order.PAB_NO = userinfo.PAB_NO.ToString();

                    // A creation date sent by the client is kept. Only the unset default value is
                    // replaced with now.
                    if (order.Created_Date == default(DateTime))
                    {
                        order.Created_Date = DateTime.Now;
                    }

                    order.Created_By = userinfo.ID;
                    // A new order enters status 0, and Staus0_Date records when it did.
                    order.Status = 0;
                    order.Staus0_Date = DateTime.Now;

                    // Each detail line is tied to the header's FORMID and gets Ship_Status 0.
                    dt.ForEach(u =>
                    {
                        u.Ship_Status = 0;
                        u.FORMID = order.FORMID;

                    });

                }
                else
                {
                    // The edit branch resets detail lines the same way, so every save leaves all
                    // lines at Ship_Status 0.
                    dt.ForEach(u =>
                    {
                        u.Ship_Status = 0;
                        u.FORMID = order.FORMID;

                    });
                    type = SaveDataOperation.edit;
                }

                //把数据放入字典,准备保存
                Dictionary<string, object> listTable = new Dictionary<string, object>();
                // The keys name the tables that SaveData writes, one for the header and one for
                // the detail list.
                listTable.Add("Proc_Pab_Order", order);
                listTable.Add("Proc_Pab_Order_DT", dt);

                //保存到数据库
                string result = PabOrderService.SaveData(type, listTable, order.FORMID.ToString());

                // Only the exact string "ok" counts as success.
                message = result == "ok" ? Enum_Message.MSG_SAVE_SUCCESS : Enum_Message.MSG_SAVE_FAIL;
            }
            else
            {
                // With no order, nothing is saved and only the no-parameter message is returned.
                message = Enum_Message.MSG_NO_PARAM;

            }


            #endregion


            // datenew is not set here, so it carries whatever the member already holds.
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 获取PAB订单信息
        /// </summary>
        /// <param name="formid">订单ID</param>
        /// <returns>订单信息json字符串</returns>
        [System.Web.Mvc.HttpGet]
        public string Get_GetPabOrderDetils(string formid)
        {
            // A formid that is not a valid GUID makes the constructor throw before any query runs.
            Guid form = new Guid(formid);
            DataTable dt = pc.ExecuteDataTable(" select * from V_PabOrder_BaseInfo a  where a.formid='" + form + "' ");  //订单详情--动态字段
            DataTable dt1 = pc.ExecuteDataTable(" select * from V_PabOrder_DT where formid='" + form + "' order by Sort_No");    //物料明细
            DataTable dt2 = pc.ExecuteDataTable(" select * from V_PabOrderDT_BatchOrder where formid='" + form + "' order by Order_Date");  //订单状态   -1：部分订单  0：部分发运   1：全部发运完成   2：取消订单
            DataTable dt3 = pc.ExecuteDataTable(" select * from V_PabOrderDT_BatchShip where formid='" + form + "' order by Ship_Date");  //物流状态  -1：部分订单  0：部分发运   1：全部发运完成   2：取消订单
            // The four tables are returned together under rows as dt (header), dt1 (materials),
            // dt2 (order batches) and dt3 (shipments).
            datenew = new { rows = new { dt, dt1, dt2, dt3 } };
            //生成API接口JSON返回信息
            return APIResult.ResponseJson(true, message, status, datenew);

        }




        /// <summary>
        /// 订单信息删除(删除申请单和物料数据)
        /// </summary>
        /// <param name="formid">订单ID</param>
        /// <returns></returns>
        [System.Web.Mvc.HttpGet]
        public string Get_PabOrder_Delete(string formid)
        {
            Guid form = new Guid(formid);
            // Only the header delete count is checked. The detail rows are then deleted by the
            // same FORMID.
            int result = PabOrderService.Delete(u => u.FORMID == form);
            PabOrderDtService.Delete(u => u.FORMID == form);
            // Only a negative count sets the error message. Zero, meaning nothing matched, leaves
            // the message as it is.
            if (result < 0)
            {
                message = Enum_Message.MSG_DELETE_ERROR;
            }


            // rows is the header delete count.
            datenew = new { rows = result };
            //生成API接口JSON返回信息
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        //// PAB升级下拉获取经销商
        /// </summary>
        /// <returns></returns>
        [System.Web.Mvc.HttpGet]
        public string Get_DistributorByPab(string pabNo)
        {
            if (string.IsNullOrEmpty(pabNo))
            {
                // With an empty pabNo, no query runs and datenew is left unchanged.
                message = Enum_Message.MSG_NO_PARAM;
            }
            else
            {
                string fyear = "";
                // The fiscal year code is the two-digit year, rolled forward for October to
                // December. In November 2024 it is 24+1, giving "FY25". In March 2024 it is
                // "FY24".
                int yearValue = DateTime.Now.Year % 100;
                if (DateTime.Now.Month > 9)
                {
                    fyear = "FY" + (yearValue + 1);
                }
                else
                {
                    fyear = "FY" + yearValue;
                }

                // Valid distributors of this PAB are split into branch entries, named from
                // non-group users with the same branch code, and head-office entries without a
                // branch, named from group users and skipped when the distributor already has a
                // branch entry. These are tagged IsGroup 0 or 1 and left-joined to a currently
                // dated agreement of type '0002' in this fiscal year. Branch codes are compared
                // after prefixing '0000' and keeping the last ten characters. Distributors without
                // an agreement remain with a null Agree_Name.
                string sql = @" WITH agreement AS (
                               SELECT a.* FROM V_Proc_Pab_Distributor a left join base_sold_to b on a.dis_no=b.cusomer_no
                                WHERE a.PAB_NO=@PabNo and a.is_valid=1 and isnull(a.is_deleted,0) =0 and b.is_valid=1
                             ),
                             suboffice AS (
	                            SELECT DISTINCT a.Dis_NO,a.Sold_To_Branch_Code,v.Customer_NO,v.Sub_Customer_Name
	                            FROM agreement a
	                            LEFT JOIN dbo.V_User_Info v ON a.Dis_NO=v.Customer_NO and a.Sold_To_Branch_Code=v.Sold_To_Branch_Code 
										                        AND v.IsGroup=0 AND V.IS_VALID=1
		                        WHERE isnull(a.Dis_NO,'')!='' AND isnull(a.Sold_To_Branch_Code,'')!=''
		                        ),
                            headoffice AS (
	                            SELECT DISTINCT a.Dis_NO,v.Company_Name
	                            FROM agreement a
	                            LEFT JOIN dbo.V_User_Info v ON a.Dis_NO=v.Customer_NO 
										                        AND v.IsGroup=1 AND V.IS_VALID=1
	                            WHERE  isnull(a.Dis_NO,'')!='' and isnull(a.Sold_To_Branch_Code,'')=''
		                        AND a.Dis_NO NOT IN (SELECT Dis_NO FROM suboffice)
                            ),
                            disno AS ( SELECT DISTINCT *
								FROM (
									SELECT distinct 0 IsGroup,Dis_NO,Sold_To_Branch_Code,Sub_Customer_Name Company_Name 
									FROM suboffice 
									UNION ALL
									SELECT distinct 1 IsGroup,Dis_NO,'' Sold_To_Branch_Code,Company_Name FROM headoffice
								) t
							)
							SELECT DISTINCT dis.*,dic.Name Agree_Name
							FROM disno dis
							LEFT JOIN dbo.Base_Agreement ag ON ag.Factory_ID=@PabNo and ISNULL(dis.Dis_NO,'')=ISNULL(ag.Dis_NO,'') 
                            AND ISNULL(right('0000'+dis.Sold_To_Branch_Code,10),'')=ISNULL(right('0000'+ag.Sold_To_Branch_Code,10),'')
							AND ag.Request_Type_Code='0002' AND ag.FYear_Code=@FYear_Code and ag.start_date<=getdate() and ag.end_date>=CONVERT(varchar(100), GETDATE(), 23)
							LEFT JOIN dbo.Base_Dictionary dic ON dic.Type='AGREE_TYPE' AND ag.Request_Type_Code=dic.Code";
                // @PabNo filters both the distributors and the agreement's Factory_ID, and
                // @FYear_Code carries the fiscal year computed above.
                SqlParameter[] para ={
                                         new SqlParameter("@PabNo",pabNo),
                                         new SqlParameter("@FYear_Code",fyear)
                                     };
                var result = pc.ExecuteDataTable(sql, para);
                // rows is the result DataTable.
                datenew = new { rows = result };
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

    }
}
