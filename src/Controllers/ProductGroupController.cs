/*
 * Exposes HTTP endpoints that search, delete, save and read product group records through the
 * injected service. The search filters by a PG3 substring, counts the matches and returns one page
 * ordered by ID. Before saving, the save endpoint rejects a PG3 already used by another record,
 * checking both through the service and through a SQL query; it then inserts when ID is zero and
 * updates otherwise. Each endpoint fills the inherited message and datenew members and returns the
 * string built by APIResult.ResponseJson.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 产品组控制器
    /// </summary>
    public class ProductGroupController : BaseApiController
    {

        #region# Services
        /// <summary>
        /// Every action calls this service, so it must be set before any request is handled.
        /// </summary>
        public IBase_Product_GroupService BaseProductGroupService { get; set; }

        #endregion#

        //查询产品组
        [HttpPost]
        public string Post_SearchBaseProductGroupManagementList(dynamic obj)
        {

            // The paging parameters arrive as a nested JSON value and are parsed into PageInfo;
            // pageNum is treated as one-based below.
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var OrderInfoList = BaseProductGroupService.IQueryable();
            string PG3 = obj.ItemParam.PG3;
            if (!string.IsNullOrEmpty(PG3))
            {
                // The filter is applied only when PG3 is non-empty, so an empty value returns
                // every record.
                OrderInfoList = OrderInfoList.Where(u => u.PG3.Contains(PG3));

            }

            // The total is counted after filtering but before paging, so it covers all matches
            // rather than one page.
            PageParam.totalnum = OrderInfoList.Count();
            // Ordering by ID keeps the pages stable; for example, pageSize 10 and pageNum 3 skip
            // 20 rows and take rows 21 to 30.
            var maindata = OrderInfoList.OrderBy(u => u.ID).Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);
            datenew = new { mainData = maindata.ToList(), pageparam = PageParam };
            return APIResult.ResponseJson(true, message, status, datenew);

        }


        /// <summary>
        /// 删除产品组
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseProductGroup_Del(string Ids)
        {
            var aa = Ids.Split(',').ToList();
            // The projection is lazy, so a part that Convert.ToInt32 cannot parse throws only when
            // Delete enumerates the IDs.
            var strIds = aa.Select(u => { return Convert.ToInt32(u); });
            int result = BaseProductGroupService.Delete(u => strIds.Contains(u.ID));

            // Only a negative count sets the error message; deleting zero rows still reports the
            // default message.
            if (result < 0)
            {
                message = Enum_Message.Message_Error;
            }

            datenew = new { value = result };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #region# 产品组保存
        /// <summary>
        /// 产品组保存
        /// </summary>
        /// <param name="productGroup"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseDivisionSave([FromBody] Base_Product_Group productGroup)
        {
            // The current user's ID is stamped below as creator or updater.
            var curretnUser = currentUserInfo.GetAuthUser();

            int result = 0;

            if (productGroup != null)
            {
                //判断输入的名称是否已经存在
                var productGroup_ = BaseProductGroupService.FindEntityByNoTracking(u => u.PG3 == productGroup.PG3);
                if (productGroup_ != null)
                {
                    // A match with the same ID is the record being edited, so it is not treated as
                    // a duplicate.
                    if (productGroup.ID != productGroup_.ID)
                    {
                        message = Enum_Message.Message_ExistPG3;
                        datenew = new { value = productGroup.PG3 };
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                }



                //产品组名称不能相同的sql语句拼接
                var stringSql = new System.Text.StringBuilder();
                // Reflection keeps only the PG3 property, and webApiClass.SplitWhere turns its
                // name and value into the WHERE condition appended below.
                stringSql.Append(" select * from Base_Product_Group where 1=1 ");
                foreach (var item in productGroup.GetType().GetProperties())
                {
                    var uniqueValues = new List<string> { "PG3" }.Contains(item.Name);
                    if (uniqueValues)
                    {
                        stringSql.Append(webApiClass.SplitWhere(item.Name, item.GetValue(productGroup)));

                    }
                }

                // The record's own ID is excluded, so that saving an unchanged name does not match
                // itself.
                stringSql.Append(" and ID <> " + productGroup.ID);
                var dataRecord = pc.ExecuteDataTable(stringSql.ToString());
                if (dataRecord.Rows.Count > 0)
                {
                    message = Enum_Message.Message_Hav_Exist;
                    // The reply carries the clashing name from the first matching row.
                    datenew = new { value = dataRecord.Rows[0]["PG3"].ToString() };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }



                // An ID of zero marks a new record; any other ID updates the existing record.
                if (productGroup.ID == 0)
                {
                    productGroup.Create_On = DateTime.Now;
                    productGroup.Create_By = curretnUser.ID;
                    result = BaseProductGroupService.Insert(productGroup);
                }
                else
                {
                    productGroup.Update_On = DateTime.Now;
                    productGroup.Update_By = curretnUser.ID;
                    result = BaseProductGroupService.Update(productGroup);
                }

                // A positive count from Insert or Update counts as success.
                if (result > 0)
                {
                    message = Enum_Message.Message_Save_Right;
                }
                else
                {
                    message = Enum_Message.Message_Save_Error;
                }

            }
            else
            {
                // A missing or unreadable body leaves result at zero and reports this error.
                message = Enum_Message.Message_Edit_Error1;
            }

            return APIResult.ResponseJson(true, message, status, datenew);

        }

        #endregion#


        /// <summary>
        /// 产品组详细信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseProductGroup_Info(int ID)
        {
            // The list is empty when no record has this ID.
            var basedata = BaseProductGroupService.IQueryable(u => u.ID == ID);

            datenew = new { value = basedata.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
