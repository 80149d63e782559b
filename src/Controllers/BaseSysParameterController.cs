/*
 * Serves HTTP endpoints over Base_Sys_Parameter dictionary records: distinct categories for a
 * drop-down, a filtered and paged search, bulk delete by ID, insert-or-update save, and lookup by
 * ID or name. Each action sets the inherited message and datenew fields and passes them, with
 * status, to APIResult.ResponseJson with a success flag of true. The outcome of an action is
 * therefore carried in message. Most actions work through the injected BaseSysParameterService.
 * The search instead builds parameterized SQL against the V_Base_Sys_Parameter view and runs it
 * through the inherited pc helper.
 */
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using EMSPR.IBLL;

namespace SPR.WebAPI.Controllers
{
    public partial class BaseSysParameterController : BaseApiController
    {
        #region DI Service
        /// <summary>
        /// Set by property injection. Every action except the search dereferences it, so it must be
        /// assigned before those are called.
        /// </summary>
        public IBase_Sys_ParameterService BaseSysParameterService { get; set; }
        #endregion

        /// <summary>
        /// 获取下拉列表1
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_SysParameterDropDown()
        {
            // An empty char array makes TrimEnd strip trailing whitespace, so categories that
            // differ only by trailing spaces collapse into one entry after Distinct.
            var sysParaList = BaseSysParameterService.IQueryable().Select(u => new { WF_Category = u.WF_Category.TrimEnd(new char[] { }) }).Distinct();
            datenew = sysParaList;
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取词典信息
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>获取词典信息</returns>
        [HttpPost]
        public string Post_SearchBaseSysParameterManagementList(dynamic obj)
        {
            // PageParam arrives as JSON inside the dynamic body and is re-parsed into PageInfo. It
            // is returned to the client with the result.
            PageInfo pageparam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder whereParam = new StringBuilder();
            string sortOrder = "";

            //动态拼接参数
            string Org1 = obj.ItemParam.Org1;
            string Org2 = obj.ItemParam.Org2;
            string WF_Category = obj.ItemParam.WF_Category;
            // The always-true 1=1 lets every optional filter below be appended the same way, with
            // a leading "and".
            string sqlWhere = " select * from V_Base_Sys_Parameter where 1=1 ";

            List<SqlParameter> spL = new List<SqlParameter>();

            // Null or empty filters add nothing. For example, Org1 "A", Org2 empty and WF_Category
            // "B" append "and (Org1 = @Org1) and (WF_Category = @WF_Category)" with two matching
            // SqlParameters.
            if (!String.IsNullOrEmpty(Org1))
            {
                whereParam.Append(" and (Org1 = @Org1)");
                spL.Add(new SqlParameter("@Org1", Org1));
            }
            if (!String.IsNullOrEmpty(Org2))
            {
                whereParam.Append(" and (Org2 = @Org2)");
                spL.Add(new SqlParameter("@Org2", Org2));
            }
            if (!String.IsNullOrEmpty(WF_Category))
            {
                whereParam.Append(" and (WF_Category = @WF_Category)");
                spL.Add(new SqlParameter("@WF_Category", WF_Category));
            }

            #region 添加排序字段

            // With no sort column, the newest IDs come first.
            if (string.IsNullOrEmpty(pageparam.sortItem))
            {
                sortOrder = " order by id desc ";
            }
            else
            {
                Base_Sys_Parameter user = new Base_Sys_Parameter();
                var type = user.GetType();
                // The sort column is checked against the public properties of Base_Sys_Parameter,
                // case-insensitively, so a name that is not a property there is dropped and no
                // order clause is added.
                var pro = type.GetProperty(
                    pageparam.sortItem,
                    System.Reflection.BindingFlags.IgnoreCase |
                    System.Reflection.BindingFlags.Instance |
                    System.Reflection.BindingFlags.Public
                );
                if (pro != null)
                {
                    // Only "asc", in any letter case, sorts ascending. Every other value sorts
                    // descending.
                    if (pageparam.sortType.ToLower() == "asc")
                    {
                        sortOrder = " order by " + pageparam.sortItem + " ";
                    }
                    else
                    {
                        sortOrder = " order by " + pageparam.sortItem + " desc ";
                    }
                }
            }

            #endregion

            // The filter builder is turned into text by string concatenation. The sort clause and
            // paging settings go to the helper separately from the SQL.
            DataTable dt = pc.ExecuteSkipDataTable(sqlWhere + whereParam, sortOrder.ToString(), pageparam, "", spL.ToArray());

            datenew = new { dt, pageparam };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除词典信息
        /// </summary>
        /// <param name="Ids">以逗号隔开的词典ID</param>
        /// <returns>删除词典信息</returns>
        [HttpPost]
        public string Post_BaseSysParameter_Del(string Ids)
        {
            // Each comma-separated piece must convert to an int. For example, "3,7" deletes IDs 3
            // and 7, while an empty piece such as in "3," cannot be converted.
            var IDs = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int row = BaseSysParameterService.Delete(u => IDs.Contains(u.ID));

            // Only a negative count sets the failure message. Zero rows deleted keeps whatever
            // message already holds.
            if (row < 0)
                message = Enum_Message.删除文件失败;
            datenew = new { row = row };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 添加词典
        /// </summary>
        /// <param name="SysParameter">词典类</param>
        /// <returns>添加词典</returns>
        [HttpPost]
        public string Post_BaseSysParameterSave([FromBody]Base_Sys_Parameter SysParameter)
        {
            //获取当前登录人
            currentUserInfo.GetAuthUser();
            int result = 0;
            if (SysParameter != null)
            {
                // Rejects a save when another record has the same Org1, Org2, WF_Category,
                // Para_Name and Para_Value. The ID exclusion lets a record be re-saved with its
                // own unchanged values.
                if (BaseSysParameterService.FindEntityByNoTracking(u => u.Org1 == SysParameter.Org1 && u.Org2 == SysParameter.Org2 && u.WF_Category == SysParameter.WF_Category && u.Para_Name == SysParameter.Para_Name && u.Para_Value == SysParameter.Para_Value && u.ID != SysParameter.ID) != null)
                {
                    message = Enum_Message.已经存在记录;
                    datenew = new { Message = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // An ID of 0 marks a new record. Any other ID updates the existing one.
                if (SysParameter.ID == 0)
                {
                    result = BaseSysParameterService.Insert(SysParameter);
                }
                else
                {
                    result = BaseSysParameterService.Update(SysParameter);
                }

                // A positive result from Insert or Update counts as saved. Zero or less reports a
                // failed save.
                if (result > 0)
                {
                    message = Enum_Message.保存成功;
                }
                else
                {
                    message = Enum_Message.保存失败;
                }
            }
            else
            {
                message = Enum_Message.保存数据为null;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 词典信息
        /// </summary>
        /// <param name="ID">词典ID</param>
        /// <param name="paraName">词典名称</param>
        /// <returns>词典信息</returns>
        [HttpGet]
        public string Get_BaseSysParameter_Info(int ID = 0, string paraName = "")
        {
            // A non-zero ID takes precedence over paraName. When neither is given, only the
            // message changes and datenew is left as it was.
            if (ID != 0)
            {
                var info = BaseSysParameterService.IQueryable(u => u.ID == ID);
                datenew = new { infoList = info.ToList() };
            }
            else if (paraName != "")
            {
                var info = BaseSysParameterService.IQueryable(u => u.Para_Name == paraName);
                datenew = new { infoList = info.ToList() };
            }
            else
            {
                message = Enum_Message.保存数据为null;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
