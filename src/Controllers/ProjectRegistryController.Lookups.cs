/*
 * Serves lookup lists for a project registry screen: agent records filtered by name or number,
 * provinces, cities by province code, a check of a city against a main office, and distinct
 * region, main office and sales user lists. Each action starts from a service's IQueryable,
 * narrows it by the optional inputs and materializes it with ToList. It then stores the result in
 * the controller's datenew field and passes that, with the shared message and status fields, to
 * APIResult.ResponseJson. The first argument to ResponseJson is true in every action, so a failure
 * shows only as message set to a failure enum value.
 */
using SPR.WebAPI.Models;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class ProjectRegistryController : BaseApiController
    {
        #region
        #endregion
        /// <summary>
        /// 获取代理SSM列表
        /// </summary>
        /// <date>2022-03-30</date>
        [HttpPost]
        public string Post_PabListData(dynamic obj)
        {
            // Filters are applied only for non-empty inputs, so a request with both names empty
            // returns every record, limited only by recordNo.
            var legI = Base_PAB_Basic_InfoService.IQueryable();
            string PAB_Name_CN = obj.PAB_Name_CN;
            string PAB_NO = obj.PAB_NO;
            int recordNo = obj.recordNo;

            if (!string.IsNullOrEmpty(PAB_Name_CN))
            {
                // Substring match on both fields, unlike the exact equality Get_PabInfo uses on
                // the same columns.
                legI = legI.Where(u => u.PAB_Name_CN.Contains(PAB_Name_CN));
            }
            if (!string.IsNullOrEmpty(PAB_NO))
            {
                legI = legI.Where(u => u.PAB_NO.Contains(PAB_NO));
            }
            // A recordNo of 0 means no limit; for example, recordNo 20 caps the list at 20 rows
            // after the name and number filters.
            if (recordNo != 0)
            {
                legI = legI.Take(recordNo);
            }
            datenew = new { data = legI.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取代理SSM信息
        /// </summary>
        /// <date>2022-03-30</date>
        [HttpPost]
        public string Get_PabInfo(dynamic obj)
        {
            var legI = Base_PAB_Basic_InfoService.IQueryable();
            string PAB_Name_CN = obj.PAB_Name_CN;
            string PAB_NO = obj.PAB_NO;
            int recordNo = obj.recordNo;

            if (!string.IsNullOrEmpty(PAB_Name_CN))
            {
                // Exact match, so only records named precisely pass; when both fields are given
                // they combine as AND.
                legI = legI.Where(u => u.PAB_Name_CN == PAB_Name_CN);
            }
            if (!string.IsNullOrEmpty(PAB_NO))
            {
                legI = legI.Where(u => u.PAB_NO == PAB_NO);
            }
            if (recordNo != 0)
            {
                legI = legI.Take(recordNo);
            }
            datenew = new { data = legI.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取省数据
        /// </summary>
        /// <date>2022-03-30</date>
        [HttpGet]
        public string Get_Province()
        {
            var data = Base_ProvinceService.IQueryable();

            datenew = new { data = data.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取城市数据
        /// </summary>
        /// <date>2022-03-30</date>
        [HttpGet]
        public string Get_City(string Province)
        {
            var data = Base_CityService.IQueryable();

            if (!string.IsNullOrEmpty(Province))
            {
                // "All" skips the province filter and returns every city, while a null or empty
                // Province returns no new data and sets the failure message.
                if (Province != "All")
                {
                    data = data.Where(u => u.Province_Code == Province);
                }

                datenew = new { data = data.ToList() };
            }
            else 
            {
                message = EMSPR.Model.Enum.Enum_Message.数据传输失败;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        
        /// <summary>
        /// 获取项目城市与主办机构是否在区域子公司内
        /// </summary>
        /// <date>2021-09-14</date>
        [HttpGet]
        public string Get_IsSameRegion(string city_code, string office_code)
        {
            // Only the first city row with this code is checked; an unknown city and a different
            // main office both yield result false.
            var data = VBaseCityMainOfficeService.IQueryable().Where(o => o.City_Code == city_code).FirstOrDefault();
            if (data != null && data.Main_Office_ID == office_code)
            {
                datenew = new { result = true };
            }
            else 
            {
                datenew = new { result = false };
                // The success flag passed to ResponseJson stays true here; the negative outcome is
                // carried by result and message.
                message = EMSPR.Model.Enum.Enum_Message.数据传输失败;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取项目登记查询区域列表
        /// </summary>
        /// <date>2022-04-06</date>
        [HttpGet]
        public string Get_QueryRegionListData(string Type)
        {
            var data = new object();
            // Type "0" reads the registry view and "1" the task service; any other value leaves
            // data as an empty object and sets the failure message.
            if (Type == "0")
            {
                // Distinct over the anonymous ID and name pair removes regions repeated across
                // many projects.
                data = VProjectRegistryService.IQueryable().Select(u => new { Region_ID = u.Region_ID, Region_Name = u.Region_Name }).Distinct().ToList();
            }
            else if(Type == "1")
            {
                data = ProjectTaskService.IQueryable().Select(u => new { Region_ID = u.Region_ID, Region_Name = u.Region_Name }).Distinct().ToList();
            }
            else
            {
                message = EMSPR.Model.Enum.Enum_Message.数据传输失败;
            }
            datenew = new { data = data };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取项目登记查询主办机构列表
        /// </summary>
        /// <date>2022-04-06</date>
        [HttpGet]
        public string Get_QueryMainOfficeListData(string Type)
        {
            var data = new object();
            if (Type == "0")
            {
                // Same Type switch as the region list, projecting main office ID and name pairs
                // instead.
                data = VProjectRegistryService.IQueryable().Select(u => new { Main_Office_ID = u.Main_Office_ID, Main_Office_Name = u.Main_Office_Name }).Distinct().ToList();
            }
            else if (Type == "1")
            {
                data = ProjectTaskService.IQueryable().Select(u => new { Main_Office_ID = u.Main_Office_ID, Main_Office_Name = u.Main_Office_Name }).Distinct().ToList();
            }
            else
            {
                message = EMSPR.Model.Enum.Enum_Message.数据传输失败;
            }
            datenew = new { data = data };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取项目登记查询售前列表
        /// </summary>
        /// <date>2022-04-06</date>
        [HttpGet]
        public string Get_QuerySalesListData(string Type)
        {
            var data = new object();
            if (Type == "0")
            {
                // Distinct applies to all three fields, so a creator whose English or Chinese name
                // differs between rows appears once per variant.
                data = VProjectRegistryService.IQueryable().Select(u => new { Created_By = u.Created_By, User_Name_EN = u.User_Name_EN, User_Name_CN = u.User_Name_CN }).Distinct().ToList();
            }
            else if (Type == "1")
            {
                data = ProjectTaskService.IQueryable().Select(u => new { Created_By = u.Created_By, User_Name_EN = u.User_Name_EN, User_Name_CN = u.User_Name_CN }).Distinct().ToList();
            }
            else
            {
                message = EMSPR.Model.Enum.Enum_Message.数据传输失败;
            }
            datenew = new { data = data };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
