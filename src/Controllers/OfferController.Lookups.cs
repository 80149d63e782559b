/*
 * Serves offer lookup and export requests. Ship-to addresses, regional contacts and branch codes
 * are read for a customer. An offer is closed by a status update. Product rows are returned for a
 * list of codes, and an offer's line items are exported to Excel. Each action sets the shared
 * message, status and datenew fields and passes them to APIResult. The ship-to lookup goes through
 * VShipToInfoService, and all other reads and writes go through pc. The two ConversionName
 * overloads map product group codes.
 */
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;


using EMSPR.Common;



namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {

        [HttpGet]
        public ResultData Get_ShipTo(string PAB_NO = "", string Cusomer_NO = "")
        {
            // The query stays unexecuted until the ToList below, so each Where added here is
            // combined into one query.
            var list = VShipToInfoService.IQueryable();
            

            var cusotmerNo = Cusomer_NO;
            var pabNo = PAB_NO;
            // With neither key given, the action returns early with the parameter message and adds
            // no data.
            if (string.IsNullOrEmpty(cusotmerNo) && string.IsNullOrEmpty(pabNo))
            {
                message = Enum_Message.showfail_message_parameterr;
                return APIResult.ResponseData(true, message, status, datenew);
            }

            if (!string.IsNullOrEmpty(cusotmerNo) && string.IsNullOrEmpty(pabNo))
            {
                list = list.Where(u => u.Cusomer_NO == cusotmerNo);
            }

            if (!string.IsNullOrEmpty(pabNo) && string.IsNullOrEmpty(cusotmerNo))
            {
                list = list.Where(u => u.PAB_NO == pabNo);
            }

            if (!string.IsNullOrEmpty(cusotmerNo) && !string.IsNullOrEmpty(pabNo))
            {
                // When both keys are given, a row matches either one, not both.
                list = list.Where(u => u.PAB_NO == pabNo || u.Cusomer_NO == cusotmerNo);
            }



            var authUserRole = this.currentUserInfo.GetAuthRoleOrg();
            // Only the first role entry is used for the organisation filter. A user with no
            // entries falls back to the fixed codes here and on the next line.
            string org1 = authUserRole.Count > 0 ? authUserRole[0].Org1 : "0001";
            string org2 = authUserRole.Count > 0 ? authUserRole[0].Org2 : "00010001";
            if (!string.IsNullOrEmpty(org1))
            {
                list = list.Where(u => u.Org1 == org1);
            }

            if (!string.IsNullOrEmpty(org2))
            {
                list = list.Where(u => u.Org2 == org2);
            }

            // The result is ordered by ship-to address code before it is returned.
            datenew = new { data = list.OrderBy(u => u.Ship_To_Address_Code).ToList() };
            return APIResult.ResponseData(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_SalesRegionBA(string Cusomer_NO)
        {
            if (!string.IsNullOrEmpty(Cusomer_NO))
            {
                // The customer number is wrapped in % for a contains match, so any % or _ in it
                // also acts as a wildcard.
                SqlParameter[] param = { new SqlParameter("@Cusomer_NO", "%" + Cusomer_NO + "%") };
                // Name joins the profile user name and the description. Only the description is
                // null-guarded, so a missing profile row makes Name null under default null
                // concatenation.
                DataTable dt = pc.ExecuteDataTable(@"select User_Name_CN+' | '+isnull(a.description,'')  Name,c.ID Code from Base_Sold_To_Regional_BA a
left join Auth_Internal_User_Profile b on a.ba_login_id=b.login_id
left join auth_user c on a.ba_login_id=c.login_id 
where a.cusomer_no like @Cusomer_NO
", param);
                datenew = new { data = dt };
            }
            else
            {
                message = Enum_Message.showfail_message_parameterr;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

    


        /// <summary>
        /// Maps source PG0 codes to short codes, and returns any other value unchanged. Both
        /// "LocalVCB" and "LocalVI" map to "LMVC".
        /// </summary>
        private string ConversionName(string pg0)
        {
            var reName = pg0;
            switch (pg0)
            {
                case "5SL":
                    reName = "CP";
                    break;
                case "PMC":
                    reName = "PD";
                    break;
                case "LocalVCB":
                    reName = "LMVC";
                    break;
                case "ImportVCB":
                    reName = "IMVC";
                    break;
                case "LocalVI":
                    reName = "LMVC";
                    break;
                default:
                    break;
            }

            return reName;
        }

        /// <summary>
        /// Passes CP, PD, DB and SE through unchanged. MVC is split by country: ("MVC", "import")
        /// gives "IMVC", and ("MVC", null) gives "LMVC". Any other code gives "".
        /// </summary>
        private string ConversionName(string pg0, string country)
        {
            string reName = "";
            switch (pg0)
            {
                case "CP":
                case "PD":
                case "DB":
                case "SE":
                    reName = pg0;
                    break;
                case "MVC":
                    if (country != null && country.Equals("Import", StringComparison.CurrentCultureIgnoreCase))
                    {
                        reName = "IMVC";
                    }
                    else
                    {
                        reName = "LMVC";
                    }
                    break;
                default:
                    break;
            }

            return reName;
        }

        [HttpGet]
        public string Get_VendorBranchCode(string customerNo)
        {
            if (string.IsNullOrEmpty(customerNo))
            {
                message = Enum_Message.showfail_message_parameterr;
            }
            else
            {

                // The office join pads both sides and compares fixed-width keys: the last 10
                // characters of the customer number, a hyphen, and the last 3 characters of the
                // dictionary code, 14 in all. Customer "12345678" with code "X001" gives
                // "0012345678-001". Offices with no match get only the fixed suffix, because
                // isnull turns the name into "".
                string sql = @"select distinct b.*,isnull(d.Name,'')+N'办事处' as OfficeName
                            from base_sold_to_branch_code b
                            LEFT JOIN Base_Dictionary d on d.Type='MAIN_OFFICE' and right('0000'+b.Branch_Code_NO,14)=right('0000'+customer_no,10)+'-'+RIGHT(d.Code,3) 
                            where b.customer_no=@customer_no ";


                SqlParameter[] paras ={
                                          new SqlParameter("@customer_no",customerNo)
                                      };

                DataTable dt = pc.ExecuteDataTable(sql, paras);

                datenew = new { data = dt };

            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #region OfferClose
        public string Get_OfferColse(string formid)
        {
            // A null or malformed formid throws here, before any database call.
            Guid id = new Guid(formid);
            // Only a negative return count sets the close failure message. Zero rows updated keeps
            // the current message.
            if (pc.ExecuteNonQuery("update proc_offer set status=7  where formid='" + id + "'") < 0)
            {
                message = Enum_Message.showfail_message_close;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        public string Post_MLFBPrice(object obj)
        {
            // The request body must carry an "mlfbs" array of strings.
            List<string> mlfbs = ((dynamic)obj).mlfbs.ToObject<List<string>>();

            string strSql = @" select d.*,b.Mlfb_Sort_Option,b.Description_CN Description,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,b.Standard_Discount_Off,b.List_Price,b.List_Price_Currency,b.GA_Price,b.GA_Currency,b.Country,'1' Standard,b.Is_Valid,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status 
                            from V_MLFBInfo_Nocheck b  left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
                            left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id ";

            // The whole view is loaded with no filter, and matching happens in memory below.
            var baseMlfbs = pc.ExecuteDataTable(strSql);

            // Clone copies only the columns, giving an empty table with the same schema.
            var filterDatas = baseMlfbs.Clone();

            // The join keeps the order of the requested codes. A code listed twice yields its rows
            // twice, and a code with no match is dropped.
            var query = from mlfb in mlfbs
                        join baseMlfb in baseMlfbs.AsEnumerable() 
                        on mlfb.ToString() equals baseMlfb.Field<string>("Mlfb_Sort_Option")
                        select baseMlfb;

            foreach (var row in query)
            {
                // Values are copied through ItemArray because a DataRow cannot belong to two
                // tables.
                filterDatas.Rows.Add(row.ItemArray);
            }

            datenew = new { data = filterDatas  };
                return APIResult.ResponseJson(true, message, status, datenew);

          }

        /// <summary>
        /// 创建报价单时物料下载模版
        /// </summary>
        [HttpPost]
        public HttpResponseMessage Post_OfferDTOutput(object obj)
        {
            string formId = ((dynamic)obj).formid;
            string roleName = ((dynamic)obj).roleName;
            // The acting role is resolved before the switch, which throws if it returns null.
            roleName = currentUserInfo.GetActingRoleMark(roleName);
            string Offer_NO = ((dynamic)obj).Offer_NO;

            string strSql = "";
            string strTitle = "";

            // Each column list has the same number of entries, in the same order, as its title
            // list. Percentage columns are divided by 100 in SQL.
            switch (roleName.ToUpper())
            {
                case "SALES":
                case "BDM":
                case "DGM":
                case "SM":
                    strSql = "Sort_No ,Mlfb, Description, Initial_Qty ,Approval_Qty, List_Price ,Total_List_Price ,Standard_Discount_Off/100 , Initial_Special_Discount_Off/100 ,Approval_Special_Discount_Off/100 ,A_Grade  ,Product_Source ,Net_Price ,Total_Net_Price";
                    strTitle = "No.,产品型号,产品描述,申请数量,待审批数量,列表价（含税）,总金额,标准折扣,申请特殊折扣,审批特殊折扣,A-Grade,产地,净单价,总净价";
                    break;
                case "COORDINATOR":
                case "GM":
                case "ADMIN":
                    strSql = "Sort_No ,Mlfb, Description, Initial_Qty ,Approval_Qty, List_Price ,Total_List_Price ,Standard_Discount_Off/100 , Initial_Special_Discount_Off/100 ,Approval_Special_Discount_Off /100,A_Grade ,GA_Price,GA_Currency ,Product_Source ,Net_Price ,Total_Net_Price,Gross_Margin/100,Gross_Margin_After_SGA/100,HK_Cost,HK_Margin,SK_Cost,SK_Margin,PK_Cost,PK_Margin";
                    strTitle = "No.,产品型号,产品描述,申请数量,待审批数量,列表价（含税）,总金额,标准折扣,申请特殊折扣,审批特殊折扣,A-Grade,成本,成本币种,产地,净单价,总净价,利润,特殊成本后利润,HK_Cost,HK_Margin,SK_Cost,SK_Margin,PK_Cost,PK_Margin";
                    break;
                case "COC":
                    strSql = "Sort_No, Mlfb, Description ,Initial_Qty, Approval_Qty,List_Price, Total_List_Price ,  PG0 ,PG1, PG2 ,PG3 ";
                    strTitle = "No.,产品型号,产品描述,申请数量,待审批数量,列表价（含税）,总金额,PG0,PG1,PG2,PG3";
                    break;
                case "PM":
                    strSql = "Sort_No ,Mlfb, Description, Initial_Qty ,Approval_Qty,Product_Source";
                    strTitle = "No.,产品型号,产品描述,申请数量,待审批数量,产地";
                    break;
                default:
                    strSql = "Sort_No ,Mlfb, Description, Initial_Qty ,Approval_Qty, List_Price ,Total_List_Price ,Standard_Discount_Off/100 , Initial_Special_Discount_Off/100,Approval_Special_Discount_Off/100 ,A_Grade  ,Product_Source ,Net_Price ,Total_Net_Price";
                    strTitle = "No.,产品型号,产品描述,申请数量,待审批数量,列表价（含税）,总金额,标准折扣,申请特殊折扣,审批特殊折扣,A-Grade,产地,净单价,总净价";
                    break;
            }


            bool bll=false;
            var authUser = currentUserInfo.GetAuthUser();

            if (authUser != null)
            {
                var userId = authUser.Login_ID;
                if (!string.IsNullOrEmpty(userId))
                {
                    SqlParameter[] countParas ={
                                                   new SqlParameter("@formid", formId ?? string.Empty),
                                                   new SqlParameter("@userId", userId)
                                               };
                    // Counts key accounts starting with "KA" for this offer where the user is
                    // listed as order sales but not as offer sales. Count always returns one row.
                    var result = int.Parse(pc.ExecuteDataTable(@"select count(b.id) from proc_offer a left join base_keyaccount b on a.key_account_name=b.ka_no
                                                     where a.key_account_name like 'KA%' AND a.formid=@formid
                                                     and b.ordersales like '%'+@userId+'%' and b.offersales not like '%'+@userId+'%'", countParas).Rows[0][0].ToString());

                    if (result > 0)
                    {
                        bll = true;
                    }
                }
            }

            // For such users, the discount, grade and net price columns are replaced by a fixed
            // text literal under the same column names.
            if (bll)
            {
                strSql = "Sort_No ,Mlfb, Description, Initial_Qty ,Approval_Qty, List_Price ,Total_List_Price ,Standard_Discount_Off/100 , N'审批中' as Initial_Special_Discount_Off ,N'审批中' as Approval_Special_Discount_Off ,N'审批中' as A_Grade  ,Product_Source ,N'审批中' as Net_Price ,N'审批中' as Total_Net_Price";
            }


            SqlParameter[] paras ={
                                      new SqlParameter("@formid", formId ?? string.Empty)
                                  };
            // Only the fixed column lists above reach the SQL text, and formid is passed as a
            // parameter.
            DataTable dt = pc.ExecuteDataTable(@" select "+strSql+"  from V_Offer_DT where formid=@formid order by sort_no ", paras);

            // The file name is Offer_NO followed by a fixed suffix and a timestamp.
            string fileName = Offer_NO + "物料清单" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";

            EMSPR.Common.ExcelHelper eh = new EMSPR.Common.ExcelHelper();

            eh.RenameTable(dt, strTitle);

            // ExportByRole writes the workbook and returns its path, which is then opened for
            // reading. The stream is handed to the response content, which disposes it with the
            // response.
            FileStream fileStream = new FileStream(eh.ExportByRole(fileName, dt, "Offer", roleName.ToUpper(),Offer_NO), FileMode.Open);

            HttpResponseMessage httpResponseMessage = new HttpResponseMessage(HttpStatusCode.OK);
            httpResponseMessage.Content = new StreamContent(fileStream);
            // The octet-stream type and the attachment disposition make the client save the file
            // under fileName.
            httpResponseMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            httpResponseMessage.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };

            return httpResponseMessage;

           
        }
    }
}
