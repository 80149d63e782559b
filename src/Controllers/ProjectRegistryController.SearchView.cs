/*
 * Handles a POST search over project registry records and returns one page of rows plus totals as
 * JSON. The body carries PageParam, which is deserialized into PageInfo, and ItemParam, whose
 * fields are read as strings; an empty value means that filter is skipped. A base query is picked
 * from the worksheet type and admin status, widened with Concat by rows the user's
 * Base_View_Management entries allow, then narrowed by each non-empty filter. After Distinct, the
 * same query feeds the Potential_Volume sum, a Project_NO list for a Project_ETL_Summary totals
 * query, the total count and the sorted page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using EMSPR.Common.OrderBy;
using EMSPR.Model;
using SPR.WebAPI.Controllers;
using SPR.WebAPI.Models;
using System.IO;
using static System.Net.WebRequestMethods;
using File = System.IO.File;
using System.Data;
namespace SPR.WebAPI.Controllers
{
    public partial class ProjectRegistryController : BaseApiController
    {
        //获取查询资料列表
        [HttpPost]
        public string Post_SearchView([FromBody] dynamic obj)
        {
            // PageParam is turned back into JSON text and read as PageInfo; its sortItem,
            // sortType, pageSize and pageNum drive ordering and paging at the end, and totalnum is
            // filled in before the result is built.
            PageInfo pageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            // Each field is read through dynamic and then ToString, so every listed ItemParam
            // field must be present in the body.
            string region_id = obj.ItemParam.Region_ID.ToString();
            string main_office_id = obj.ItemParam.Main_Office_ID.ToString();
            string created_by = obj.ItemParam.Created_By.ToString();
            string _projectName = obj.ItemParam.Project_Name_CN.ToString();
            string _pabName = obj.ItemParam.PaB_Name_CN.ToString();
            string _projectStatus = obj.ItemParam.Project_Status.ToString();
            string _projectSource = obj.ItemParam.Project_Source.ToString();
            string projectNo = obj.ItemParam.Project_NO.ToString();
            string org = obj.ItemParam.Level_4_Code.ToString();
            string _projectCustomerName = obj.ItemParam.Customer_Name.ToString();
            string _projectEndUserName = obj.ItemParam.End_User_Name.ToString();
            string _projectEnduserCustomerSector = obj.ItemParam.PG0.ToString();
            string _approvedDate_Sart = obj.ItemParam.Approved_Date_Sart.ToString();
            string _approvedDate_End = obj.ItemParam.Approved_Date_End.ToString();
            string _biddingDate_Start = obj.ItemParam.Bidding_Date_Start.ToString();
            string _biddingDate_End = obj.ItemParam.Bidding_Date_End.ToString();
            string _winRate = obj.ItemParam.Win_Rate.ToString();
            string _fullText = obj.ItemParam.FullText.ToString();
            // The type value picks the base scope: "1", "2", "3", or anything else for the default
            // scope below.
            string worksheetState = obj.ItemParam.type.ToString();
            string _productLine = obj.ItemParam.Product_Line.ToString();
            string _org1 = obj.ItemParam.Org1.ToString();
            string _org2 = obj.ItemParam.Org2.ToString();
            V_User_Info userInfo = currentUserInfo.GetUserInfo();//获取用户信息
            // Role_Mark is lowercased before comparing, so any casing of "admin" counts; only
            // whether the list is non-empty is used.
            List<Auth_Role> adminrole = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();//管理员获取全部数据
            // The default scope is projects the user created or where their login is an entry of
            // the comma-separated lists BDM, RBD, OM or RGM.
            string login = "," + userInfo.Login_ID + ",";
            // Wrapping both the column and the login in commas makes the match whole-entry: login
            // "ab" becomes ",ab,", which matches ",ab,cd," but not ",abc,".
            var v_Project_Registries = VProjectRegistryService.IQueryable(u => u.Created_By == userInfo.ID || ("," + u.BDM + ",").Contains(login) || ("," + u.RBD + ",").Contains(login)
            || ("," + u.OM + ",").Contains(login) || ("," + u.RGM + ",").Contains(login));
            if (worksheetState == "1") //草稿箱
            {
                // The draft box replaces the default scope with only the user's own rows whose
                // Project_Status is not "0001".
                v_Project_Registries = VProjectRegistryService.IQueryable(u => u.Created_By == userInfo.ID && u.Project_Status != "0001");
            }
            else if (worksheetState == "2") //IR/DR
            {
                // Keeps only rows listing the login in BDM or RBD; rows the user merely created
                // are not included.
                v_Project_Registries = VProjectRegistryService.IQueryable(u => ("," + u.BDM + ",").Contains(login) || ("," + u.RBD + ",").Contains(login));
            }
            else if (worksheetState == "3") //PR
            {
                // Keeps only rows listing the login in OM or RGM.
                v_Project_Registries = VProjectRegistryService.IQueryable(u => ("," + u.OM + ",").Contains(login) || ("," + u.RGM + ",").Contains(login));
            }

            // This check runs after the type branch, so an admin role or a negative user ID
            // replaces any chosen scope with every row; the filters below still apply.
            if (adminrole.Count > 0 || userInfo.ID < 0)
            {
                v_Project_Registries = VProjectRegistryService.IQueryable();//管理员获取全部数据
            }
            //获取用户数据查看范围
            List<Base_View_Management> view_Managements = pc.ExecuteList<Base_View_Management>($" select * from Base_View_Management  where  user_id= '{userInfo.Login_ID?.Replace("'", "''")}' ");
            if (view_Managements.Count > 0)
            {

                // These projections are lazy, so each Count below walks view_Managements again.
                var region = view_Managements.Select(m => m.Region);
                var office = view_Managements.Select(m => m.Main_Office);
                var branch = view_Managements.Select(m => m.Branch);
                //是否有查看区域数据权限，如果包含则返回数据 
                if (region.Count(o => !string.IsNullOrEmpty(o)) > 0)
                {
                    // Region-only case: rows whose Region_ID is a substring of any region entry
                    // are appended with Concat, which adds to the scope rather than narrowing it.
                    if (office.Count(o => !string.IsNullOrEmpty(o)) == 0)
                    {
                        var list = VProjectRegistryService.IQueryable(u => region.Count(o => o.Contains(u.Region_ID)) > 0);
                        v_Project_Registries = v_Project_Registries.Concat(list);
                    }
                }
                //28700 是否有查看办事处数据权限，如果包含则返回数据 
                if (region.Count(o => !string.IsNullOrEmpty(o)) == 0)
                {
                    // Office-only case: rows whose Main_Office_ID is a substring of any office
                    // entry are appended.
                    if (office.Count(o => !string.IsNullOrEmpty(o)) > 0)
                    {
                        var list = VProjectRegistryService.IQueryable(u => office.Count(o => o.Contains(u.Main_Office_ID)) > 0);
                        v_Project_Registries = v_Project_Registries.Concat(list);
                    }
                }
                //28700 区域办事处都有数据时执行下列代码  
                if (region.Count(o => !string.IsNullOrEmpty(o)) > 0)
                {
                    if (office.Count(o => !string.IsNullOrEmpty(o)) > 0)
                    {
                        // Since && binds tighter than ||, a row qualifies if it matches both a
                        // region entry and an office entry, or if its Level_4_Code equals any
                        // Branch value.
                        var list = VProjectRegistryService.IQueryable(u => region.Count(o => o.Contains(u.Region_ID)) > 0 && office.Count(o => o.Contains(u.Main_Office_ID)) > 0 || branch.Contains(u.Level_4_Code));
                        v_Project_Registries = v_Project_Registries.Concat(list);
                    }
                }
            }
            //产品线
            if (!string.IsNullOrEmpty(_productLine))
            {
                // A row is kept if its Product_Line contains any comma-separated token as a
                // substring, so "A,B" keeps rows containing A or B.
                var products = _productLine.Split(',').ToList();
                v_Project_Registries = v_Project_Registries.Where(u => products.Any(i => u.Product_Line.Contains(i)));
            }
            //获取地区ID           
            if (!string.IsNullOrEmpty(region_id))
            {
                string[] regionId = region_id.Split(',');
                // The region, office, org and BDM filters use exact equality with one of the
                // comma-separated values.
                v_Project_Registries = v_Project_Registries.Where(u => regionId.Contains(u.Region_ID));
            }
            //根据办事处id查询
            if (!string.IsNullOrEmpty(main_office_id))
            {
                string[] mainOfficeID = main_office_id.Split(',');
                v_Project_Registries = v_Project_Registries.Where(u => mainOfficeID.Contains(u.Main_Office_ID));
            }
            //通过创建人查询
            if (!string.IsNullOrEmpty(created_by))
            {
                // Each token must parse as an integer, or Convert.ToInt32 throws.
                var created_Bylist = created_by.Split(',').ToList().Select(u => Convert.ToInt32(u));
                v_Project_Registries = v_Project_Registries.Where(u => created_Bylist.Contains(u.Created_By));
            }
            //根据项目名称模糊查询
            if (!string.IsNullOrEmpty(_projectName))
            {
                v_Project_Registries = v_Project_Registries.Where(u => u.Project_Name_CN.Contains(_projectName));
            }
            //根据PaB名称模糊查询
            if (!string.IsNullOrEmpty(_pabName))
            {
                v_Project_Registries = v_Project_Registries.Where(u => u.Pab_List.Contains(_pabName));
            }
            //根据项目状态查询
            if (!string.IsNullOrEmpty(_projectStatus))
            {
                v_Project_Registries = v_Project_Registries.Where(u => u.Project_Status == _projectStatus);
            }
            //根据项目来源查询
            if (!string.IsNullOrEmpty(_projectSource))
            {
                // The value is parsed before the query, so a non-numeric source throws here.
                int projectSource = Convert.ToInt32(_projectSource);
                v_Project_Registries = v_Project_Registries.Where(u => u.Project_Source == projectSource);
            }
            //根据项目编码查询
            if (!string.IsNullOrEmpty(projectNo))
            {
                int projectNo2 = Convert.ToInt32(projectNo);
                v_Project_Registries = v_Project_Registries.Where(u => u.Project_NO == projectNo2);
            }
            //办事处、分支
            if (!string.IsNullOrEmpty(org))
            {
                string[] level4Code = org.Split(',');
                v_Project_Registries = v_Project_Registries.Where(u => level4Code.Contains(u.Level_4_Code));
            }
            //根据项目客户查询
            if (!string.IsNullOrEmpty(_projectCustomerName))
            {
                // The Customer_Name input is matched exactly against Cusomer_NO.
                v_Project_Registries = v_Project_Registries.Where(u => u.Cusomer_NO == _projectCustomerName);
            }
            //根据项目最终用户模糊查询
            if (!string.IsNullOrEmpty(_projectEndUserName))
            {
                v_Project_Registries = v_Project_Registries.Where(u => u.End_User_Name_CN.Contains(_projectEndUserName));
            }
            //根据创建日期大于某个时间查询
            if (!string.IsNullOrEmpty(_approvedDate_Sart))
            {
                // Convert.ToDateTime parses with the current culture; both Created_Date bounds are
                // inclusive.
                DateTime approvedDateSart = Convert.ToDateTime(_approvedDate_Sart);
                v_Project_Registries = v_Project_Registries.Where(u => u.Created_Date >= approvedDateSart);
            }
            //根据创建日期小于某个时间查询
            if (!string.IsNullOrEmpty(_approvedDate_End))
            {
                DateTime approvedDateEnd = Convert.ToDateTime(_approvedDate_End);
                v_Project_Registries = v_Project_Registries.Where(u => u.Created_Date <= approvedDateEnd);
            }
            //根据投标日期大于某个时间查询
            if (!string.IsNullOrEmpty(_biddingDate_Start))
            {
                DateTime biddingDateStart = Convert.ToDateTime(_biddingDate_Start);
                // Rows with no Bidding_Date pass both bidding-date bounds.
                v_Project_Registries = v_Project_Registries.Where(u => u.Bidding_Date >= biddingDateStart || u.Bidding_Date == null);
            }
            //根据投标日期小于某个时间查询
            if (!string.IsNullOrEmpty(_biddingDate_End))
            {
                DateTime biddingDateEnd = Convert.ToDateTime(_biddingDate_End);
                v_Project_Registries = v_Project_Registries.Where(u => u.Bidding_Date <= biddingDateEnd || u.Bidding_Date == null);
            }
            //根据合同获得率查询
            if (!string.IsNullOrEmpty(_winRate))
            {
                // Win_Rate must equal the input string exactly.
                v_Project_Registries = v_Project_Registries.Where(u => u.Win_Rate.Equals(_winRate));
            }

            //根据BDM查询
            if (!string.IsNullOrEmpty(obj.ItemParam.BDM.ToString()))
            {
                // BDM is read straight from the dynamic body here rather than through a local like
                // the other fields.
                string[] bdm = obj.ItemParam.BDM.ToString().Split(',');
                v_Project_Registries = v_Project_Registries.Where(u => bdm.Contains(u.BDM));
            }

            //全文检索
            if (!string.IsNullOrEmpty(_fullText))
            {
                // Full text matches a substring in any of seven name columns.
                v_Project_Registries = v_Project_Registries.Where(u => u.Project_Name_CN.Contains(_fullText) ||
                u.Project_Name_EN.Contains(_fullText) || u.Project_Status_Name.Contains(_fullText)
                || u.Branch_Name_CN.Contains(_fullText) || u.Branch_Name_EN.Contains(_fullText) || u.SalesRegion_Name.Contains(_fullText)
                || u.Main_Office_Name.Contains(_fullText));
            }

            //按公司及子公司限定产品线
            if (_org1 == "0001" && _org2 == "00010003")
            {
                // For org pair "0001"/"00010003", Product_Line must contain both "CP" and "BU".
                v_Project_Registries = v_Project_Registries.Where(u => u.Product_Line.Contains("CP") && u.Product_Line.Contains("BU"));
            }
            if (_org1 == "0001" && _org2 == "00010001")
            {
                // For org pair "0001"/"00010001", keep rows containing "CP", "MVC" or "PD", then
                // drop rows whose Product_Line is exactly "CP BU".
                v_Project_Registries = v_Project_Registries.Where(u => u.Product_Line.Contains("CP") || u.Product_Line.Contains("MVC") || u.Product_Line.Contains("PD"));
                v_Project_Registries = v_Project_Registries.Where(u => !u.Product_Line.Equals("CP BU"));
            }
            // Distinct collapses rows that appear both in the base scope and in a Concat branch,
            // so the sums and counts below see each row once.
            v_Project_Registries = v_Project_Registries.Distinct();
            // Casting to decimal? makes Sum yield null on an empty set instead of throwing; the
            // null is turned into 0 below.
            var sum = v_Project_Registries.Sum(u => (decimal?)u.Potential_Volume);//项目设备量(台)
            if (sum == null)
            {
                sum = 0;
            }
            // The filtered project numbers are joined with commas, e.g. 12,15,40, to form the IN
            // list; with no rows proids is empty, the query is skipped and the three totals stay
            // "0".
            var proids = string.Join(",", v_Project_Registries.Select(u => u.Project_NO).ToList());
            var sum_proapp = "0";
            var sum_prowin = "0";
            var sum_proapp_order = "0";
            DataTable dt = null;


            if (!string.IsNullOrEmpty(proids))
            {
                // The three price sums are aggregated in SQL and come back as a single row.
                dt = pc.ExecuteDataTable($@"select sum(Approved_Offer_Total_Net_Price) Approved_Offer_Total_Net_Price,
sum(Win_Offer_Total_Net_Price) Win_Offer_Total_Net_Price,sum(Approved_Order_Total_Net_Price) Approved_Order_Total_Net_Price
 from  Project_ETL_Summary   where Project_NO in ({proids})");
                if (dt.Rows.Count > 0)
                {
                    // A NULL sum, such as when no summary rows match, comes through as DBNull and
                    // becomes an empty string from ToString.
                    sum_proapp = dt.Rows[0]["Approved_Offer_Total_Net_Price"].ToString();//项目批准报价
                    sum_prowin = dt.Rows[0]["Win_Offer_Total_Net_Price"].ToString();//项目中标金额
                    sum_proapp_order = dt.Rows[0]["Approved_Order_Total_Net_Price"].ToString();//项目批准订单金额
                }
            }


            // The count covers all filtered rows across every page and is taken before ordering
            // and paging.
            pageInfo.totalnum = v_Project_Registries.ToList().Count();
            //默认按ID倒序排序
            if (string.IsNullOrEmpty(pageInfo.sortItem))
            {
                // Newest IDs come first when no sort column is given.
                v_Project_Registries = v_Project_Registries.OrderByDescending(u => u.ID);
            }
            else
            {
                // OrderBySelf orders by the column named in sortItem, using sortType for the
                // direction.
                v_Project_Registries = v_Project_Registries.OrderBySelf<V_Project_Registry>(pageInfo.sortItem, pageInfo.sortType);
            }

            // pageNum is 1-based: with pageSize 20 and pageNum 3, 40 rows are skipped and rows 41
            // to 60 are taken.
            var pageList = v_Project_Registries.Skip(pageInfo.pageSize * (pageInfo.pageNum - 1)).Take(pageInfo.pageSize);

            // The page, the PageInfo holding totalnum, and the four totals are wrapped together;
            // the volume stays decimal? while the three price sums stay strings.
            datenew = new SearchResult<List<V_Project_Registry>, PageInfo, SumTotals<decimal?, string, string, string>>(pageList.ToList(), pageInfo, new SumTotals<decimal?, string, string, string>(sum, sum_proapp, sum_prowin, sum_proapp_order));

            // The wrapped result is serialized with the success flag, message and status.
            return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
