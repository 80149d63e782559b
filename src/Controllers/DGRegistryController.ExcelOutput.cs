/*
 * Builds an Excel workbook of registered DG projects that match the posted search filters, and
 * returns it as a file download. Fields of the request's ItemParam become optional WHERE clauses,
 * each with its own SQL parameter. One subquery selects Project_NO from V_DGProject, limited to
 * the caller's own projects unless the caller holds a listed role or has a negative ID. That
 * subquery, plus the filter text, restricts four queries: project basics, product lines, EPC
 * contractors and CP factories. Each result becomes one sheet, written to a file by ExcelHelper
 * and streamed back.
 */
using EMSPR.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using SPR.WebAPI.Models;
using System.Data;
using System.Text;
using EMSPR.Common;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Web.Http.Description;
using System.IO;

namespace SPR.WebAPI.Controllers
{

    /// <summary>
    /// 项目注册-质询对话业绩项目WEBAPI接口
    /// </summary>
    public partial class DGRegistryController : BaseApiController
    {


        #region 导出报表数据源

        [HttpPost]
        public HttpResponseMessage Post_ProjectExcelOutput(object obj)
        {

            // The body is read as dynamic JSON, so PageParam and ItemParam are resolved at run
            // time by name rather than checked at compile time.
            dynamic oneRowObj = obj;

            PageInfo pages = JsonConvert.DeserializeObject<PageInfo>(oneRowObj.PageParam.ToString());

            V_User_Info userInfo = currentUserInfo.GetUserInfo();

            // Role marks are lowercased before the lookup, so "Admin" or "BDM" also match. Holding
            // any one of the four roles lifts the ownership restriction.
            var roles = currentUserInfo.GetAuthRoleOrg();
            List<string> customRoleGroup = new List<string>();
            customRoleGroup.Add("admin");
            customRoleGroup.Add("bdm");
            customRoleGroup.Add("sa&p manager");
            customRoleGroup.Add("cm");
            var currentUserRoles = roles.Where(u => customRoleGroup.Contains(u.Role_Mark.ToLower())).ToList();

            StringBuilder whereStrSearch = new StringBuilder();

            #region

            string strProjectName = oneRowObj.ItemParam.Project_Name;//项目名称
            string strProjectNO = oneRowObj.ItemParam.Project_NO; //项目编号
            string provinceCode = oneRowObj.ItemParam.Province_Code;  //项目省份
            string cityCode = oneRowObj.ItemParam.City_Code;  //项目城市
            string officeCode = oneRowObj.ItemParam.Main_Office_ID;  //销售办事处
            string oiDateStart = oneRowObj.ItemParam.OI_Date_Start;  //预计下单日期开始
            string oiDateEnd = oneRowObj.ItemParam.OI_Date_End;   //预计下单日期结束
            string submitDateStart = oneRowObj.ItemParam.Submit_Date_Start;  //提交日期开始
            string submitDateEnd = oneRowObj.ItemParam.Submit_Date_End;    //提交日期结束
            string applicantName = oneRowObj.ItemParam.Applicant_Name; //申请人


            #endregion




            //搜索条件

            string strSqlByProject = " select  Project_NO  from V_DGProject where 1=1  and (Created_By=@Created_By or ','+Office_Approver+',' like @OM or ','+RBD+',' like @RBD )  ";

            // The shared parameter list must match the final SQL text. Ownership parameters are
            // added only when the restricted subquery, which references them, is kept.
            List<SqlParameter> parms = new List<SqlParameter>();
            // A matching role or a negative user ID swaps in the unrestricted subquery. That query
            // references no @Created_By, @OM or @RBD, so none are added.
            if (currentUserRoles.Count > 0 || userInfo.ID < 0)
            {
                strSqlByProject = "select   Project_NO from V_DGProject where 1=1  ";

            }
            else
            {
                // Without such a role, a project is visible if the caller created it or is named
                // in its Office_Approver or RBD list.
                parms.Add(new SqlParameter("@Created_By", userInfo.Login_ID));
                // Office_Approver and RBD are matched as comma-separated lists: a login of "li"
                // matches only a value one of whose entries is "li".
                parms.Add(new SqlParameter("@OM", "%," + userInfo.Login_ID + ",%"));
                parms.Add(new SqlParameter("@RBD", "%," + userInfo.Login_ID + ",%"));
            }

            // Each filter appends its clause and its parameter together. Every clause starts with
            // " and", so it chains onto the subquery's "where 1=1" or onto the ownership
            // condition.
            if (!string.IsNullOrEmpty(strProjectNO))
            {
                // Project number and name are substring matches. For example, "0012" becomes
                // "%0012%" and matches any number that contains it.
                whereStrSearch.Append(" and Project_NO like @Project_NO ");
                parms.Add(new SqlParameter("@Project_NO", "%" + strProjectNO + "%"));

            }

            if (!string.IsNullOrEmpty(strProjectName))
            {
                whereStrSearch.Append(" and Project_Name_CN like @Project_Name ");
                parms.Add(new SqlParameter("@Project_Name", "%" + strProjectName + "%"));
            }

            if (!string.IsNullOrEmpty(provinceCode))
            {
                // A province matches either the project's own province or its EPC contractor's
                // province. The city filter below works the same way.
                whereStrSearch.Append(" and (Province_Code = @Province_Code or Province_Code_EPC = @Province_Code ) ");
                parms.Add(new SqlParameter("@Province_Code", provinceCode));

            }
            if (!string.IsNullOrEmpty(cityCode))
            {
                whereStrSearch.Append(" and (City_Code = @City_Code or City_Code_EPC = @City_Code) ");
                parms.Add(new SqlParameter("@City_Code", cityCode));
            }

            if (!string.IsNullOrEmpty(officeCode))
            {
                whereStrSearch.Append(" and Main_Office_ID = @Main_Office_ID ");
                parms.Add(new SqlParameter("@Main_Office_ID", officeCode));

            }

            // Dates are passed as strings, and SQL Server converts them for the comparison. Both
            // ends of each range are inclusive.
            if (!string.IsNullOrEmpty(oiDateStart))
            {
                whereStrSearch.Append(" and OI_Date >= @OI_Date_Start ");
                parms.Add(new SqlParameter("@OI_Date_Start", oiDateStart));
            }

            if (!string.IsNullOrEmpty(oiDateEnd))
            {
                whereStrSearch.Append(" and OI_Date <= @OI_Date_End ");
                parms.Add(new SqlParameter("@OI_Date_End", oiDateEnd));
            }

            // The submit-date range is applied to Created_Date.
            if (!string.IsNullOrEmpty(submitDateStart))
            {
                whereStrSearch.Append(" and Created_Date >= @Submit_Date_Start ");
                parms.Add(new SqlParameter("@Submit_Date_Start", submitDateStart));
            }

            if (!string.IsNullOrEmpty(submitDateEnd))
            {
                whereStrSearch.Append(" and Created_Date <= @Submit_Date_End ");
                parms.Add(new SqlParameter("@Submit_Date_End", submitDateEnd));
            }

            if (!string.IsNullOrEmpty(applicantName))
            {
                // The applicant name must match exactly, unlike the substring filters on number
                // and name.
                whereStrSearch.Append(" and Applicant_Name = @Applicant_Name ");
                parms.Add(new SqlParameter("@Applicant_Name", applicantName));
            }



            //导出excel语法
            string dtProject = "SELECT a.[Project_Name_EN] '项目名称(英文)' ,a.[Project_Name_CN] '项目名称(中文)' ,a.[Project_NO] 项目编号 ,b.[Name] 项目状态,a.Project_Address 项目地址, c.[Province_Name] 项目省份,d.City_Name 项目城市, a.[End_User_Name_CN] 最终用户名称,a.Level_4_Code_Name 行业, CASE a.IS_Self WHEN '1' THEN N'Yes' else N'No' end 是否分销商自有, a.Distributor_Name 分销商名称, a.SI_Name 系统集成商名称, a.Win_Rate 中标率, a.OI_Date 日期, a.OI_Volume 预计下单金额, a.Cur_Project_Volume 当前项目金额, a.Init_Project_Volume 初始项目金额, a.Sales_Comments 申请人备注, a.OA_Comments 办事处审批人备注, a.RBD 区域业务拓展经理备注, a.Created_By 申请人ID, a.Created_Date 提交日期, CASE a.Status WHEN '0' THEN N'草稿' WHEN '1' THEN N'流程提交' WHEN '2' THEN N'审批通过' WHEN '4' THEN N'审批拒绝' ELSE '' END 申请状态, CASE a.Project_Nation WHEN '2' THEN N'海外' else N'中国' end 项目国别, a.Project_Country 国家或地区, a.Involved_Sales_Name 配合的销售姓名, CASE a.IS_Distributor_Involved WHEN '1' THEN N'Yes' else N'No' end 是否有经销商配合, a.SalesMain_Office_Name 销售办事处, a.SalesRegion_Name 销售区域, a.Applicant_Type 申请人类型, a.Applicant_Name 申请人名称,a.办事处审批人,a.区域业务拓展经理 FROM[dbo].[V_DGProject] a left join[dbo].[Base_Dictionary] b on a.Project_Status=b.Code and b.Type='DG_PRJ_STAT' left join[dbo].[Base_Province] c on a.Province_Code=c.Province_Code left join[dbo].[Base_City] d on a.City_Code=d.City_Code ";
            ExcelHelper excel = new ExcelHelper();

            //导出excel语法
            string dtSalesItem = "select b.Project_NO 项目编号,b.Project_Name_CN '项目名称(中文)',b.Project_Name_EN '项目名称(英文)',a.PG0,a.PG1,a.PG2,a.Qty 数量,a.Volume '单价(未税)' from [Proc_DG_Project_PGInfo_DT] a left join V_DGProject b on a.FORMID=b.FORMID ";
            // The product, EPC and CP queries join their detail rows back to V_DGProject on
            // FORMID. This lets the Project_NO filter on b apply to them, and it adds the
            // project's number and names to each row.
            string dtEPC = " select b.Project_NO 项目编号 ,b.Project_Name_CN '项目名称(中文)',b.Project_Name_EN '项目名称(英文)',a.EPCNameCN '总包方名称(中文)',a.EPCNameEN '总包方名称(英文) ',a.EPCAddress 总包方地址,a.Province_Name 总包方所在省份,a.City_Name 总包方所在城市 from Proc_DG_Project_EPCInfo_DT a left join V_DGProject b on a.FORMID=b.FORMID";
            string dtCP = "select b.Project_NO '项目编号',b.Project_Name_CN'项目名称(中文)',b.Project_Name_EN'项目名称(英文)',a.CPNameCN '成套厂名称(中文)',a.CPNameEN '成套厂名称(英文)' from Proc_DG_Project_CPInfo_DT a left join V_DGProject b on a.FORMID=b.FORMID";


            // Sheet names are listed in the same order as the tables added to set below: basics,
            // products, EPC, CP.
            List<string> sheetNames = new List<string>();
            sheetNames.Add("项目基本信息");//sheet名称
            sheetNames.Add("产品信息");
            sheetNames.Add("总包方信息");
            sheetNames.Add("成套厂信息");

            // "hh" is the 12-hour hour, so an export at 14:05:09 and one at 02:05:09 on the same
            // day both end in "020509".
            string fileName = "项目注册清单_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";


            //创建导出数据库集合
            DataSet set = new DataSet();

            // All four queries embed the same subquery and filter text and take the same
            // parameters. They therefore cover the same set of projects, and each sheet lists only
            // rows for those projects.
            DataTable dtProjectResult = pc.ExecuteDataTable(dtProject + " where a.[Project_NO] in (" + strSqlByProject + whereStrSearch + ")", parms.ToArray());
            DataTable dtSalesItemResult = pc.ExecuteDataTable(dtSalesItem + " where b.[Project_NO] in (" + strSqlByProject + whereStrSearch + ")", parms.ToArray());
            DataTable dtEPCResult = pc.ExecuteDataTable(dtEPC + " where b.[Project_NO] in (" + strSqlByProject + whereStrSearch + ")", parms.ToArray());
            DataTable dtCPResult = pc.ExecuteDataTable(dtCP + " where b.[Project_NO] in (" + strSqlByProject + whereStrSearch + ")", parms.ToArray());


            // Keep this order in step with sheetNames.
            set.Tables.Add(dtProjectResult);
            set.Tables.Add(dtSalesItemResult);
            set.Tables.Add(dtEPCResult);
            set.Tables.Add(dtCPResult);

            // ExcelHelper writes the workbook and returns the path of the file it produced, which
            // is then read back for the response.
            string filePath = excel.ExportExport(fileName, set, sheetNames);

            // The file is opened as a stream and handed to StreamContent, which reads it while the
            // response is being sent.
            var stream = new FileStream(filePath, FileMode.Open);

            var result = new HttpResponseMessage(System.Net.HttpStatusCode.OK);
            result.Content = new StreamContent(stream);
            // A generic binary type with an attachment disposition makes the client save the body
            // as a file named fileName rather than display it.
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };

            return result;


        }

        #endregion




    }




}
