/*
 * Exports the MLFB list as an Excel download for admin or coordinator users. The posted filters
 * are turned into an optional, parameterised WHERE clause on V_Base_MLFB. The query result gets
 * display headers and is written to an .xlsx file. That file is streamed back as an attachment.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using EMSPR.Model;
using Newtonsoft.Json;

namespace SPR.WebAPI.Controllers
{
    public partial class BaseMLFBController:BaseApiController
    {
        /// <summary>
        /// this method is used to export the MLFB list to an Excel file.Please make sure your data base connection config is right
        /// </summary>
        [HttpPost]
        public HttpResponseMessage Post_BaseMLFBOutput(dynamic obj)
        {
            // Role marks are upper-cased before comparing, so "admin" or "Coordinator" also pass.
            // Users without either role get an empty 200 OK, not an error status.
            var isPermission=currentUserInfo.GetAuthRoleOrg().Exists((p) => p.Role_Mark.ToUpper() == "ADMIN" || p.Role_Mark.ToUpper()== "COORDINATOR");
            if (!isPermission)
                return new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            // Each filter is read from ItemParam. A null or empty value leaves its condition out
            // of the query entirely.
            string Mlfb_Sort_Option =obj.ItemParam.Mlfb_Sort_Option;
            string Is_Valid = obj.ItemParam.Is_Valid;
            string Active_Time = obj.ItemParam.Active_Time;
            string PG0 = obj.ItemParam.PG0;
            string Org1 = obj.ItemParam.Org1;
            string Org2 = obj.ItemParam.Org2;
            StringBuilder strb = new StringBuilder();
            strb.AppendLine(@"select  Mlfb_Sort_Option, [Mlfb_Sort], [Mlfb_Options], Standard_Discount_Off, Active_Time, Inactive_Time, Update_On,");
            strb.AppendLine(@"        [Description], Profit_Center, Country, GA_Price, GA_Currency, List_Price, List_Price_Currency, Min_Qty,");
            strb.AppendLine(@"        Is_Valid, Material_Status, PG0, PG1, PG2, PG3, PG4, PG5, PG6, PG7, SK_Cost, PK_Cost, HK_Cost, Org1, Org2,");
            strb.AppendLine(@"        Dist_Channel, Sales_Org, Mlfb_Print, Material_Group, Item_Category, GBK, Product_Hierarchy, Vendor_Name,");
            strb.AppendLine(@"        Vendor_NO, Price_Group, Price_Unit, Order_Price_Unit, Material_Pricing_Group, X, Aun, Y, Bun,");
            strb.AppendLine(@"        Measurement_Unit_Text_A, Measurement_Unit_Text_B, Material_Source, Create_On, Description_CN");
            strb.AppendLine(@"from    V_Base_MLFB");
            // The constant true condition lets every optional filter below be appended as " and
            // (...)" without tracking whether it is the first one.
            strb.AppendLine(@"where   1 = 1");
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(Mlfb_Sort_Option))
            {
                strb.Append(" and (Mlfb_Sort_Option like  @Mlfb_Sort_Option)");
                // The wildcards make this a contains match. For example, "6ES7" becomes "%6ES7%"
                // and matches any sort option holding that text. The other filters compare for
                // exact equality.
                paraList.Add(new SqlParameter("@Mlfb_Sort_Option", "%" + Mlfb_Sort_Option + "%"));
            }
            if (!string.IsNullOrEmpty(Is_Valid))
            {
                strb.Append(" and (Is_Valid = @Is_Valid)");
                paraList.Add(new SqlParameter("@Is_Valid", Is_Valid));
            }
            if (!string.IsNullOrEmpty(Active_Time))
            {
                strb.Append(" and (Active_Time = @Active_Time)");
                paraList.Add(new SqlParameter("@Active_Time", Active_Time));
            }
            if (!string.IsNullOrEmpty(PG0))
            {
                strb.Append(" and (PG0 = @PG0)");
                paraList.Add(new SqlParameter("@PG0", PG0));
            }
            if (!string.IsNullOrEmpty(Org1))
            {
                strb.Append(" and (Org1 = @Org1)");
                paraList.Add(new SqlParameter("@Org1", Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                strb.Append(" and (Org2 = @Org2)");
                paraList.Add(new SqlParameter("@Org2", Org2));
            }
            

            #region 表头

            // The header holds 52 names, one for each of the 52 selected columns and in the same
            // order. For example, Org1 and Org2 appear as SI and LP. When adding, removing or
            // reordering a column in the select, edit this list in step.
            string head = @"MLFB,Mlfb Sort,Mlfb Options,标准折扣,激活时间,失效时间,修改时间,描述,利润中心,产地,成本价,成本价币种,卖价,卖价币种,最小起订量,是否可用,物料状态,PG0,PG1,PG2,PG3,PG4,PG5,PG6,PG7,SK,PK,HK,SI,LP,分销渠道,销售组织,Mlfb_Print,物料组,Item Category,GBK,产品结构,供应商名称,供应商编号,价格组,Price Unit,Order Price Unit,MPG,X,Aun,Y,Bun,AUn的描述,BUn的描述,物料来源,创建时间,中文描述";
            #endregion
            // Only the filters that were supplied have both a placeholder in the SQL and a
            // matching entry in the parameter array.
            DataTable dt = pc.ExecuteDataTable(strb.ToString(),paraList.ToArray());
            // The file name is built from the current local time, e.g. MLFB20240105031522.xlsx. It
            // is reused below as the download name.
            string fileName ="MLFB" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            EMSPR.Common.ExcelHelper excel = new EMSPR.Common.ExcelHelper();
            excel.RenameTable(dt, head);
            string file =excel .ExportExport(fileName,dt);
            // The stream opened on the generated file is handed to the response content, which
            // reads it when the body is sent.
            FileStream fs = new FileStream(file, FileMode.Open);
             
           
            HttpResponseMessage httpResponseMessage = new HttpResponseMessage(HttpStatusCode.OK);
            httpResponseMessage.Content = new StreamContent(fs);
            httpResponseMessage.Content.Headers.ContentType =
            new MediaTypeHeaderValue("application/octet-stream");
            httpResponseMessage.Content.Headers.ContentDisposition =
            new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return httpResponseMessage;
        }
    }
}
