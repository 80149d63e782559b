/*
 * Serves the "all offers" list query for the offer list screen. It reads paging info and filter
 * fields from a dynamic request body and builds a parameterized WHERE clause over V_Offer_Info
 * plus an ORDER BY. It passes both, with the page info, to pc.ExecuteSkipDataTable and returns the
 * resulting table and page info as JSON. Each non-empty filter appends exactly one condition and,
 * in most cases, its matching SqlParameter, so the clause text and the parameter list must stay in
 * step.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using System.Web;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using Newtonsoft.Json;
using System.Collections.Generic;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
	/// <summary>
	/// 报价管理数据处理
	/// </summary>
	public partial class OfferController : BaseApiController
	{
		
		#region 报价列表界面-全部报价列表
		[HttpPost]
		public string Post_AllView(dynamic obj)
		{
			// PageParam is carried as raw JSON and deserialized into PageInfo. Its sortItem and
			// sortType drive the ordering below, and the same object goes to the paging call and
			// back out in the response.
			PageInfo pageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
			string Offer_Type = obj.ItemParam.Offer_Type;
			string Project_Name = obj.ItemParam.Project_Name;
			string Project_No = obj.ItemParam.Project_No;
			string Offer_No = obj.ItemParam.Offer_No;
			string Branch = obj.ItemParam.Branch;
			string Submit_Date_Start = obj.ItemParam.Submit_Date_Start;
			string Submit_Date_End = obj.ItemParam.Submit_Date_End;
			string Sales_Type = obj.ItemParam.Sales_Type;
			string Special_Agreement_No = obj.ItemParam.Special_Agreement_No;
			string FullText = obj.ItemParam.FullText;
			string Process_End_Date_Start = obj.ItemParam.Process_End_Date_Start;
			string Process_End_Date_End = obj.ItemParam.Process_End_Date_End;
			string Order_Requet_Type = obj.ItemParam.Order_Requet_Type;
			// The request field Application_Type filters the Application column.
			string Application = obj.ItemParam.Application_Type;
            string Region = obj.ItemParam.Region;//用戶的大區
            string Office = obj.ItemParam.Office;//用戶的主辦處
			string Sales_Name = obj.ItemParam.Sales_Name;//销售员姓名
			string Customer_No = obj.ItemParam.Customer_No;//客戶編號
			string Status = obj.ItemParam.Status;//Offer的提交狀態
			string Bidding_File_Status = obj.ItemParam.Bidding_File_Status;
			StringBuilder whereString = new StringBuilder();
			StringBuilder orderString = new StringBuilder();
			// The CASE turns numeric status codes into bilingual labels, and any other code yields
			// a NULL OfferStatus. "where 1=1" lets every later filter begin with " and ", and
			// status!='0' keeps drafts out of this list.
			string selectSql = " select case when status=1 then  N'Submitted(提交流程)' "
				+ " when status=2 then N'Approved(审批通过)' "
				+ " when status=4 then N'Rejected(审批拒绝）'  "
				+ " when status=0 then N'Draft(草稿）'  "
				+ " when status=7 then N'Close(关闭）' "
				+ " end   OfferStatus,* from V_Offer_Info  where 1=1 and status!='0' ";
			List<SqlParameter> para = new List<SqlParameter>();
			if (!string.IsNullOrEmpty(Process_End_Date_Start))
			{
				// Both process-end bounds are inclusive and use distinct parameter names, so
				// either bound can be sent alone.
				whereString.Append(" and Process_End_Date >= @Process_End_DateS ");
				para.Add(new SqlParameter("@Process_End_DateS", Process_End_Date_Start));
			}
			if (!string.IsNullOrEmpty(Process_End_Date_End))
			{
				whereString.Append(" and Process_End_Date <= @Process_End_Date ");
				para.Add(new SqlParameter("@Process_End_Date", Process_End_Date_End));
			}

			if (!string.IsNullOrEmpty(Offer_Type))//类型
			{
				whereString.Append(" and Category = @Offer_Type ");
				para.Add(new SqlParameter("@Offer_Type", Offer_Type));
			}

			if (!string.IsNullOrEmpty(Project_Name))//项目名称
			{
				whereString.Append(" and Project_Name like @Project_Name ");
				// The input is wrapped in % for a substring match, so "ABC" becomes "%ABC%" and
				// matches any project name containing ABC.
				para.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
			}

			if (!string.IsNullOrEmpty(Project_No))//项目编号
			{
				whereString.Append(" and Project_Id = @Project_No ");
				para.Add(new SqlParameter("@Project_No", Project_No));
			}

			if (!string.IsNullOrEmpty(Offer_No))//报价编号
			{
				whereString.Append(" and Offer_NO like @Offer_No ");
				para.Add(new SqlParameter("@Offer_No", "%" + Offer_No + "%"));
			}
            
			if (!string.IsNullOrEmpty(Branch))
			{
				whereString.Append(" and Level_4_Code = @Branch ");
                para.Add(new SqlParameter("@Branch", Branch));
			}

			if (!string.IsNullOrEmpty(Submit_Date_Start))//创建时间
			{
				// Style 23 renders created_date as yyyy-mm-dd text, so this is a string comparison
				// on the date part only. Inputs must use that same format to order correctly.
				// Because the time is dropped, the end bound includes the whole end day.
				whereString.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
				para.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
			}

			if (!string.IsNullOrEmpty(Submit_Date_End))//提交时间
			{
				whereString.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
				para.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
			}

			if (!string.IsNullOrEmpty(Special_Agreement_No))//特殊条款协议编号
			{
				whereString.Append(" and Special_Agreement_No = @Special_Agreement_No ");
				para.Add(new SqlParameter("@Special_Agreement_No", Special_Agreement_No));
			}

			if (!string.IsNullOrEmpty(FullText))//全称查询
			{
				// FullTextSql is appended as-is and is expected to reference @FullText, which
				// receives the %-wrapped search text.
				whereString.Append(FullTextSql);
				para.Add(new SqlParameter("@FullText", "%" + FullText + "%"));
			}

			if (!string.IsNullOrEmpty(Order_Requet_Type))//订单需求类型
			{
				whereString.Append(" and Order_Requet_Type = @Order_Requet_Type ");
				para.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));
			}

			if (!string.IsNullOrEmpty(Application))//应用
			{
				whereString.Append(" and Application = @Application ");
				para.Add(new SqlParameter("@Application", Application));
			}

            if (!string.IsNullOrEmpty(Region))
            {
                whereString.Append(" and region_id = @Region ");
                para.Add(new SqlParameter("@Region", Region));
            }

            if (!string.IsNullOrEmpty(Office))
            {
                whereString.Append(" and main_office_Id = @Office ");
                para.Add(new SqlParameter("@Office", Office));
            }

			if (!string.IsNullOrEmpty(Sales_Name))//销售员
			{
				whereString.Append(" and Applicant = @Sales_Name ");
				para.Add(new SqlParameter("@Sales_Name", Sales_Name));
			}

			if (!string.IsNullOrEmpty(Customer_No))//集团编号
			{
				whereString.Append(" and Customer_No = @Customer_No ");
				para.Add(new SqlParameter("@Customer_No", Customer_No));
			}
			//Offer的提交狀態
			if (!string.IsNullOrEmpty(Status))
			{
				whereString.Append(" and Status = @Status ");
				para.Add(new SqlParameter("@Status", Status));
			}
			if (!string.IsNullOrEmpty(Bidding_File_Status))
			{
				// "Wait" is a reserved value rather than a stored status. It selects won offers
				// whose bidding file status is null or empty, and it adds no parameter.
				if (Bidding_File_Status != "Wait")
				{
					whereString.Append(" and Bidding_File_Status = @Bidding_File_Status ");
					para.Add(new SqlParameter("@Bidding_File_Status", Bidding_File_Status));
				}
				else
				{
					whereString.Append(" and ( Bidding_File_Status is null or Bidding_File_Status='' )  and win_Status='Win' ");
				}
			}

			//排序
			if (string.IsNullOrEmpty(pageParam.sortItem))
			{
				// With no sort column requested, the newest ids come first.
				orderString.Append(" order by id desc ");
			}
			else
			{
				Proc_Offer order = new Proc_Offer();
				Type type = order.GetType();
				// The requested column is used only if it names a public instance property of
				// Proc_Offer, ignoring case. If it does not, orderString stays empty and no ORDER
				// BY is sent.
				if (type.GetProperty(pageParam.sortItem,
						System.Reflection.BindingFlags.Public
						| System.Reflection.BindingFlags.IgnoreCase
						| System.Reflection.BindingFlags.Instance) != null)
				{
					// Only "asc", in any letter case, sorts ascending; every other sortType value
					// sorts descending.
					if (pageParam.sortType.ToLower() == "asc")
						orderString.Append(" order by " + pageParam.sortItem + " ");
					else
						orderString.Append(" order by " + pageParam.sortItem + " desc ");
				}
			}
			// The StringBuilder is concatenated onto selectSql, and the ORDER BY is passed
			// separately from the filtered query along with the page info and the collected
			// parameters.
			DataTable dt = pc.ExecuteSkipDataTable(selectSql + whereString, orderString.ToString(), pageParam, "", para.ToArray());
			// The result table and pageParam are paired into datenew, which becomes the data
			// payload of the JSON response.
			datenew = new h<DataTable, PageInfo>(dt, pageParam);
			return APIResult.ResponseJson(true, message, status, datenew);
		}
		#endregion


	}
}
