/*
 * Handles a POST that searches the V_DGProject view with optional filters, sorting and paging, and
 * returns the result as JSON. Page settings and filter values come from the dynamic request body.
 * Each non-empty filter appends one parameterized condition to the WHERE text. A sort clause is
 * then chosen, and the query, sort and page info go to pc.ExecuteSkipDataTable. The resulting
 * table and the page info are stored in the shared datenew field and wrapped with the shared
 * message and status values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using SPR.WebAPI.Models;
using EMSPR.Model;
namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {
        [HttpPost]
        public string Post_SearchAllView(dynamic obj)
        {
            // PageParam is turned back into JSON text and then read as a PageInfo. The same pagex
            // object goes to the query call and into the response.
            PageInfo pagex = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbSort = new StringBuilder();
            string Item_Project_Name = obj.ItemParam.Project_Name;
            string Item_Project_NO = obj.ItemParam.Project_NO;
            string Item_Province_Code = obj.ItemParam.Province_Code;
            string Item_City_Code = obj.ItemParam.City_Code;
            string Item_Main_Office_ID = obj.ItemParam.Main_Office_ID;
            string Item_OI_Date_Start = obj.ItemParam.OI_Date_Start;
            string Item_OI_Date_End = obj.ItemParam.OI_Date_End;
            string Item_Submit_Date_Start = obj.ItemParam.Submit_Date_Start;
            string Item_Submit_Date_End = obj.ItemParam.Submit_Date_End;
            string Item_Applicant_Name = obj.ItemParam.Applicant_Name;
            // The constant 1=1 condition lets every filter below begin with " and ", whichever
            // filters are present.
            string strSql = @" select  * from V_DGProject where 1=1  ";
            List<System.Data.SqlClient.SqlParameter> param = new List<System.Data.SqlClient.SqlParameter>();
            // Filters with a null or empty value add no condition, so an empty ItemParam returns
            // every row of the view. Matching is a contains search: Project_NO "12" matches
            // "A-123".
            if (!string.IsNullOrEmpty(Item_Project_NO))
            {
                sbWhere.Append(" and Project_NO like @Project_NO ");
                param.Add(new System.Data.SqlClient.SqlParameter("@Project_NO", "%" + Item_Project_NO + "%"));
            }
            // The Project_Name input is matched against the Project_Name_CN column.
            if (!string.IsNullOrEmpty(Item_Project_Name))
            {
                sbWhere.Append(@" and Project_Name_CN like @Project_Name ");
                param.Add(new System.Data.SqlClient.SqlParameter("@Project_Name", "%" + Item_Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Item_Province_Code))
            {
                // One parameter is used twice, so a row matches if either its own province code or
                // its EPC province code equals the input.
                sbWhere.Append(" and (Province_Code = @Province_Code or Province_Code_EPC = @Province_Code ) ");
                param.Add(new System.Data.SqlClient.SqlParameter("@Province_Code", Item_Province_Code));
            }
            if (!string.IsNullOrEmpty(Item_City_Code))
            {
                sbWhere.Append(" and (City_Code = @City_Code or City_Code_EPC = @City_Code) ");
                param.Add(new System.Data.SqlClient.SqlParameter("@City_Code", Item_City_Code));
            }
            if (!string.IsNullOrEmpty(Item_Main_Office_ID))
            {
                sbWhere.Append(" and Main_Office_ID = @Main_Office_ID ");
                param.Add(new System.Data.SqlClient.SqlParameter("@Main_Office_ID", Item_Main_Office_ID));
            }
            // The date bounds are passed as strings, so the database converts them. Each bound is
            // inclusive and may be given without the other.
            if (!string.IsNullOrEmpty(Item_OI_Date_Start))
            {
                sbWhere.Append(" and OI_Date >= @OI_Date_Start ");
                param.Add(new System.Data.SqlClient.SqlParameter("@OI_Date_Start", Item_OI_Date_Start));
            }
            if (!string.IsNullOrEmpty(Item_OI_Date_End))
            {
                sbWhere.Append(" and OI_Date <= @OI_Date_End ");
                param.Add(new System.Data.SqlClient.SqlParameter("@OI_Date_End", Item_OI_Date_End));
            }
            // The submit-date inputs filter on Created_Date.
            if (!string.IsNullOrEmpty(Item_Submit_Date_Start))
            {
                sbWhere.Append(" and Created_Date >= @Submit_Date_Start ");
                param.Add(new System.Data.SqlClient.SqlParameter("@Submit_Date_Start", Item_Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Item_Submit_Date_End))
            {
                sbWhere.Append(" and Created_Date <= @Submit_Date_End ");
                param.Add(new System.Data.SqlClient.SqlParameter("@Submit_Date_End", Item_Submit_Date_End));
            }
            if (!string.IsNullOrEmpty(Item_Applicant_Name))
            {
                // Unlike the project name and number, the applicant name must match exactly.
                sbWhere.Append(" and Applicant_Name = @Applicant_Name ");
                param.Add(new System.Data.SqlClient.SqlParameter("@Applicant_Name", Item_Applicant_Name));
            }
            if (string.IsNullOrEmpty(pagex.sortItem))
            {
                // With no sort field, the newest Modified_Date rows come first.
                sbSort.Append(" order by Modified_Date desc ");
            }
            else
            {
                EMSPR.Model.Proc_DG_Project_Registry md = new EMSPR.Model.Proc_DG_Project_Registry();
                // sortItem is concatenated into the SQL, so it is used only if it names a public
                // instance property of Proc_DG_Project_Registry, ignoring case. Otherwise sbSort
                // stays empty and no order clause is sent.
                if (md.GetType().GetProperty(pagex.sortItem, System.Reflection.BindingFlags.Instance |
                                System.Reflection.BindingFlags.Public |
                                System.Reflection.BindingFlags.IgnoreCase) != null)
                {
                    // Any sortType other than "asc", in any case, gives a descending sort.
                    if (pagex.sortType.ToLower() == "asc")
                    {
                        sbSort.Append(" order by " + pagex.sortItem + " ");
                    }
                    else
                    {
                        sbSort.Append(" order by " + pagex.sortItem + " desc ");
                    }
                }
            }
            // The filter text and the sort text are passed separately, along with pagex, so the
            // call can apply the page skip.
            var dt = pc.ExecuteSkipDataTable(strSql + sbWhere, sbSort.ToString(), pagex, "", param.ToArray());
            datenew = new h<System.Data.DataTable, PageInfo>(dt, pagex);
            return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
