/*
 * Serves paged, filtered lists of base master data (DI, PAB, OEM, region code and branch code
 * records) as HTTP POST actions. Each action reads a dynamic JSON body with PageParam, read into
 * PageInfo, and ItemParam, a set of filter strings. It narrows an IQueryable with one filter per
 * non-empty field, stores the filtered count in PageParam.totalnum, sorts by a default key or a
 * requested column, and takes one page. The DI, PAB and OEM rows get display names looked up row
 * by row through the dictionary, city, province, branch and user services. The result goes into
 * the inherited datenew field and is returned through APIResult.ResponseJson; the service
 * properties are not assigned here and must be set before any action runs.
 */
using EMSPR.Common.OrderBy;
using EMSPR.IBLL;
using EMSPR.Model;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// BaseAutoController类
    /// </summary>
    public class BaseAutoController : BaseApiController
    {
        #region Property

        public IBase_DI_Basic_InfoService BaseDIBasicInfoService { get; set; }

        public IBase_PAB_Basic_InfoService BasePABBasicInfoService { get; set; }

        public IBase_OEM_ListService BaseOEMListService { get; set; }
        public IBase_Region_CodeService BaseRegionCodeService { get; set; }
        public IBase_Branch_CodeService BaseBranchCodeService { get; set; }

        /// <summary>
        /// The DI and PAB list actions read from these view services, so their rows and filter
        /// fields come from the views rather than the base-table services above.
        /// </summary>
        public IV_Base_DI_Basic_InfoService VBaseDIBasicInfoService { get; set; }

        public IV_Base_PAB_Basic_InfoService VBasePABBasicInfoService { get; set; }

        public IBase_CityService CityService { get; set; }

        public IBase_DictionaryService DictionaryService { get; set; }

        public IBase_ProvinceService ProvinceService { get; set; }

        public IAuth_Internal_User_ProfileService UserProfileService { get; set; }

        public IBase_BranchService BranchService { get; set; }
        #endregion

        #region == 基础数据维护 ==

        [HttpPost]
        public string Post_BaseDIBasicInfoList(dynamic obj)
        {
            // PageParam is turned back into JSON text and read as PageInfo, which gives typed
            // pageNum, pageSize, sortItem and sortType values; if the body has no PageParam, the
            // dynamic ToString call on null throws.
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var list = VBaseDIBasicInfoService.IQueryable();
            // Assigning a dynamic member to string converts it at runtime, and a property missing
            // from ItemParam gives null, which the checks below treat as no filter.
            string Code = obj.ItemParam.Code;
            string CNOC_Code = obj.ItemParam.CNOC_Code;
            string Name = obj.ItemParam.Name;
            string EN_Name = obj.ItemParam.EN_Name;
            string Duty_Saler_Name = obj.ItemParam.Duty_Saler_Name;
            string Region = obj.ItemParam.Region;
            // This action reads the lower-case key city, unlike the other keys.
            string City = obj.ItemParam.city;
            // Filters are substring matches joined by AND: Code "12" with Region "E" keeps only
            // rows whose DI number contains "12" and whose region code contains "E"; a null or
            // empty value adds no condition.
            if (!string.IsNullOrEmpty(Code))
            {
                list = list.Where(u => u.Tip_Di_Number.Contains(Code));
            }
            if (!string.IsNullOrEmpty(CNOC_Code))
            {
                list = list.Where(u => u.CNOC_NO.Contains(CNOC_Code));
            }
            if (!string.IsNullOrEmpty(Name))
            {
                list = list.Where(u => u.Di_Name_Cn.Contains(Name));
            }
            if (!string.IsNullOrEmpty(EN_Name))
            {
                list = list.Where(u => u.Di_Name_En.Contains(EN_Name));
            }
            if (!string.IsNullOrEmpty(Duty_Saler_Name))
            {
                list = list.Where(u => u.Duty_Saler_Name.Contains(Duty_Saler_Name));
            }
            if (!string.IsNullOrEmpty(Region))
            {
                list = list.Where(u => u.Region_Code.Contains(Region));
            }
            if (!string.IsNullOrEmpty(City))
            {
                list = list.Where(u => u.Registration_City_Code.Contains(City));
            }
            
            // Counting after the filters but before sorting and paging makes total the number of
            // all matching rows, not the size of the returned page.
            PageParam.totalnum = list.Count();
            // With no sortItem the rows are ordered by ID; otherwise the requested column name and
            // direction go to OrderBySelf, so the sort is set before Skip and Take pick the page.
            if (string.IsNullOrEmpty(PageParam.sortItem))
            {
                list = list.OrderBy(u => u.ID);
            }
            else
            {
                list = list.OrderBySelf(PageParam.sortItem, PageParam.sortType);
            }
            // pageNum counts from 1: with pageSize 20 and pageNum 3 this skips 40 rows and takes
            // rows 41 to 60.
            var datalist = list.Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            // ToList runs the page query once, and the projection then runs in memory, so each row
            // triggers its own dictionary lookup and city lookup; an empty city code gives "", but
            // a code with no matching city makes First throw.
            datenew = new
            {
                rows = datalist.ToList().Select(u => new
                {
                    u.Duty_Saler_Name,
                    u.Tip_Di_Number,
                    u.ID,
                    u.CNOC_NO,
                    u.Region_Code,
                    u.Di_Name_Cn,
                    u.Di_Name_En,
                    u.Duty_Saler_ID,
                    u.Registration_City_Code,
                    u.Address_Cn,
                    u.Address_En,
                    Region = GetDictionaryName("REGION", u.Region_Code),
                    CityName = String.IsNullOrEmpty(u.Registration_City_Code) ? "" : CityService.IQueryable(x => x.City_Code == u.Registration_City_Code).First().City_Name,
                    status = u.Status
                }),
                total = PageParam
            };
            // The success flag is passed as true, with the message and status values inherited
            // from the base controller.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Follows the same filter, count, sort and page steps as the DI list, over the PAB view,
        /// with an office filter and names from both the REGION and MAIN_OFFICE dictionary types.
        /// </summary>
        [HttpPost]
        public string Post_BasePABBasicInfoList(dynamic obj)
        {
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var list = VBasePABBasicInfoService.IQueryable();
            string PAB_NO = obj.ItemParam.PAB_NO;
            string SAP_NO = obj.ItemParam.SAP_NO;
            string CNOC_NO = obj.ItemParam.CNOC_NO;
            string PAB_Name_EN = obj.ItemParam.PAB_Name_EN;
            string PAB_Name_CN = obj.ItemParam.PAB_Name_CN;
            string Duty_Saler_Name = obj.ItemParam.Duty_Saler_Name;
            string Region = obj.ItemParam.Region;
            string Office = obj.ItemParam.Office;
            if (!string.IsNullOrEmpty(PAB_NO))
            {
                list = list.Where(u => u.PAB_NO.Contains(PAB_NO));
            }
            if (!string.IsNullOrEmpty(SAP_NO))
            {
                list = list.Where(u => u.SAP_NO.Contains(SAP_NO));
            }
            if (!string.IsNullOrEmpty(CNOC_NO))
            {
                list = list.Where(u => u.CNOC_NO.Contains(CNOC_NO));
            }
            if (!string.IsNullOrEmpty(PAB_Name_EN))
            {
                list = list.Where(u => u.PAB_Name_EN.Contains(PAB_Name_EN));
            }
            if (!string.IsNullOrEmpty(PAB_Name_CN))
            {
                list = list.Where(u => u.PAB_Name_CN.Contains(PAB_Name_CN));
            }
            if (!string.IsNullOrEmpty(Duty_Saler_Name))
            {
                list = list.Where(u => u.Duty_Saler_Name.Contains(Duty_Saler_Name));
            }
            if (!string.IsNullOrEmpty(Region))
            {
                list = list.Where(u => u.Region_Code.Contains(Region));
            }
            if (!string.IsNullOrEmpty(Office))
            {
                list = list.Where(u => u.Office_Code.Contains(Office));
            }
            PageParam.totalnum = list.Count();
            if (string.IsNullOrEmpty(PageParam.sortItem))
            {
                list = list.OrderBy(u => u.ID);
            }
            else
            {
                list = list.OrderBySelf(PageParam.sortItem, PageParam.sortType);
            }
            var datalist = list.Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            datenew = new
            {
                rows = datalist.ToList().Select(u => new
                {
                    u.Duty_Saler_Name,
                    u.ID,
                    u.PAB_NO,
                    u.SAP_NO,
                    u.CNOC_NO,
                    u.PAB_Name_CN,
                    u.PAB_Name_EN,
                    u.Region_Code,
                    u.Office_Code,
                    u.City_Code,
                    u.Duty_Sales_ID,
                    u.Address,
                    u.EN_Address,
                    Region = GetDictionaryName("REGION", u.Region_Code),
                    Office = GetDictionaryName("MAIN_OFFICE", u.Office_Code),
                    CityName = String.IsNullOrEmpty(u.City_Code) ? "" : CityService.IQueryable(x => x.City_Code == u.City_Code).First().City_Name,
                    status = u.status
                }),
                total = PageParam
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        [HttpPost]
        public string Post_BaseOEMList(dynamic obj)
        {
            // Same PageParam and ItemParam shape as the other list actions.
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            // Unlike the DI and PAB lists, this reads the base OEM service directly and has no
            // view behind it.
            var list = BaseOEMListService.IQueryable();
            string OEM_NO = obj.ItemParam.OEM_NO;
            string OEM_Name_CN = obj.ItemParam.OEM_Name_CN;
            string OEM_Name_EN = obj.ItemParam.OEM_Name_EN;
            string OEM_Type = obj.ItemParam.OEM_Type;
            string Branch = obj.ItemParam.Branch;
            string OEM_Province = obj.ItemParam.OEM_Province;
            string OEM_City = obj.ItemParam.OEM_City;
            string Sales_Login_ID = obj.ItemParam.Sales_Login_ID;
            if (!string.IsNullOrEmpty(OEM_NO))
            {
                list = list.Where(u => u.OEM_NO.Contains(OEM_NO));
            }
            if (!string.IsNullOrEmpty(OEM_Name_CN))
            {
                list = list.Where(u => u.OEM_Name_CN.Contains(OEM_Name_CN));
            }
            if (!string.IsNullOrEmpty(OEM_Name_EN))
            {
                list = list.Where(u => u.OEM_Name_EN.Contains(OEM_Name_EN));
            }
            if (!string.IsNullOrEmpty(OEM_Type))
            {
                list = list.Where(u => u.OEM_Type.Contains(OEM_Type));
            }

            // The Branch filter is matched against Level_4_Code, the same code the branch name
            // lookups use below.
            if (!string.IsNullOrEmpty(Branch))
            {
                list = list.Where(u => u.Level_4_Code.Contains(Branch));
            }

            if (!string.IsNullOrEmpty(OEM_Province))
            {
                list = list.Where(u => u.OEM_Province.Contains(OEM_Province));
            }
            if (!string.IsNullOrEmpty(OEM_City))
            {
                list = list.Where(u => u.OEM_City.Contains(OEM_City));
            }

            // Sales_Login_ID can hold several comma-separated login IDs, so this substring match
            // hits a record whenever the text appears anywhere in that list, including inside a
            // longer ID.
            if (!string.IsNullOrEmpty(Sales_Login_ID))
            {
                list = list.Where(u => u.Sales_Login_ID.Contains(Sales_Login_ID));
            }

            PageParam.totalnum = list.Count();
            if (string.IsNullOrEmpty(PageParam.sortItem))
            {
                // The default order here is by NO, since these rows are keyed by NO rather than
                // ID.
                list = list.OrderBy(u => u.NO);
            }
            else
            {
                list = list.OrderBySelf(PageParam.sortItem, PageParam.sortType);
            }
            var datalist = list.Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            // After materialization each row can run up to four more queries: city, province, one
            // branch query for the Chinese name and another for the English name, plus one user
            // query per login ID through GetUserName.
            datenew = new
            {
                rows = datalist.ToList().Select(u => new
                {
                    u.NO,
                    u.OEM_Name_CN,
                    u.OEM_Name_EN,
                    u.OEM_Type,
                    u.Level_4_Code,
                    u.OEM_NO,
                    u.OEM_Province,
                    u.OEM_City,
                    u.Sales_Login_ID,
                    CityName = string.IsNullOrEmpty(u.OEM_City) ? "" : CityService.IQueryable(x => x.City_Code == u.OEM_City).First().City_Name,
                    ProviniceName = string.IsNullOrEmpty(u.OEM_Province) ? "" : ProvinceService.IQueryable(x => x.Province_Code == u.OEM_Province).First().Province_Name,
                    UserName = string.IsNullOrEmpty(u.Sales_Login_ID) ? "" : GetUserName(u.Sales_Login_ID),
                    BranchNameCN = string.IsNullOrEmpty(u.Level_4_Code) ? "" : BranchService.IQueryable(x => x.Level_4_Code == u.Level_4_Code).First().Level_4_CN,
                    BranchNameEN = string.IsNullOrEmpty(u.Level_4_Code) ? "" : BranchService.IQueryable(x => x.Level_4_Code == u.Level_4_Code).First().Level_4_EN,
                    u.Status
                }),
                total = PageParam
            };
            // Returns the same rows-plus-total shape as the other list actions.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Resolves a comma-separated list of login IDs into a comma-separated list of the users'
        /// Chinese names; callers pass only non-empty values, since a null login_id would throw on
        /// Split.
        /// </summary>
        public string GetUserName(string login_id)
        {
            // Entries are not trimmed, so "a01, b02" looks up " b02" with its leading space, and
            // an empty entry from ",," looks up an empty Login_ID.
            var listlogin_id = login_id.Split(',').ToList();
            string result = "";
            foreach (var item in listlogin_id)
            {
                // One query per ID; when several profiles share a login ID only the first one's
                // name is used.
                var userlist = UserProfileService.IQueryable(x => x.Login_ID == item).ToList();
                // Unknown IDs are skipped without a placeholder: for "a01,b02,zz" with no profile
                // for zz the result is the names of a01 and b02 only.
                if (userlist.Count != 0)
                {
                    result += userlist.First().User_Name_CN + ",";
                }
            }
            // Every found name is followed by a comma, so the last one is cut here; when nothing
            // was found the result stays "".
            if (result.EndsWith(","))
            {
                result = result.Substring(0, result.Length - 1);
            }
            return result;
        }

        /// <summary>
        /// Maps a code to its display name within one dictionary type, such as REGION or
        /// MAIN_OFFICE, and gives "" when no entry has that Type and Code.
        /// </summary>
        public string GetDictionaryName(string Type, string code)
        {
            string DictionaryName = "";
            var dictionarylist = DictionaryService.IQueryable(x => x.Type == Type && x.Code == code).ToList();
            if (dictionarylist.Count != 0)
            {
                // If duplicate entries exist, the first one returned wins.
                DictionaryName = dictionarylist.First().Name;
            }
            return DictionaryName;
        }

        /// <summary>
        /// Has only two filters and returns the region code entities as they are, with no
        /// projection or name lookups.
        /// </summary>
        [HttpPost]
        public string Post_BaseRegionCodeList(dynamic obj)
        {
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var list = BaseRegionCodeService.IQueryable();
            string Customer_NO = obj.ItemParam.Customer_NO;
            string License_NO = obj.ItemParam.License_NO;
            if (!string.IsNullOrEmpty(Customer_NO))
            {
                list = list.Where(u => u.Customer_NO.Contains(Customer_NO));
            }
            if (!string.IsNullOrEmpty(License_NO))
            {
                list = list.Where(u => u.License_NO.Contains(License_NO));
            }
            PageParam.totalnum = list.Count();
            if (string.IsNullOrEmpty(PageParam.sortItem))
            {
                list = list.OrderBy(u => u.ID);
            }
            else
            {
                list = list.OrderBySelf(PageParam.sortItem, PageParam.sortType);
            }
            var datalist = list.Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            datenew = new
            {
                rows = datalist.ToList(),
                total = PageParam
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Besides substring filters on the code fields, this action takes inclusive date bounds on
        /// Start_Date and End_Date; the request keys are read exactly as spelled, including
        /// Start_Date_Sart and End_Date_Sart.
        /// </summary>
        [HttpPost]
        public string Post_BaseBranchCodeList(dynamic obj)
        {
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var list = BaseBranchCodeService.IQueryable();
            string FYear_Code = obj.ItemParam.FYear_Code;
            string Sign_Group_Code = obj.ItemParam.Sign_Group_Code;
            string License_Region_Code = obj.ItemParam.License_Region_Code;
            string Sign_BU_Code = obj.ItemParam.Sign_BU_Code;
            string License_Zone_Code = obj.ItemParam.License_Zone_Code;
            string Sign_Product_Code = obj.ItemParam.Sign_Product_Code;
            // startdate and enddate bound Start_Date from below and above; starttodate and
            // endtodate do the same for End_Date.
            string startdate = obj.ItemParam.Start_Date_Sart;
            string enddate = obj.ItemParam.Start_Date_End;
            string starttodate = obj.ItemParam.End_Date_Sart;
            string endtodate = obj.ItemParam.End_Date_End;
            string Customer_NO = obj.ItemParam.Customer_NO;
            if (!string.IsNullOrEmpty(FYear_Code))
            {
                list = list.Where(u => u.FYear_Code.Contains(FYear_Code));
            }
            if (!string.IsNullOrEmpty(Sign_Group_Code))
            {
                list = list.Where(u => u.Sign_Group_Code.Contains(Sign_Group_Code));
            }
            if (!string.IsNullOrEmpty(License_Region_Code))
            {
                list = list.Where(u => u.License_Region_Code.Contains(License_Region_Code));
            }
            if (!string.IsNullOrEmpty(Sign_BU_Code))
            {
                list = list.Where(u => u.Sign_BU_Code.Contains(Sign_BU_Code));
            }
            if (!string.IsNullOrEmpty(License_Zone_Code))
            {
                list = list.Where(u => u.License_Zone_Code.Contains(License_Zone_Code));
            }
            if (!string.IsNullOrEmpty(Sign_Product_Code))
            {
                list = list.Where(u => u.Sign_Product_Code.Contains(Sign_Product_Code));
            }
            if (!string.IsNullOrEmpty(startdate))
            {
                // The text is parsed into a local DateTime first, so the query compares against a
                // plain value; Convert.ToDateTime uses the current culture and throws a
                // FormatException on text it cannot parse.
                DateTime d1 = Convert.ToDateTime(startdate);
                list = list.Where(u => u.Start_Date >= d1);
            }
            if (!string.IsNullOrEmpty(enddate))
            {
                DateTime d1 = Convert.ToDateTime(enddate);
                // An upper bound with no time part parses to midnight, so a Start_Date later on
                // that same day falls outside the range.
                list = list.Where(u => u.Start_Date <= d1);
            }
            if (!string.IsNullOrEmpty(starttodate))
            {
                DateTime d1 = Convert.ToDateTime(starttodate);
                list = list.Where(u => u.End_Date >= d1);
            }
            if (!string.IsNullOrEmpty(endtodate))
            {
                DateTime d1 = Convert.ToDateTime(endtodate);
                // The same midnight rule applies to End_Date: a record ending later on the bound's
                // day is left out.
                list = list.Where(u => u.End_Date <= d1);
            }
            if (!string.IsNullOrEmpty(Customer_NO))
            {
                list = list.Where(u => u.Customer_NO.Contains(Customer_NO));
            }
            // Counted after all filters, including the date bounds, and before paging.
            PageParam.totalnum = list.Count();
            if (string.IsNullOrEmpty(PageParam.sortItem))
            {
                list = list.OrderBy(u => u.ID);
            }
            else
            {
                list = list.OrderBySelf(PageParam.sortItem, PageParam.sortType);
            }
            // Same 1-based page arithmetic as the other list actions.
            var datalist = list.Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            datenew = new
            {
                rows = datalist.ToList(),
                total = PageParam
            };
            // Returns the branch code entities as they are, alongside the PageParam that now
            // carries the total.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion
    }
}
