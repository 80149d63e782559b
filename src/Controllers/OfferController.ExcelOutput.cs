/*
 * Builds a filtered offer query from a dynamic request, runs it, writes the rows into an Excel
 * workbook and streams that file back as a download. Filter values come from obj.ItemParam. The
 * base query depends on role: admin users or a negative user ID see all non-draft offers, while
 * everyone else sees only offers where they hold one of seven roles. Each non-empty filter then
 * adds one condition to a StringBuilder, and the base SQL and the conditions are joined only at
 * execution. ExcelHelper.ExportExport turns the result table into a file, and the path it returns
 * is opened and sent as an octet-stream attachment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using EMSPR.Model;
using EMSPR.Common;
using System.Data.SqlClient;
using System.Data;
using System.Transactions;
using Newtonsoft.Json;
using Spire.Xls;
namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {
        /// <summary>
        /// Every filter is optional, because each field is skipped when it is null or empty. Only
        /// the role check and the current user decide the rows returned when no filters are given.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage Post_OfferExcelOutput(dynamic obj)
        {
            // Collects only the extra filter conditions. Each one starts with " and " so it can
            // follow the WHERE clause of whichever base query is chosen below.
            StringBuilder sb = new StringBuilder();

            V_User_Info sps = currentUserInfo.GetUserInfo();
            // Keeps the caller's roles whose Role_Mark equals "admin" in any letter case, since it
            // is lowered before comparing. Any match selects the unrestricted query.
            List<Auth_Role> roleList = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();

            string Offer_Type = obj.ItemParam.Offer_Type;
            string Project_Name = obj.ItemParam.Project_Name;
            string Project_No = obj.ItemParam.Project_No;
            string Offer_No = obj.ItemParam.Offer_No;
            string Branch = obj.ItemParam.Branch;
            string Submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string Submit_Date_End = obj.ItemParam.Submit_Date_End;
            string Special_Agreement_No = obj.ItemParam.Special_Agreement_No;
            string FullText = obj.ItemParam.FullText;
            string Process_End_Date_Start = obj.ItemParam.Process_End_Date_Start;
            string Process_End_Date_End = obj.ItemParam.Process_End_Date_End;
            string Order_Requet_Type = obj.ItemParam.Order_Requet_Type;
            string Application = obj.ItemParam.Application_Type;
            string Region = obj.ItemParam.Region;
            string Office = obj.ItemParam.Office;
            string Sales_Name = (obj.ItemParam.Sales_Name);
            string Customer_No = obj.ItemParam.Customer_No;
            string Sold_To_Name_CN = obj.ItemParam.Sold_To_Name_CN;
            string Status = obj.ItemParam.Status;
            string Bidding_File_Status = obj.ItemParam.Bidding_File_Status;
            string Org1 = obj.ItemParam.Org1;
            string Org2 = obj.ItemParam.Org2;
            // Default query for ordinary users: rows of V_Offer_Info where the caller is the
            // creator or sits in one of six role columns. The CASE expressions turn codes into
            // labels, e.g. Order_Requet_Type '0002' becomes 'Multiple Times Order', while both
            // '0001' and 'Frame' become 'One Time Order'. Codes not listed yield NULL.
            string sql = @" select  case when Order_Requet_Type='0001' then 'One Time Order' when Order_Requet_Type='0002' then 'Multiple Times Order' when Order_Requet_Type='Frame' then 'One Time Order' end  Order_Requet_Type,
 case when Category='0001' then 'OEM' when Category='0002' then 'Project' when Category='0003' then 'Channel Policy' end Category , 
 ApplicationName, Offer_No
 ,Project_Id,Project_Name,User_Name_CN,Region_Name,Main_Office_Name,Pab_Name,Customer_No,
 Sold_To_Name_CN,End_User_Name_CN,Currency,Requested_Discount_Off,Final_Discount_Off,Total_Net_Price
 ,Created_Date,
 case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）' end  OfferStatus
 ,Process_End_Date,Valid_Date
 from V_Offer_Info   where (Created_By=@Created_By or Coordinator=@Coordinator or CoC=@CoC or BDM=@BDM or BD_TL=@BD_TL or SM=@SM or GM=@GM ) ";
            List<SqlParameter> parms = new List<SqlParameter>();
            // Admins, or a user whose ID is below zero, get a query without the ownership clause
            // that also leaves out status '0' (drafts). No ownership parameters are added on this
            // path because this query names none of them. The restricted query above does return
            // drafts.
            if (roleList.Count > 0 || sps.ID < 0)
            {
                sql = @" select case when Order_Requet_Type='0001' then 'One Time Order' when Order_Requet_Type='0002' then 'Multiple Times Order' when Order_Requet_Type='Frame' then 'One Time Order' end  Order_Requet_Type,
 case when Category='0001' then 'OEM' when Category='0002' then 'Project' when Category='0003' then 'Channel Policy' end Category , 
 ApplicationName, Offer_No
 ,Project_Id,Project_Name,User_Name_CN,Region_Name,Main_Office_Name,Pab_Name,Customer_No,
 Sold_To_Name_CN,End_User_Name_CN,Currency,Requested_Discount_Off,Final_Discount_Off,Total_Net_Price
 ,Created_Date,
 case when status=1 then  N'Submitted(提交流程)' when status=2 then N'Approved(审批通过)' when status=4 then N'Rejected(审批拒绝）'  when status=0 then N'Draft(草稿）' end  OfferStatus
 ,Process_End_Date,Valid_Date
 from V_Offer_Info   where 1=1 and status!='0' ";
            }
            else
            {
                // Created_By is matched against the numeric ID, and the six role columns against
                // Login_ID. All seven parameters must be present, because the default query refers
                // to each of them.
                parms.Add(new SqlParameter("@Created_By", sps.ID));
                parms.Add(new SqlParameter("@Coordinator", sps.Login_ID));
                parms.Add(new SqlParameter("@CoC", sps.Login_ID));
                parms.Add(new SqlParameter("@BDM", sps.Login_ID));
                parms.Add(new SqlParameter("@BD_TL", sps.Login_ID));
                parms.Add(new SqlParameter("@SM", sps.Login_ID));
                parms.Add(new SqlParameter("@GM", sps.Login_ID));
            }
            if (!string.IsNullOrEmpty(Process_End_Date_Start))
            {
                // Process_End_Date start is compared directly; the end bound is compared by date
                // only, so an end value given as a bare date covers that whole day.
                sb.Append(" and Process_End_Date >= @Process_End_DateS ");
                parms.Add(new SqlParameter("@Process_End_DateS", Process_End_Date_Start));
            }
            if (!string.IsNullOrEmpty(Process_End_Date_End))
            {
                // Converting to date drops the time part, so an end date of 2 keeps every row from
                // day 2, including those late in the day.
                sb.Append(" and convert(date,Process_End_Date) <= @Process_End_Date ");
                parms.Add(new SqlParameter("@Process_End_Date", Process_End_Date_End));
            }
            if (!string.IsNullOrEmpty(Offer_Type))
            {
                sb.Append(" and Category = @Offer_Type ");
                parms.Add(new SqlParameter("@Offer_Type", Offer_Type));
            }
            if (!string.IsNullOrEmpty(Project_Name))
            {
                sb.Append(" and Project_Name like @Project_Name ");
                // Wrapping the value in % finds it anywhere in the column. A % or _ typed by the
                // user also acts as a wildcard.
                parms.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Project_No))
            {
                sb.Append(" and Project_Id = @Project_No ");
                parms.Add(new SqlParameter("@Project_No", Project_No));
            }
            if (!string.IsNullOrEmpty(Offer_No))
            {
                sb.Append(" and Offer_NO like @Offer_No ");
                parms.Add(new SqlParameter("@Offer_No", "%"+Offer_No + "%"));
            }
            if (!string.IsNullOrEmpty(Branch))
            {
                sb.Append(" and Level_4_Code = @Branch ");
                parms.Add(new SqlParameter("@Branch", Branch));
            }
            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // created_date is turned into yyyy-mm-dd text with style 23 and compared as a
                // string. Both bounds are inclusive whole days and only sort correctly when given
                // in that same zero-padded form.
                sb.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
                parms.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                sb.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                parms.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }
            if (!string.IsNullOrEmpty(Special_Agreement_No))
            {
                sb.Append(" and Special_Agreement_No = @Special_Agreement_No ");
                parms.Add(new SqlParameter("@Special_Agreement_No", Special_Agreement_No));
            }
            if (!string.IsNullOrEmpty(FullText))
            {
                // FullTextSql is appended unchanged. It must refer to @FullText, the only
                // parameter added for this filter.
                sb.Append(FullTextSql);
                parms.Add(new SqlParameter("@FullText", "%" + FullText + "%"));
            }

            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                sb.Append(" and Order_Requet_Type = @Order_Requet_Type ");
                parms.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));
            }
            if (!string.IsNullOrEmpty(Application))
            {
                sb.Append(" and Application = @Application ");
                parms.Add(new SqlParameter("@Application", Application));
            }
            if (!string.IsNullOrEmpty(Region))
            {
                sb.Append(" and region_id = @Region ");
                parms.Add(new SqlParameter("@Region", Region));
            }
            if (!string.IsNullOrEmpty(Office))
            {
                sb.Append(" and main_office_Id = @Office ");
                parms.Add(new SqlParameter("@Office", Office));
            }
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                // The Sales_Name input is matched against the Applicant column, not against a name
                // column.
                sb.Append(" and Applicant = @Sales_Name ");
                parms.Add(new SqlParameter("@Sales_Name", Sales_Name));
            }
            if (!string.IsNullOrEmpty(Customer_No))
            {
                sb.Append(" and Customer_No = @Customer_No ");
                parms.Add(new SqlParameter("@Customer_No", Customer_No));
            }
            if (!string.IsNullOrEmpty(Sold_To_Name_CN))
            {
                sb.Append(" and Sold_To_Name_CN like @Sold_To_Name_CN ");
                parms.Add(new SqlParameter("@Sold_To_Name_CN", "%" + Sold_To_Name_CN + "%"));
            }
            if (!string.IsNullOrEmpty(Status))
            {
                sb.Append(" and Status = @Status ");
                parms.Add(new SqlParameter("@Status", Status));
            }
            if (!string.IsNullOrEmpty(Bidding_File_Status))
            {
                // The value "Wait", ignoring trailing spaces, is not matched literally. Instead it
                // selects winning offers whose bidding file status is still null, and no parameter
                // is added on that branch.
                if (Bidding_File_Status.TrimEnd() != "Wait")
                {
                    sb.Append(" and Bidding_File_Status = @Bidding_File_Status ");
                    parms.Add(new SqlParameter("@Bidding_File_Status", Bidding_File_Status));
                }
                else
                {
                    sb.Append(" and Bidding_File_Status is null and win_Status='Win' ");
                }
            }
            if (!string.IsNullOrEmpty(Org1))
            {
                sb.Append(" and Org1 = @Org1 ");
                parms.Add(new SqlParameter("@Org1", Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                sb.Append(" and Org2 = @Org2 ");
                parms.Add(new SqlParameter("@Org2", Org2));
            }
            // The final SQL is the base query followed by every appended condition in the order
            // added. Each @name in that text needs a matching entry in parms, and adding a
            // condition without its parameter would make the query fail.
            DataTable dt = pc.ExecuteDataTable(sql + sb, parms.ToArray());          
            // The timestamped name is used both for the export and as the file name the client
            // sees in the download.
            string fileName = "OfferView_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper helper = new ExcelHelper();
            var newfileName = helper.ExportExport(fileName, dt);
            // The path returned by the helper, not fileName, is what gets opened. The stream is
            // not closed here because StreamContent reads from it while the response is sent.
            FileStream fs = new FileStream(newfileName, FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(fs);
            // An octet-stream type together with an attachment disposition makes the client save
            // the body as a file named fileName rather than display it.
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result;
        }
    }
}
