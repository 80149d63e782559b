/*
 * Two POST endpoints for MLFB price data. The search endpoint builds a parameterized filter over
 * the V_Base_MLFB_Price_History view, adds a sort clause only for a recognised column, and returns
 * one page with its paging info. The delete endpoint maps record ids to their Mlfb_Sort_Option
 * values, then removes detail and dictionary rows with those values in one transaction. Both set
 * the shared message and datenew fields before wrapping them with APIResult.ResponseJson.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using EMSPR.IBLL;
using System.Web.Http;
using EMSPR.Model;
using Newtonsoft.Json;
using System.Web;
using SPR.WebAPI.Models;
using EMSPR.Model.Enum;
using Spire.Xls;
using EMSPR.Common;
using System.Text;
using System.Data.SqlClient;
using System.Transactions;
using System.Reflection;

namespace SPR.WebAPI.Controllers
{
    public partial class BaseMLFBController : BaseApiController
    {
        /// <summary>
        /// base界面接口
        /// </summary>

        /// <summary>
        /// base明细界面接口
        /// </summary>

        [HttpPost]
        public string Post_SearchBaseMLFBPriceHistoryManagementList(dynamic obj)
        {
            // PageParam arrives as nested JSON and is deserialized into PageInfo, which is passed
            // to the paging query and echoed back in the response.
            PageInfo pageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder sqlWhere = new StringBuilder();
            string orderStr = "";
            string sortitem = obj.ItemParam.Mlfb_Sort_Option;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;

            // "where 1=1" lets every optional filter below begin with " and ".
            string sql_value = " select * from V_Base_MLFB_Price_History where 1=1 ";
            List<SqlParameter> param = new List<SqlParameter>();

            if (!string.IsNullOrEmpty(sortitem))
            {
                sqlWhere.Append(" and " + "(Mlfb_Sort_Option like @Mlfb_Sort_Option)");
                // The value is wrapped in % so the match is a substring search, for example "AB"
                // matches "XABY"; it stays a bound parameter.
                param.Add(new SqlParameter("@Mlfb_Sort_Option", "%" + sortitem + "%"));
            }

            if (!string.IsNullOrEmpty(org1))
            {
                sqlWhere.Append(" and Org1 = @org1");
                param.Add(new SqlParameter("@org1", org1));
            }
            if (!string.IsNullOrEmpty(org2))
            {
                sqlWhere.Append(" and Org2 = @org2");
                param.Add(new SqlParameter("@org2", org2));
            }

            // With no sort item, the newest ids come first.
            if (string.IsNullOrEmpty(pageParam.sortItem))
            {
                orderStr = " order by id desc ";
            }
            else
            {
                Base_MLFB_Price_History mbh = new Base_MLFB_Price_History();
                // The column name is appended to the SQL only if it matches a public instance
                // property of Base_MLFB_Price_History, ignoring case; an unknown name leaves
                // orderStr empty.
                if (mbh.GetType().GetProperty(pageParam.sortItem, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) != null)
                {
                    // Any sortType other than "asc", in any case, gives descending order.
                    if (pageParam.sortType.ToLower() == "asc")
                    {
                        orderStr = " order by " + pageParam.sortItem + " ";
                    }
                    else
                    {
                        orderStr = " order by " + pageParam.sortItem + " desc ";
                    }
                }
            }
            DataTable dt = pc.ExecuteSkipDataTable(sql_value + sqlWhere, orderStr, pageParam, "", param.ToArray());
            datenew = new
            {
                data = dt,
                pageParam = pageParam
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpPost]
        public string Post_BaseMLFB_Del(string Ids)
        {
            int result = 0;
            IEnumerable<int> convIdList = (from u in Ids.Split(',').ToList() select Convert.ToInt32(u));
            // Deletion uses these option values, so every row sharing one of them is removed, not
            // only the given ids.
            List<string> dataList = BaseMLFBService.IQueryable(u => convIdList.Contains(u.ID)).Select(u => u.Mlfb_Sort_Option).ToList();//找到字典集合
            //开启事务
            TransactionOptions transOption = new TransactionOptions();
            transOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            transOption.Timeout = TimeSpan.FromSeconds(60);
            // If no ids match, nothing is deleted and result stays 0.
            if (dataList.Count > 0)
            {
                using (TransactionScope trans = new TransactionScope(TransactionScopeOption.Required, transOption))
                {
                    try
                    {
                        // Detail rows and dictionary rows are deleted in one scope, so both are
                        // committed or neither is.
                        BaseMLFBMDService.Delete(u => dataList.Contains(u.MLFB_Sort_Option));//明细表数据
                        result = BaseMLFBService.Delete(u => dataList.Contains(u.Mlfb_Sort_Option));//字典表数据

                        if (result < 0)
                        {
                            message = Enum_Message.删除失败;
                        }
                        else
                        {
                            // Without Complete, disposing the scope rolls back both deletes.
                            trans.Complete();
                        }
                    }
                    catch (Exception ex)//记录日志
                    {
                        // The scope is not completed here, so both deletes are rolled back.
                        LogHelper.WriteLog("MLFBDelete:" + DateTime.Now.ToString() + "删除错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        message = Enum_Message.保存失败;
                    }
                    finally
                    {
                        trans.Dispose();
                    }
                }
            }
            datenew = new
            {
                data = result
            };

            // The first argument is always true; the outcome is carried by message and the deleted
            // count.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
