/*
 * Builds an Excel export of the project registry rows that the current user may see, after
 * narrowing them by the filters posted in ItemParam. The method first picks a base query from the
 * user's role and the requested view type, then widens it with regions, offices and branches read
 * from Base_View_Management for the user's login. It then chains optional filters onto the
 * deferred query and removes duplicates. Finally it writes the chosen columns to an .xlsx file and
 * streams that file back as a download.
 */
using EMSPR.Common;
using EMSPR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Description;

namespace SPR.WebAPI.Controllers
{
    public partial class ProjectRegistryController : BaseApiController
    {
        /// <summary>
        /// 导出Excel
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public HttpResponseMessage Post_ProjectExcelOutput(dynamic obj)
        {
            // Each filter value is read from the dynamic ItemParam object; a field that is missing
            // or empty leaves its filter unapplied below.
            string regionId = obj.ItemParam.Region_ID;
            string productLine = obj.ItemParam.Main_Office_ID;
            string _createdBy = obj.ItemParam.Created_By;
            string _projectName = obj.ItemParam.Project_Name_CN;
            string _pabName = obj.ItemParam.PaB_Name_CN;
            string _projectStatus = obj.ItemParam.Project_Status;
            string _projectSource = obj.ItemParam.Project_Source;
            string _projectNo = obj.ItemParam.Project_NO;
            string _level4_code = obj.ItemParam.Level_4_Code;
            string _projectCustomerName = obj.ItemParam.Customer_Name;
            string _projectEndUserName = obj.ItemParam.End_User_Name;
            string _projectPg0 = obj.ItemParam.PG0;
            string _approvedDateSart = obj.ItemParam.Approved_Date_Sart;
            string _approvedDateEnd = obj.ItemParam.Approved_Date_End;
            string _biddingDateStart = obj.ItemParam.Bidding_Date_Start;
            string _biddingDateEnd = obj.ItemParam.Bidding_Date_End;
            string _winRate = obj.ItemParam.Win_Rate;
            string _bdm = obj.ItemParam.BDM;
            string _fullText = obj.ItemParam.FullText;
            string _productTypeSelectedValues = obj.ItemParam.type;
            string _productLineSelectedValues = obj.ItemParam.Product_Line;
            string _orgSelectedValues1 = obj.ItemParam.Org1;
            string _orgSelectedValues2 = obj.ItemParam.Org2;
            var userInfo = currentUserInfo.GetUserInfo();
            // Any role whose Role_Mark equals "admin", compared case-insensitively, marks the user
            // as an administrator for the override further down.
            var isMoudleMange = currentUserInfo.GetAuthRoleOrg().Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            //方便查看明细数据
            string login = "," + userInfo.Login_ID + ",";
            // By default the user sees projects they created, or projects whose comma-separated
            // BDM, RBD, OM or RGM list holds their login. Both sides are wrapped in commas so only
            // whole entries match: login "12" becomes ",12,", which matches BDM "5,12" (",5,12,")
            // but not "123".
            var _Project = VProjectRegistryService.IQueryable(u => u.Created_By == userInfo.ID || ("," + u.BDM + ",").Contains(login) || ("," + u.RBD + ",").Contains(login) || ("," + u.OM + ",").Contains(login) || ("," + u.RGM + ",").Contains(login));
            // View type "1" keeps only the user's own projects, excluding status "0001". Type "2"
            // keeps only the BDM/RBD matches and type "3" only the OM/RGM matches; any other value
            // keeps the default query.
            if (_productTypeSelectedValues == "1")
            {
                //只查看自己
                _Project = VProjectRegistryService.IQueryable(u => u.Created_By == userInfo.ID && u.Project_Status != "0001");
            }
            else if (_productTypeSelectedValues == "2")
            {
                //BDM RBD
                _Project = VProjectRegistryService.IQueryable(u => ("," + u.BDM + ",").Contains(login) || ("," + u.RBD + ",").Contains(login));
            }
            else if (_productTypeSelectedValues == "3")
            {
                // om rgm
                _Project = VProjectRegistryService.IQueryable(u => ("," + u.OM + ",").Contains(login) || ("," + u.RGM + ",").Contains(login));
            }
            // Administrators and users with a negative ID get every row, which replaces whichever
            // base query was chosen above.
            if (isMoudleMange.Count > 0 || userInfo.ID < 0)
            {
                //管理员查看可以所有
                _Project = VProjectRegistryService.IQueryable();
            }
            // Single quotes in the login are doubled before the value is placed in the SQL
            // literal, and a null login is searched as an empty string.
            var list = pc.ExecuteList<Base_View_Management>(string.Format(" select * from Base_View_Management  where  user_id= '{0}' ", (userInfo.Login_ID ?? string.Empty).Replace("'", "''")));
            if (list.Count > 0)
            {
                // These selections are lazy projections over the list already loaded, and they are
                // re-evaluated each time they are counted or used inside a predicate.
                var region = list.Select(m => m.Region);
                var office = list.Select(m => m.Main_Office);
                var branch = list.Select(m => m.Branch);
                // When regions are configured but no offices, projects are added whose Region_ID
                // occurs as a substring of any region entry.
                if (region.Count(o => !string.IsNullOrEmpty(o)) > 0)
                {
                    if (office.Count(o => !string.IsNullOrEmpty(o)) == 0)
                    {
                        var list_add = VProjectRegistryService.IQueryable(u => region.Count(o => o.Contains(u.Region_ID)) > 0);
                        // Concat appends rows that may already be in the base query; the Distinct
                        // call further down removes the repeats.
                        _Project = _Project.Concat(list_add);
                    }
                }
                // When offices are configured but no regions, projects are added by Main_Office_ID
                // in the same substring way.
                if (region.Count(o => !string.IsNullOrEmpty(o)) == 0)
                {
                    if (office.Count(o => !string.IsNullOrEmpty(o)) > 0)
                    {
                        var list_add = VProjectRegistryService.IQueryable(u => office.Count(o => o.Contains(u.Main_Office_ID)) > 0);
                        _Project = _Project.Concat(list_add);
                    }
                }
                if (region.Count(o => !string.IsNullOrEmpty(o)) > 0)
                {
                    if (office.Count(o => !string.IsNullOrEmpty(o)) > 0)
                    {
                        // With both configured, && binds tighter than ||, so a row qualifies by
                        // matching both region and office, or by having its Level_4_Code in the
                        // branch list. If neither regions nor offices are set, nothing is added.
                        var list_add = VProjectRegistryService.IQueryable(u => region.Count(o => o.Contains(u.Region_ID)) > 0 && office.Count(o => o.Contains(u.Main_Office_ID)) > 0 || branch.Contains(u.Level_4_Code));
                        _Project = _Project.Concat(list_add);
                    }
                }
            }

            // A project passes if any selected product line occurs as a substring of its
            // Product_Line, so "CP" also matches "CP BU".
            if (!string.IsNullOrEmpty(_productLineSelectedValues))
            {
                var products = _productLineSelectedValues.Split(',').ToList();
                _Project = _Project.Where(u => products.Any(i => u.Product_Line.Contains(i)));
            }
            // Region and main office filters, by contrast, need an exact match against one of the
            // comma-separated IDs.
            if (!string.IsNullOrEmpty(regionId))
            {
                var regionID = regionId.Split(',');
                _Project = _Project.Where(u => regionID.Contains(u.Region_ID));
            }
            if (!string.IsNullOrEmpty(productLine))
            {
                var mainOfficeID = productLine.Split(',');
                _Project = _Project.Where(u => mainOfficeID.Contains(u.Main_Office_ID));
            }
            //支持多选
            if (!string.IsNullOrEmpty(_createdBy))
            {
                // The Select is deferred, so a non-numeric or empty segment (for example from
                // "3,") throws FormatException only when the query is run, not here.
                var created_Bylist = _createdBy.Split(',').ToList().Select(u => Convert.ToInt32(u));
                _Project = _Project.Where(u => created_Bylist.Contains(u.Created_By));
            }
            if (!string.IsNullOrEmpty(_projectName))
            {
                _Project = _Project.Where(u => u.Project_Name_CN.Contains(_projectName));
            }
            if (!string.IsNullOrEmpty(_pabName))
            {
                _Project = _Project.Where(u => u.Pab_List.Contains(_pabName));
            }
            if (!string.IsNullOrEmpty(_projectStatus))
            {
                _Project = _Project.Where(u => u.Project_Status == _projectStatus);
            }
            if (!string.IsNullOrEmpty(_projectSource))
            {
                // Convert.ToInt32 throws at once if the source or number text is not an integer.
                int project_Source = Convert.ToInt32(_projectSource);
                _Project = _Project.Where(u => u.Project_Source == project_Source);
            }
            if (!string.IsNullOrEmpty(_projectNo))
            {
                int projectNo = Convert.ToInt32(_projectNo);
                _Project = _Project.Where(u => u.Project_NO == projectNo);
            }
            if (!string.IsNullOrEmpty(_level4_code))
            {
                var level4_code = _level4_code.Split(',');
                _Project = _Project.Where(u => level4_code.Contains(u.Level_4_Code));
            }
            if (!string.IsNullOrEmpty(_projectCustomerName))
            {
                // The customer value is compared for equality with Cusomer_NO rather than searched
                // as a substring.
                _Project = _Project.Where(u => u.Cusomer_NO == _projectCustomerName);
            }
            if (!string.IsNullOrEmpty(_projectEndUserName))
            {
                _Project = _Project.Where(u => u.End_User_Name_CN.Contains(_projectEndUserName));
            }
            if (!string.IsNullOrEmpty(_approvedDateSart))
            {
                // The approved-date range is applied to Created_Date and is inclusive. An end
                // value with no time part means midnight, so rows created later that same day fall
                // outside the range.
                var approvedDateSart = Convert.ToDateTime(_approvedDateSart);
                _Project = _Project.Where(u => u.Created_Date >= approvedDateSart);
            }
            if (!string.IsNullOrEmpty(_approvedDateEnd))
            {
                var approvedDateEnd = Convert.ToDateTime(_approvedDateEnd);
                _Project = _Project.Where(u => u.Created_Date <= approvedDateEnd);
            }
            if (!string.IsNullOrEmpty(_biddingDateStart))
            {
                var biddingDateStart = Convert.ToDateTime(_biddingDateStart);
                // Both bidding-date bounds also keep rows with no Bidding_Date at all.
                _Project = _Project.Where(u => (u.Bidding_Date >= biddingDateStart || u.Bidding_Date == null));
            }
            if (!string.IsNullOrEmpty(_biddingDateEnd))
            {
                var biddingDateEnd = Convert.ToDateTime(_biddingDateEnd);
                _Project = _Project.Where(u => (u.Bidding_Date <= biddingDateEnd || u.Bidding_Date == null));
            }
            if (!string.IsNullOrEmpty(_winRate))
            {
                _Project = _Project.Where(u => u.Win_Rate.Equals(_winRate));
            }
            if (!string.IsNullOrEmpty(_bdm))
            {
                var bdm = _bdm.Split(',');
                // Here BDM must equal one of the given values as a whole field, unlike the
                // comma-wrapped entry match used for visibility.
                _Project = _Project.Where(u => bdm.Contains(u.BDM));
            }
            if (!string.IsNullOrEmpty(_fullText))
            {
                // The full-text term passes a row if it appears in any of these seven name and
                // status columns.
                _Project = _Project.Where(u =>
                                                u.Project_Name_CN.Contains(_fullText) || u.Project_Name_EN.Contains(_fullText) ||
                                                u.Project_Status_Name.Contains(_fullText) || u.Branch_Name_CN.Contains(_fullText) ||
                                                u.Branch_Name_EN.Contains(_fullText) || u.SalesRegion_Name.Contains(_fullText) ||
                                                u.Main_Office_Name.Contains(_fullText)
                                            );
            }
            // Only these two org code pairs narrow by product line. The first keeps lines
            // containing both "CP" and "BU"; the second keeps CP, MVC or PD lines but drops a line
            // exactly equal to "CP BU". Any other pair leaves the query unchanged.
            if (_orgSelectedValues1 == "0001" && _orgSelectedValues2 == "00010003")
            {
                //only查看光进铜退(CP BU)
                _Project = _Project.Where(u => u.Product_Line.Contains("CP") && u.Product_Line.Contains("BU"));
            }
            else if (_orgSelectedValues1 == "0001" && _orgSelectedValues2 == "00010001")
            {
                //ntg 除了“光进铜退(CP BU)”外
                _Project = _Project.Where(u => u.Product_Line.Contains("CP") || u.Product_Line.Contains("MVC") || u.Product_Line.Contains("PD"));
                _Project = _Project.Where(u => !u.Product_Line.Equals("CP BU"));
            }
            _Project = _Project.Distinct();
            // Casting to decimal? makes an empty result sum to null instead of throwing, and the
            // ?? turns that into 0.
            var sum = _Project.Sum(u => (decimal?)u.Potential_Volume) ?? 0;
            // This runs the query and joins the integer project numbers into a list such as
            // "101,205". An empty result leaves the string empty, and the summary query is then
            // skipped.
            var _sqlProjectNo = string.Join(",", _Project.Select(u => u.Project_NO).ToList());
            DataTable dt_summary = null;
            if (!string.IsNullOrEmpty(_sqlProjectNo))
            {
                // The three net-price totals are summed over every exported project number in a
                // single query.
                dt_summary = pc.ExecuteDataTable(string.Format(@"select sum(Approved_Offer_Total_Net_Price) Approved_Offer_Total_Net_Price,
sum(Win_Offer_Total_Net_Price) Win_Offer_Total_Net_Price,sum(Approved_Order_Total_Net_Price) Approved_Order_Total_Net_Price
 from  Project_ETL_Summary   where Project_NO in ({0})", _sqlProjectNo));
                if (dt_summary.Rows.Count > 0)
                {
                    var Approved_Offer_Total_Net_Price = dt_summary.Rows[0]["Approved_Offer_Total_Net_Price"].ToString();
                    var Win_Offer_Total_Net_Price = dt_summary.Rows[0]["Win_Offer_Total_Net_Price"].ToString();
                    var Approved_Order_Total_Net_Price = dt_summary.Rows[0]["Approved_Order_Total_Net_Price"].ToString();
                }
            }
            // The projection picks the fields that become the DataTable columns and runs the
            // filtered query again.
            DataTable dt = EnumerableToDataTable.ConvertToDataTable(_Project.Select(u => new
            {
                Project_Name_CN = u.Project_Name_CN,
                Project_Status_Name = u.Project_Status_Name,
                Project_Source_Name = u.Project_Source_Name,
                Project_NO = u.Project_NO,
                Branch_Name_CN = u.Branch_Name_CN,
                User_Name_CN = u.User_Name_CN,
                SalesRegion_Name = u.SalesRegion_Name,
                SalesMain_Office_Name = u.SalesMain_Office_Name,
                Potential_Volume = u.Potential_Volume,
                Created_Date = u.Created_Date,
                Valid_Date = u.Valid_Date,
                Bidding_Date = u.Bidding_Date,
                Modified_Date = u.Modified_Date
            }));
            // The Created_Date column is renamed so the exported header reads Submit_Date.
            dt.Columns["Created_Date"].ColumnName = "Submit_Date";
            dt.AcceptChanges();
            // The name carries a timestamp; "hh" is the 12-hour clock field.
            string outputFdileName = "ProjectView_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";

            ExcelHelper excelHelper = new ExcelHelper();
            // ExportExport returns the path of the workbook it wrote, and that file is then opened
            // for the response.
            var fileNamePath = excelHelper.ExportExport(outputFdileName, dt);
            string path = fileNamePath;
            // The stream is handed to StreamContent, which reads it as the response body.
            // FileMode.Open requires the exported file to exist.
            FileStream FileStream = new FileStream(path, FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(FileStream);
            // The octet-stream type together with an attachment disposition makes the client save
            // the body under outputFdileName.
            result.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("attachment")
            {
                FileName = outputFdileName
            };
            return result;
        }
    }
}
