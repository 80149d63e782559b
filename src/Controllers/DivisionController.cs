/*
 * Provides HTTP endpoints for managing region (division) records: a paged, filtered search, a bulk
 * delete by ID list, a save that both inserts and updates, and a single-record lookup. Each action
 * reads or writes through BaseDivisionService. Each action builds its payload in the shared
 * datenew, message and status members and returns it through APIResult.ResponseJson. The save
 * action first rejects a duplicate PG0 and then a duplicate combination of PG0, Org1, Org2 and
 * PG3, checked with a raw SQL query, before writing anything.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.Filters;

namespace SPR.WebAPI.Controllers
{
    public class DivisionController : BaseApiController
    {
        /// <summary>
        /// IBase_DivisionService接口
        /// </summary>
        public IBase_DivisionService BaseDivisionService { get; set; }

        /// <summary>
        /// 区域管理-分页查询
        /// </summary>
        /// <param name="obj">查询条件，包含分页参数</param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseDivisionManagementList(dynamic obj)
        {
            //接收分页参数
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            //查询基本信息表
            IQueryable<Base_Division> ingredient = BaseDivisionService.IQueryable();
            // Each filter value comes from obj.ItemParam, and a null or empty value skips its
            // filter.
            string PG0 = obj.ItemParam.PG0;
            string Org1 = obj.ItemParam.Org1;
            string Org2 = obj.ItemParam.Org2;
           
            if (!string.IsNullOrEmpty(PG0))
            {
                // Each Where stacks on the previous query, so the filters combine with AND as
                // substring matches.
                ingredient = ingredient.Where(u => u.PG0.Contains(PG0));
            }
            if (!string.IsNullOrEmpty(Org1))
            {
                ingredient = ingredient.Where(u => u.Org1.Contains(Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                ingredient = ingredient.Where(u => u.Org2.Contains(Org2));
            }
            

            // The count is taken after filtering but before paging, so totalnum is the number of
            // all matching rows, not the size of this page.
            PageParam.totalnum = ingredient.Count();

            // Ordering by ID keeps pages stable; with pageSize 10 and pageNum 3 this skips 20 rows
            // and returns rows 21 to 30.
            var returnData = ingredient.OrderBy(u => u.ID).Skip(PageParam.pageSize * (PageParam.pageNum - 1)).Take(PageParam.pageSize);

            datenew = new
            {
                rows = returnData.ToList(),
                pageInfo = PageParam
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 区域管理-删除
        /// </summary>
        /// <param name="Ids">要删除的区域Id数组</param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseDivision_Del(string Ids)
        {
            // "3,5,7" becomes 3, 5 and 7; Select is deferred, so an empty or non-numeric piece
            // throws from Convert.ToInt32 only when Delete evaluates the predicate.
            IEnumerable<int> iDs = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int nResult = this.BaseDivisionService.Delete(u => iDs.Contains(u.ID));
            // Only a negative result changes the message; deleting zero rows still returns the
            // existing message.
            if (nResult < 0)
            {
                message = Enum_Message.Message_6;
            }
            datenew = new { nResult };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 区域管理-编辑
        /// </summary>
        /// <param name="division"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseDivisionSave([FromBody]Base_Division division)
        {
            //获取登录账户信息
            var user = currentUserInfo.GetAuthUser();
            int nResult = 0;
            // A null or unbindable body skips all checks and returns Message_18.
            if (division!=null)
            {
                //验证PG0是否有相同数据
                var pg0 = BaseDivisionService.FindEntityByNoTracking(u => u.PG0 == division.PG0);
                // A match with the same ID is the record being edited, so only a different ID
                // counts as a duplicate PG0.
                if (pg0 != null && division.ID!=pg0.ID)
                {
                    message = Enum_Message.Message_37;
                    datenew = new { DivisionInfo = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                //验证组合条件数据是否相同
                StringBuilder sqlwhereStr = new StringBuilder();
                // The 1=1 base condition lets the clauses that follow simply be appended.
                sqlwhereStr.Append(" select * from Base_Division where 1=1 ");
                // Excludes the record itself so an unchanged update does not collide with its own
                // row; a new record has ID 0 here.
                sqlwhereStr.Append(" and ID <> " + division.ID + " ");
                //循环 需要验证是否相同的属性
                foreach (System.Reflection.PropertyInfo property in division.GetType().GetProperties())
                {
                    // Only these four properties add conditions, each through SplitWhere with the
                    // property's current value.
                    string[] property_arr = new string[] { "PG0", "Org1", "Org2","PG3" };
                    // 获取需要验证是否相同的属性
                    if (property_arr.Contains(property.Name))
                    {
                        sqlwhereStr.Append(webApiClass.SplitWhere(property.Name, property.GetValue(division)));
                    }
                }
                //执行验证组合条件数据是否已存在
                var cdiscount = pc.ExecuteDataTable(sqlwhereStr.ToString());
                // Any returned row is another record with the same combination, and its PG0 is
                // sent back to identify it.
                if (cdiscount.Rows.Count > 0)
                {
                    message = Enum_Message.Message_11;
                    datenew = new { DivisionInfo = cdiscount.Rows[0]["PG0"].ToString() };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                //新增区域
                if (division.ID == 0)
                {
                    division.Create_On = System.DateTime.Now;
                    division.Create_By = user.ID;
                    division.Update_On = System.DateTime.Now;
                    division.Update_By = user.ID;
                    nResult = BaseDivisionService.Insert(division);
                }
                else
                {
                    division.Update_On = System.DateTime.Now;
                    division.Update_By = user.ID;
                    nResult = BaseDivisionService.Update(division);
                }
               
                // The message reflects whether Insert or Update reported any affected rows.
                if (nResult > 0)
                {
                    message = Enum_Message.Message_12;
                }
                else
                {
                    message = Enum_Message.Message_13;
                }
            }
            else
            {
                message = Enum_Message.Message_18;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 区域管理-获取要修改的区域数据
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseDivision_Info(int ID)
        {
            // Returns a list, which is empty when no record has that ID.
            var ingredient = BaseDivisionService.IQueryable(u => u.ID == ID);
            datenew = new
            {
                DivisionInfo = ingredient.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        
    }
}
