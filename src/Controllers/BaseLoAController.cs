/*
 * Serves LoA records through Web API actions: a paged search over the LoA view, delete by a
 * comma-separated ID list, insert-or-update save, a single-record fetch, and an Excel download.
 * The search and export filter the view by Org1 and Org2, and both use GetDictionaryNames to turn
 * comma-separated SLC and OC code lists into display names. Each JSON action fills the inherited
 * message, status and datenew fields and passes them to APIResult.ResponseJson.
 */
#pragma warning disable 1591

namespace SPR.WebAPI.Controllers
{
    using EMSPR.IBLL;
    using EMSPR.IDAL;
    using EMSPR.Model;
    using EMSPR.Model.Enum;    
    using EMSPR.Common.OrderBy;
    using Newtonsoft.Json;
    using SPR.WebAPI.Models;
    using System;
    using System.IO;
    using System.Linq;
    using System.Web;
    using System.Web.Http;
    using System.Threading.Tasks;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net;
    using System.Data;
    using EMSPR.Common;

    public class BaseLoAController : BaseApiController
    {
        #region  依赖注入
        /// <summary>
        /// The services are assigned through public setters rather than a constructor, so each one
        /// must be set before an action that uses it runs.
        /// </summary>
        public IBase_LoAService BaseLoAService { get; set; }
        public IV_Base_LoAService VbaseLoAService { get; set; }
        public IBase_DictionaryService DictionaryService { get; set; }
        #endregion
        #region 获取LoA分页信息
        /// <summary>
        /// 获取LoA分页信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseLoAManagementList(dynamic obj)
        {
            // PageParam arrives as a JSON fragment and is deserialized through its string form.
            // pageNum is treated as 1-based by the Skip call below.
            PageInfo pageModel = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            string userName = obj.ItemParam.User_Name;
            string category = obj.ItemParam.Category;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;

            // The Org1 and Org2 filters are always applied, while the name and category filters
            // below are added only when their values are non-empty.
            var qureyModel = VbaseLoAService.IQueryable(u => u.Org1.Contains(org1) && u.Org2.Contains(org2));
            if (!string.IsNullOrEmpty(userName))
            {
                // A user matches if the text is found in either the Chinese or the English name.
                qureyModel = qureyModel.Where(u => u.User_Name_CN.Contains(userName) || u.User_Name_EN.Contains(userName)) ;
            }
            if (!string.IsNullOrEmpty(category))
            {
                // Category is matched as a substring of either code list, so a short code can also
                // match longer codes that contain it.
                qureyModel = qureyModel.Where(u => u.SLC_ID.Contains(category) || u.OC_ID.Contains(category));
            }

            // The total is counted before sorting and paging, so pageInfo reports every match and
            // not just the current page.
            pageModel.totalnum = qureyModel.ToList().Count();
            if (string.IsNullOrEmpty(pageModel.sortItem))
            {
                // A fixed order is needed before Skip/Take so that pages don't overlap; the
                // default puts the highest IDs first.
                qureyModel = qureyModel.OrderByDescending(u => u.ID);
            }
            else
            {
                qureyModel = qureyModel.OrderBySelf(pageModel.sortItem, pageModel.sortType);
            }
            // For example, pageSize 10 and pageNum 3 skip 20 rows and take 10, which gives matches
            // 21 to 30.
            qureyModel = qureyModel.Skip(pageModel.pageSize * (pageModel.pageNum - 1)).Take(pageModel.pageSize);

            // ToList runs the paged query before Select, so GetDictionaryNames runs in memory and
            // issues two dictionary queries for each row on the page.
            datenew = new
            {
                data = qureyModel.ToList().Select(u => new {
                    u.ID,
                    u.User_Name_EN,
                    u.User_Name_CN,
                    u.SLC_ID,
                    u.OC_ID,
                    u.Active_Time,
                    u.Inactive_Time,
                    u.LoA_Discount_Off,
                    u.LoA_Volume,
                    u.LoA_Margin,
                    u.User_Login_ID,
                    slcNames= GetDictionaryNames("SPR_TYPE", u.SLC_ID),
                    ocNames = GetDictionaryNames("SPR_TYPE", u.OC_ID)
                }),
                pageInfo = pageModel
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
        #region 删除BaseLoA
        /// <summary>
        /// 删除BaseLoA
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseLoA_Del(string Ids)
        {
            // For example, "3,7" becomes 3 and 7. An empty or non-numeric entry makes
            // Convert.ToInt32 throw, and a null Ids makes Split throw.
            var ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            var result = BaseLoAService.Delete(u => ids.Contains(u.ID));
            // Only a negative count sets the failure message. Zero rows deleted leaves the message
            // unchanged, and the raw count is returned as status.
            if (result < 0)
            {
                message = Enum_Message.Fail_Delete;
            }
            datenew = new { status = result };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
        #region 保存BaseLoA
        /// <summary>
        /// 保存BaseLoA
        /// </summary>
        /// <param name="LoA"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseLoASave([FromBody] Base_LoA LoA)
        {
            Auth_User userInfo = currentUserInfo.GetAuthUser();
            int result = 0;
            if (LoA != null)
            {
                // An ID of 0 marks a new record, so all four audit fields are stamped from the
                // current user and the current time.
                if (LoA.ID == 0)
                {
                    LoA.Create_On = DateTime.Now;
                    LoA.Create_By = userInfo.ID;
                    LoA.Update_On = DateTime.Now;
                    LoA.Update_By = userInfo.ID;
                    result = BaseLoAService.Insert(LoA);
                }
                else
                {
                    // A default DateTime means the client sent no creation time, so it is filled
                    // in rather than written as year 1.
                    if (LoA.Create_On == new DateTime(0001, 1, 1))
                    {
                        LoA.Create_On = DateTime.Now;
                    }
                    LoA.Update_On = DateTime.Now;
                    LoA.Update_By = userInfo.ID;
                    result = BaseLoAService.Update(LoA);
                }
                // Success is judged only by a positive count from the service.
                if (result > 0)
                {
                    message = Enum_Message.Success_Save;
                }
                else
                {
                    message = Enum_Message.Fail_Save;
                }
            }
            else
            {
                message = Enum_Message.Fail_Param;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
        #region 获取LoA详细信息
        /// <summary>
        /// 获取LoA详细信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseLoA_Info(int ID)
        {
            // The data list holds one element when the ID exists and is empty otherwise.
            var queryM = BaseLoAService.IQueryable(u=>u.ID == ID);
            datenew = new
            {
                data = queryM.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
        #region 下载LoA Excel 模板           
        /// <summary>
        /// 下载LoA Excel 模板  
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<HttpResponseMessage> Get_BaseLoA_Download()
        {
            try
            {
                var roleOrgList = currentUserInfo.GetAuthRoleOrg();
                // Only the first role-org entry scopes the export. An empty list throws here, and
                // the catch below turns that into a 204.
                string org1 = roleOrgList[0].Org1;
                string org2 = roleOrgList[0].Org2;

                //生成数据
                DataTable dt = EnumerableToDataTable.ConvertToDataTable(VbaseLoAService.IQueryable(u => u.Org1.Contains(org1) && u.Org2.Contains(org2)).AsEnumerable().Select(u => new {
                     u.User_Name_CN,
                     u.LoA_Discount_Off,
                     u.LoA_Margin,
                     u.LoA_Volume,                                     
                     SPRTeam = GetDictionaryNames("SPR_TYPE", u.SLC_ID),
                     u.Active_Time,
                     u.Inactive_Time,
                   
                }));
                //生成excel
                string fileName = "BaseLoA_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
                // ExportExport returns a path on disk, which is then opened and streamed back.
                string file = new ExcelHelper().ExportExport(fileName, dt);

                FileStream fs = new FileStream(file, FileMode.Open);
                StreamReader sr = new StreamReader(fs, System.Text.Encoding.UTF8);
                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                // The content is the raw file stream, so the UTF-8 reader does not change the
                // bytes sent.
                result.Content = new StreamContent(sr.BaseStream, Convert.ToInt32(sr.BaseStream.Length));
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentType.CharSet = "utf-8";
                result.Content.Headers.ContentLength = (long)fs.Length;
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = HttpUtility.UrlEncode(fileName)
                };
                // No awaited work happens here, so the already-built response is wrapped in a
                // completed task.
                return await Task.FromResult(result);
            }
            catch (Exception)
            {
                // Any failure while querying, exporting or opening the file yields an empty 204
                // response instead of an error.
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            }
        }
        #endregion
        private string GetDictionaryNames(string type, string codeList)
        {
            // "All" and an empty code list both give an empty string without querying the
            // dictionary.
            if (codeList == "All" || string.IsNullOrEmpty(codeList))
            {
                return "";
            }
            var codes = codeList.Split(',');
            // The names are joined in the order the query returns them, not in the order of the
            // codes, and codes with no dictionary entry are dropped.
            return string.Join(",", DictionaryService.IQueryable(u => u.Type == type && codes.Contains(u.Code)).Select(u=>u.Name));
        }
    }
}
#pragma warning restore 1591
