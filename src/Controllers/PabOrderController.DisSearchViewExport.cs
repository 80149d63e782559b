/*
 * Runs a filtered query over V_PabOrder_Info_Export and returns the rows as a downloadable .xlsx
 * attachment. The caller's roles pick the base query: admins and users with a negative ID get
 * every row with a non-zero Status. Everyone else is limited to their own customer number and
 * branch code, and sub-accounts also to their company name. Optional filters from obj.ItemParam
 * and an optional Ids list add clauses to sbWhere, each with its own SqlParameter, before the
 * ORDER BY. The table goes to ExcelHelper.ExportExport, and the file at the returned path is
 * streamed back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.IO;
using System.Text;
using System.Web.Http;
using System.Web.Mvc;
using System.Data.SqlClient;
using System.Data;
using EMSPR.Model;
using EMSPR.Common;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 分销商出价
    /// </summary>
    public partial class PabOrderController : BaseApiController
    {
        [System.Web.Mvc.HttpPost]
        /// <summary>
        /// 分销商出价导出
        /// </summary>
        public HttpResponseMessage Post_Dis_SearchViewExcelOutput(dynamic obj)
        {
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbOrder = new StringBuilder();
            V_User_Info userInfo = currentUserInfo.GetUserInfo();//当前登录对象
            // Keeps only the caller's roles whose Role_Mark is "admin" in any letter case; one
            // match is enough for the unrestricted query.
            List<Auth_Role> role = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();//管理员角色
            // The filters are read from the dynamic obj.ItemParam by name; a null or empty value
            // skips the matching clause below.
            string projectname = obj.ItemParam.Project_Name;
            string reqno = obj.ItemParam.Req_NO;
            string datestart = obj.ItemParam.Submit_Date_Start;
            string dateend = obj.ItemParam.Submit_Date_End;
            string status = obj.ItemParam.Status;
            string disname = obj.ItemParam.Dis_Name;
            string pabname = obj.ItemParam.Pab_Name;
            string wheresql = obj.ItemParam.FullText;
            // Default query for callers who are not admins. It uses @Dis_NO and
            // @Sold_To_Branch_Code, which only the else branch adds, so the two must change
            // together. The aliases become the DataTable's column names.
            string sql = @"select Req_NO '需求单号',
                        Project_Name '项目名称',
                        PAB_NO '盘厂编号',
                        Pab_Name '询价盘厂',
                        Dis_NO '分销商编号',
                        Dis_Name '报价分销商',
                        Sold_To_Branch_Code '地区牌照',
                        Mlfb '订货号',
                        Feedback_Qty '数量',
                        Siemens_Has_Qty '恒达下单数量', 
                        SprOrders 'SPR Order编号',
                        SprSoNos 'SO编号',
                        Ship_Status '发货状态',
                        StatusName '订单状态',
                        List_Price '含税列表价',
                        total_list_price '含税标折后总金额',                   
                        PG0 'PG0',
                        PG1 'PG1',
                        PG2 'PG2',
                        PG3 'PG3',
                        Dis_Service_Attitude '分销商服务态度',
                        Dis_Rechnology_Level '分销商服务技术水平',
                        Dis_Delivery_Speed '发货速度',
                        Dis_Goods_Good '收货商品完好',
                        Dis_Total_Score '分销商总分数',
                        Modified_Date '更新时间',
                        Created_Date '提交日期',
                        Comments_Closed '关闭原因'   
                        from V_PabOrder_Info_Export where Status!=0 and Dis_NO=@Dis_NO and ISNULL(Sold_To_Branch_Code,'')=@Sold_To_Branch_Code";
            List<SqlParameter> paraList = new List<SqlParameter>();

            //后台管理员可查看所有数据
            if (role.Count > 0 || userInfo.ID < 0)//-50003临时登录，-50001北京测试
            {
                // Same column list without the distributor and branch predicates, so it needs no
                // parameters; keep both column lists identical when either one changes.
                sql = @"select Req_NO '需求单号',
                        Project_Name '项目名称',
                        PAB_NO '盘厂编号',
                        Pab_Name '询价盘厂',
                        Dis_NO '分销商编号',
                        Dis_Name '报价分销商',
                        Sold_To_Branch_Code '地区牌照',
                        Mlfb '订货号',
                        Feedback_Qty '数量',
                        Siemens_Has_Qty '恒达下单数量', 
                        SprOrders 'SPR Order编号',
                        SprSoNos 'SO编号',
                        Ship_Status '发货状态',
                        StatusName '订单状态',
                        List_Price '含税列表价',
                        total_list_price '含税标折后总金额',                     
                        PG0 'PG0',
                        PG1 'PG1',
                        PG2 'PG2',
                        PG3 'PG3',
                        Dis_Service_Attitude '分销商服务态度',
                        Dis_Rechnology_Level '分销商服务技术水平',
                        Dis_Delivery_Speed '发货速度',
                        Dis_Goods_Good '收货商品完好',
                        Dis_Total_Score '分销商总分数',                        
                        Modified_Date '更新时间',
                        Created_Date '提交日期',
                        Comments_Closed '关闭原因'    
                        from V_PabOrder_Info_Export where Status!=0 ";
            }
            else//其他用户判断权限，需要SAP数据
            {
                // A null or empty branch code is sent as "", which matches
                // ISNULL(Sold_To_Branch_Code,''); such users see rows whose code is NULL or empty.
                paraList.Add(new SqlParameter("@Dis_NO", userInfo.Customer_NO));
                paraList.Add(new SqlParameter("@Sold_To_Branch_Code", string.IsNullOrEmpty(userInfo.Sold_To_Branch_Code) ? "" : userInfo.Sold_To_Branch_Code));

                // The company clause goes straight onto sql rather than sbWhere; it still comes
                // before the filters because sbWhere is appended later. A null Sub_Customer_Name
                // becomes "", so only rows with an empty Company_Name match.
                if (userInfo.IsGroup == false)//是子账号
                {
                    //需要判断是否非空，授权时SAP数据可能查询不到
                    sql += " and Company_Name =@Company_Name";
                    paraList.Add(new SqlParameter("@Company_Name", userInfo.Sub_Customer_Name ?? ""));
                }
            }
            if (!string.IsNullOrEmpty(projectname))
            {
                sbWhere.Append(@" and Project_Name like @Project_Name ");
                // Wrapping the text in % gives a contains-match, for example "ABC" becomes
                // "%ABC%". The Req_NO, Dis_Name and Pab_Name filters work the same way.
                paraList.Add(new SqlParameter("@Project_Name", "%" + projectname + "%"));
            }
            if (!string.IsNullOrEmpty(reqno))
            {
                sbWhere.Append(@" and Req_NO like @Req_NO ");
                paraList.Add(new SqlParameter("@Req_NO", "%" + reqno + "%"));
            }
            if (!string.IsNullOrEmpty(datestart))
            {
                // Style 23 turns Created_Date into a fixed-width yyyy-mm-dd string, so the bounds
                // compare as text and must use that same form. Both bounds include the whole day,
                // since the time part is dropped.
                sbWhere.Append(@" and CONVERT(varchar(100), Created_Date, 23) >= @Submit_Date_Start ");
                paraList.Add(new SqlParameter("@Submit_Date_Start", datestart));
            }
            if (!string.IsNullOrEmpty(dateend))
            {
                sbWhere.Append(@" and CONVERT(varchar(100), Created_Date, 23) <= @Submit_Date_End ");
                paraList.Add(new SqlParameter("@Submit_Date_End", dateend));
            }

            if (!string.IsNullOrEmpty(status))
            {
                // Matches the display text in StatusName exactly, not the numeric Status column.
                sbWhere.Append(@" and StatusName = @Status ");
                paraList.Add(new SqlParameter("@Status", status));
            }

            if (!string.IsNullOrEmpty(disname))
            {
                sbWhere.Append(@" and Dis_Name like @Dis_Name ");
                paraList.Add(new SqlParameter("@Dis_Name", "%" + disname + "%"));
            }

            if (!string.IsNullOrEmpty(pabname))
            {
                sbWhere.Append(@" and Pab_Name like @Pab_Name ");
                paraList.Add(new SqlParameter("@Pab_Name", "%" + pabname + "%"));
            }

            //选中的订单id
            if (obj.Ids != null)
            {
                string profileOrderIds = string.Empty;
                // The Ids value is turned into text and stripped of brackets, line breaks and
                // spaces. For example, [ "12", "34" ] becomes "12","34"; the split and quote trim
                // then give @Id0='12' and @Id1='34', and the clause "Id in (@Id0,@Id1)".
                profileOrderIds = obj.Ids.ToString().Replace("[", "").Replace("]", "").Replace("\r", "").Replace("\n", "").Replace(" ", "");
                if (!string.IsNullOrEmpty(profileOrderIds))
                {
                    List<string> idParams = new List<string>();
                    string[] ids = profileOrderIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < ids.Length; i++)
                    {
                        string idName = "@Id" + i;
                        idParams.Add(idName);
                        paraList.Add(new SqlParameter(idName, ids[i].Trim('"', '\'')));
                    }
                    // If Ids is present but yields no entries, as with [] or ",,", the clause 1!=1
                    // makes the export empty instead of returning every row.
                    if (idParams.Count > 0)
                    {
                        sbWhere.Append(" and Id in (" + string.Join(",", idParams) + ")");
                    }
                    else
                    {
                        sbWhere.Append(" and 1!=1");
                    }
                }
                else
                {
                    sbWhere.Append(" and 1!=1");
                }
            }


            // Rows with the later Top_Date_Dis come first, and ties are ordered by the latest
            // Modified_Date.
            sbOrder.Append(" order by Top_Date_Dis DESC, Modified_Date desc ");
            // Base query, filters and ORDER BY are joined in this order, and the parameter list
            // must hold every name they reference.
            var dt = pc.ExecuteDataTable(sql + sbWhere + sbOrder, paraList.ToArray());//执行SQL



            //============导出BGein============
            string fileName = "PabOrderView_" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            //写入excel
            ExcelHelper ecelhepler = new ExcelHelper();//导出帮助类

            // ExportExport returns a file path, and fileName is also used as the download name.
            string stroffice = ecelhepler.ExportExport(fileName, dt);
            // The stream is not closed here because the response body reads from it after the
            // method returns.
            FileStream fs1 = new FileStream(stroffice, System.IO.FileMode.Open);

            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new StreamContent(fs1);
            // The octet-stream type together with an attachment disposition makes clients save the
            // body as a file named fileName.
            response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            response.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };//这是下载文件名


            return response;

            //============导出End============
        }
    }
}
