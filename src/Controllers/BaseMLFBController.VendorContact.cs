/*
 * Web API actions for MLFB vendor contact configuration: a filtered, paged list, a delete by a
 * comma-separated ID list, an insert-or-update save, and a lookup by ID. Each action writes its
 * outcome into the shared message and datenew fields and returns them through
 * APIResult.ResponseJson with the success flag always true, so callers read the message to learn
 * the result. The list reads from VBaseMLFBVendorContactService. The other three actions go
 * through BaseMLFBVendorContactService.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using System;
using System.Linq;
using System.Transactions;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class BaseMLFBController : BaseApiController
    {
        #region MLFB与供应商联系人配置

        #region 查询所有MLFB供应商联系人信息--PU097
        /// <summary>
        /// 查询所有MLFB供应商联系人信息--PU097
        /// </summary>
        /// <param name="obj">包含PageInfo对象的JSON串</param>
        /// <returns>返回查询到的列表</returns>
        [HttpPost]
        public string Post_SearchBaseMLFBVendorContactManagementList(dynamic obj)
        {
            // PageParam is deserialized with Json.NET. pageNum is treated as 1-based in the Skip
            // below.
            EMSPR.Model.PageInfo pageinfo = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            // Filters are added to this query lazily, so the database is only hit at Count and
            // ToList.
            var resultQueryable = VBaseMLFBVendorContactService.IQueryable();

            // Each value read from ItemParam that is null or empty skips its filter, so a request
            // with no item values returns every row.
            string vendorNO = obj.ItemParam.Vendor_NO;
            string vendorContactMail = obj.ItemParam.Vendor_Contact_Mail;
            string function = obj.ItemParam.Function;

            if (!string.IsNullOrEmpty(vendorNO))
            {
                // Contains gives a substring match, and the filters combine with AND.
                resultQueryable = resultQueryable.Where(u => u.Vendor_NO.Contains(vendorNO));
            }
            if (!string.IsNullOrEmpty(vendorContactMail))
            {
                resultQueryable = resultQueryable.Where(u => u.Vendor_Contact_Mail.Contains(vendorContactMail));
            }
            if (!string.IsNullOrEmpty(function))
            {
                resultQueryable = resultQueryable.Where(u => u.Function.Contains(function));
            }

            // The total is counted after filtering but before paging, so the client can work out
            // the page count.
            pageinfo.totalnum = resultQueryable.Count();
            // Ordering by ID keeps the pages stable. For example, pageSize 20 and pageNum 3 skip
            // 40 rows and take rows 41 to 60.
            var searchResult = resultQueryable.OrderBy(u => u.ID).Skip(pageinfo.pageSize * (pageinfo.pageNum - 1)).Take(pageinfo.pageSize);

            datenew = new
            {
                items = searchResult.ToList(),
                pageinfo = pageinfo
            };

            return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 根据ID删除MLFB与供应商联系人的配置--PU097
        /// <summary>
        /// 根据ID删除MLFB与供应商联系人的配置
        /// </summary>
        /// <param name="Ids">格式:1,2,3,4,5</param>
        /// <returns>受影响行数</returns>
        [HttpPost]
        public string Post_BaseMLFBVendorContact_Del(string Ids)
        {
            // For example, "1,2,3" becomes 1, 2 and 3. Convert.ToInt32 throws a FormatException on
            // any non-numeric piece, including one from an empty string.
            var ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));

            int count = BaseMLFBVendorContactService.Delete(u => ids.Contains(u.ID));

            // Only a negative count sets the failure message; deleting zero rows leaves the
            // message unchanged.
            if (count < 0)
            {
                message = Enum_Message.Show_DataFail;
            }

            datenew = new
            {
                data = count
            };

            return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 新增或编辑MLFB与供应商联系人
        /// <summary>
        /// 修改MLFB与供应商联系人配置
        /// </summary>
        /// <param name="MLFBVendorContact">MLFB对象</param>
        /// <returns>返回是否成功</returns>
        [HttpPost]
        public string Post_BaseMLFBVendorContactSave([FromBody]Base_MLFB_Vendor_Contact MLFBVendorContact)
        {
            // The current user's ID fills the Create_By and Update_By audit fields.
            Auth_User user = currentUserInfo.GetAuthUser();

            int count = 0;
            if (MLFBVendorContact != null)
            {
                // Vendor_NO must be unique. Excluding the record's own ID lets an edit keep its
                // number; a new record arrives with ID 0.
                var repeatContact = BaseMLFBVendorContactService.FindEntityByNoTracking(u => u.Vendor_NO == MLFBVendorContact.Vendor_NO && u.ID != MLFBVendorContact.ID);
                if (repeatContact != null)
                {
                    // Returns early with empty data, and nothing is saved.
                    message = Enum_Message.Show_VendorNumIsRepeat;// "供应商号已存在！"
                    datenew = new { data = "" };
                    return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);
                }
                //验证是否存在这个计划人员的职能的
                var repeatLPFunction = DictionaryService.FindEntityByNoTracking(u => u.Type == "LP_FUNCTION" && u.Code == MLFBVendorContact.Function);
                // Function must match a Code in the dictionary entries of type LP_FUNCTION.
                if (repeatLPFunction == null)
                {
                    message = Enum_Message.Show_VendorContactFunctionNotExist;// "供应商联系人职能不存在！"
                    datenew = new { data = "" };
                    return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);

                }

                // An ID of 0 means insert; any other ID means update.
                if (MLFBVendorContact.ID == 0)
                {
                    MLFBVendorContact.Create_On = DateTime.Now;
                    MLFBVendorContact.Create_By = user.ID;
                    MLFBVendorContact.Update_On = DateTime.Now;
                    MLFBVendorContact.Update_By = user.ID;

                    count = BaseMLFBVendorContactService.Insert(MLFBVendorContact);
                }
                else
                {
                    // A Create_On omitted by the client deserializes as DateTime.MinValue, so the
                    // current time is written in its place.
                    if (MLFBVendorContact.Create_On == default(DateTime))
                    {
                        MLFBVendorContact.Create_On = DateTime.Now;
                    }

                    MLFBVendorContact.Update_On = DateTime.Now;
                    MLFBVendorContact.Update_By = user.ID;

                    // The whole posted entity is written, so any field the client leaves out is
                    // overwritten with its default.
                    count = BaseMLFBVendorContactService.Update(MLFBVendorContact);
                }

                if (count > 0)
                {
                    message = Enum_Message.Show_SaveOK;
                }
                else
                {
                    message = Enum_Message.Show_SaveFail;
                }
            }
            else
            {
                // datenew is not assigned on this path.
                message = Enum_Message.Show_DataFormatWrong;
            }

            return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #region 根据ID获取MLFB配置信息
        /// <summary>
        /// 根据ID获取MLFB配置信息
        /// </summary>
        /// <param name="ID">ID</param>
        /// <returns>返回MLFB对象</returns>
        [HttpGet]
        public string Get_BaseMLFBVendorContact_Info(int ID)
        {
            // Yields a list with at most one matching row, or an empty list when the ID is not
            // found.
            var baseMLFBlist = BaseMLFBVendorContactService.IQueryable(u => u.ID == ID);
            datenew = new { data = baseMLFBlist.ToList() };
            return SPR.WebAPI.Models.APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        #endregion
    }
}
