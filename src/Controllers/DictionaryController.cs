/*
 * Serves the Web API endpoints for the dictionary table and for several task counters, and sends
 * every reply through APIResult.ResponseJson built from the inherited message, status and datenew
 * values. Dictionary reads, writes and deletes go through the injected dictionary service.
 * Org-scoped reads take Org1 and Org2 from the first role that currentUserInfo.GetAuthRoleOrg
 * returns, with fixed fallback codes when there is none. Paged search, task counts and the generic
 * query build SQL text with SqlParameter values and run it on the inherited pc helper.
 * Get_TaskNumberfore2e adds up separate counts, two of which come from private helpers that look
 * up the user, relation and role by login id instead of by the current session.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 数据字典操作
    /// </summary>
    public class DictionaryController : BaseApiController
    {
        /// <summary>
        /// 数据字典服务接口
        /// </summary>
        public IBase_DictionaryService DictionaryService { get; set; }

        /// <summary>
        /// 员工账户服务接口
        /// </summary>
        public IV_User_InfoService User_InfoService { get; set; }

        /// <summary>
        /// 用户角色服务接口
        /// </summary>
        public IAuth_RoleService Auth_RoleService { get; set; }

        /// <summary>
        /// 用户角色关系服务接口
        /// </summary>
        public IAuth_User_RelationService User_RelationService { get; set; }

        /// <summary>
        /// 客户代码服务接口
        /// </summary>
        public IBase_Sold_ToService SoldToService { get; set; }

        /// <summary>
        /// MainOfficeRegion服务接口
        /// </summary>
        public IBase_Main_Office_RegionService MainOfficeRegionService { get; set; }

        /// <summary>
        /// Paged search over V_Base_Dictionary. The client sends PageParam (paging and sort) and
        /// ItemParam (Type, Code, Name filters), and the reply holds the result table together with
        /// the page info as returned by the helper.
        /// </summary>
        [HttpPost]
        public string Post_SearchBaseDictionaryManagementList(dynamic obj)
        {
            PageInfo pageIndex = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder SQLWhere = new StringBuilder();
            // "where 1=1" lets every optional filter below start with " and" no matter which
            // filters are present.
            string SQLString = " select * from V_Base_Dictionary where 1=1 ";
            string SQLOrder = "";
            string Type = obj.ItemParam.Type;
            string Code = obj.ItemParam.Code;
            string Name = obj.ItemParam.Name;
            List<SqlParameter> paramlist = new List<SqlParameter>();
            // Type matches exactly. Code and Name match as substrings, so Code "AB" becomes the
            // parameter value "%AB%" and matches "XABY".
            if (!string.IsNullOrEmpty(Type))
            {
                SQLWhere.Append(" and (Type = @Type)");
                paramlist.Add(new SqlParameter("@Type", Type));
            }
            if (!string.IsNullOrEmpty(Code))
            {
                SQLWhere.Append(" and (Code like @Code)");
                paramlist.Add(new SqlParameter("@Code", "%" + Code + "%"));
            }
            if (!string.IsNullOrEmpty(Name))
            {
                SQLWhere.Append(" and (Name like @Name)");
                paramlist.Add(new SqlParameter("@Name", "%" + Name + "%"));
            }
            // With no sort item the newest ids come first.
            if (string.IsNullOrEmpty(pageIndex.sortItem))
            {
                SQLOrder = " order by id desc ";
            }
            else
            {
                Base_Dictionary dict = new Base_Dictionary();
                // The sort column is pasted into the SQL text, so it is only used when it names a
                // public instance property of Base_Dictionary, compared case-insensitively. If no
                // property matches, SQLOrder stays empty and no order clause is added here.
                if (dict.GetType().GetProperty(pageIndex.sortItem, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase) != null)
                {
                    // Only "asc" in any letter case sorts ascending. Every other sortType value
                    // sorts descending.
                    if (pageIndex.sortType.ToLower() == "asc")
                    {
                        SQLOrder = " order by " + pageIndex.sortItem + " ";
                    }
                    else
                    {
                        SQLOrder = " order by " + pageIndex.sortItem + " desc ";
                    }
                }
            }

            // The order clause goes separately from the select and where text. The helper receives
            // pageIndex and can use it for the skip and take of the page.
            var tb = pc.ExecuteSkipDataTable(SQLString + SQLWhere, SQLOrder.ToString(), pageIndex, "", paramlist.ToArray());
            datenew = new
            {
                list = tb,
                pageParam = pageIndex
            };
            return APIResult.ResponseJson(true, this.message, this.status, datenew);
        }

        /// <summary>
        /// 批量并且删除数据字典信息
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseDictionary_Del(string Ids)
        {
            // Ids is a comma-separated list such as "3,5,8", which becomes 3, 5, 8. A blank or
            // non-numeric piece makes Convert.ToInt32 throw. Select is lazy, so the conversion
            // runs when the delete predicate enumerates Ides.
            IEnumerable<int> Ides = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int del = DictionaryService.Delete(u => Ides.Contains(u.ID));
            // A negative result sets the retry error message. The reply still carries true and the
            // raw delete count.
            if (del < 0)
            {
                message = EMSPR.Model.Enum.Enum_Message.Error_Try_Again;
            }
            datenew = new { del };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存数据字典信息
        /// </summary>
        /// <param name="Dictionary"></param>
        /// <returns></returns>
        /// status:"success", "error", "info", "validation.fail", "null"
        [HttpPost]
        public string Post_BaseDictionarySave([FromBody] Base_Dictionary Dictionary)
        {
            Auth_User userinfo = currentUserInfo.GetAuthUser();
            int i = 0;
            if (Dictionary != null)
            {
                // Rejects the save when another row (a different ID) with the same Type has the
                // same Code or the same Name. Example: row ID 7 with Type "A" and Code "X" blocks
                // saving ID 0 with Type "A" and Code "X", but does not block ID 7 itself.
                var retInfo = DictionaryService.FindEntityByNoTracking(u => u.Type == Dictionary.Type && (u.Code == Dictionary.Code || u.Name == Dictionary.Name) && u.ID != Dictionary.ID);
                if (retInfo != null)
                {
                    message = EMSPR.Model.Enum.Enum_Message.Error_Dict_Name_Exist;
                    datenew = new { data = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                // Org1 and Org2 come from the first role only. With no role, the fixed fallback
                // codes are used.
                List<Auth_Role> roleInfolist = currentUserInfo.GetAuthRoleOrg();
                string Org1 = roleInfolist.Count > 0 ? roleInfolist[0].Org1 : "0001";
                string Org2 = roleInfolist.Count > 0 ? roleInfolist[0].Org2 : "00010001";

                // The org values from the request are overwritten, so a saved row always carries
                // the caller's first-role orgs or the fallbacks.
                Dictionary.Org1 = Org1;
                Dictionary.Org2 = Org2;

                // ID 0 means a new row: both the create and update stamps are set from the current
                // time and user.
                if (Dictionary.ID == 0) //插入
                {
                    Dictionary.Create_On = DateTime.Now;
                    Dictionary.Create_By = userinfo.ID;
                    Dictionary.Update_On = DateTime.Now;
                    Dictionary.Update_By = userinfo.ID;
                    i = DictionaryService.Insert(Dictionary);
                }
                else //更新
                {
                    // On update, Create_On comes from the request body. It is reset to now only
                    // when the client left it at the DateTime default.
                    if (Dictionary.Create_On == default(DateTime))
                    {
                        Dictionary.Create_On = DateTime.Now;
                    }
                    Dictionary.Update_On = DateTime.Now;
                    Dictionary.Update_By = userinfo.ID;
                    i = DictionaryService.Update(Dictionary);
                }
                // A positive affected count from Insert or Update means success. Zero or less
                // gives the save-fail message.
                if (i > 0)
                {
                    message = EMSPR.Model.Enum.Enum_Message.Info_Dict_Save_Success;
                }
                else
                {
                    message = EMSPR.Model.Enum.Enum_Message.Error_Dict_Save_Fail;
                }
            }
            else
            {
                // A null body replies with the no-authorization message, not a parameter error.
                message = EMSPR.Model.Enum.Enum_Message.Info_VCBProcess_NoAuth;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 添加数据字典分类判重用
        /// </summary>
        /// <returns></returns>
        public string Get_DictionaryType()
        {
            // Returns each distinct Type, and the client uses the list to check whether a new
            // category already exists.
            var lists = DictionaryService.IQueryable().OrderBy(u => u.Sort).Select(u => u.Type).Distinct();
            datenew = new
            {
                data = lists.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取填充编辑页面的数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseDictionary_Info(int ID)
        {
            // Returns a list (empty or one-element for a unique ID) instead of a single object, so
            // the client always reads data as an array.
            var list = DictionaryService.IQueryable(u => u.ID == ID);
            datenew = new
            {
                data = list.ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #region   原项目中用到的

        /// <summary>
        /// 按类型查询数据字典
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_DictionaryByType(string Type, string Code = "", string Login_ID = "")
        {
            if (!string.IsNullOrEmpty(Type))
            {
                // The original user info supplies the fallback login id for the sales-type lookup
                // when Login_ID is not passed.
                List<EMSPR.Model.Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();
                var user_tatolInfo = currentUserInfo.GetOriUserInfo();//fore2e点击进入，使用Login_ID获得信息

                // Same first-role-or-fallback rule as the save method. These values only restrict
                // the project_type branch.
                string Org1 = roles.Count > 0 ? roles[0].Org1 : "0001";
                string Org2 = roles.Count > 0 ? roles[0].Org2 : "00010001";

                List<Base_Dictionary> lists = new List<Base_Dictionary>();

                // project_type类型按当前角色的Org1、Org2过滤
                if (Type.ToLower().Equals("project_type"))
                {
                    if (!string.IsNullOrEmpty(Code))
                    {
                        // Code works as a prefix filter here (StartsWith), unlike the substring
                        // match in the paged search.
                        lists = DictionaryService.IQueryable(u => u.Org1 == Org1 && u.Org2 == Org2 && u.Type == Type && u.Code.StartsWith(Code)).OrderBy(u => u.Sort).ToList();
                    }
                    else//如果Code为空说明是添加按钮
                    {
                        lists = DictionaryService.IQueryable(u => u.Org1 == Org1 && u.Org2 == Org2 && u.Type == Type).OrderBy(u => u.Sort).ToList();
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(Code))
                    {
                        // Types other than project_type are not restricted by org.
                        lists = DictionaryService.IQueryable(u => u.Type == Type && u.Code.StartsWith(Code)).OrderBy(u => u.Sort).ToList();
                    }
                    else//如果Code为空说明是添加按钮
                    {
                        lists = DictionaryService.IQueryable(u => u.Type == Type).OrderBy(u => u.Sort).ToList();
                    }
                }

                // 根据角色获取是否小项目需要客户角色的权限
                string salesLoginId = string.IsNullOrEmpty(Login_ID) ? user_tatolInfo.Login_ID : Login_ID;
                // The sales type comes from the explicit Login_ID when one is given, otherwise
                // from the original user. A null login is sent as an empty string, not DBNull.
                string SalesType = pc.ExecuteScalar("select sales_type from v_user_info where login_id=@Login_ID", new SqlParameter[] { new SqlParameter("@Login_ID", salesLoginId ?? string.Empty) });
                // For SPECIAL_AGGR_NO and a sales type starting with "000", the entry with code
                // "0001" is turned off by default. The checks are case-insensitive on Type and
                // exact on the code.
                if (Type.ToUpper().Equals("SPECIAL_AGGR_NO") && SalesType.StartsWith("000"))
                {
                    // Is_Valid is changed only on the objects being returned. No save call
                    // follows, so the stored rows keep their values.
                    foreach (Base_Dictionary item in lists)
                    {
                        if (item.Code.Equals("0001"))
                        {
                            item.Is_Valid = false;
                        }
                    }
                    // 若为DG 则判断当前登录人是否为指定审批人
                    if (SalesType == "0005")
                    {
                        // Only sales type "0005" can turn the entry back on. It does so when the
                        // login id occurs as a substring of the Sales_Login_ID text returned for
                        // the wf_definition row matching the fixed node2 pattern.
                        if (pc.ExecuteScalar("select Sales_Login_ID from wf_definition where node2 like '%chen%hua%'").Contains(string.IsNullOrEmpty(Login_ID) ? user_tatolInfo.Login_ID : Login_ID))
                        {
                            foreach (Base_Dictionary item in lists)
                            {
                                if (item.Code.Equals("0001"))
                                {
                                    item.Is_Valid = true;
                                }
                            }
                        }

                    }

                }

                // datenew is the bare list here, not wrapped in a data property like most other
                // endpoints. With no Type it keeps its inherited value.
                datenew = lists;
            }
            else
            {
                message = EMSPR.Model.Enum.Enum_Message.Error_Parameter;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 按类型查询数据字典名称
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_DictionaryNameByType(string Type, string Code = "")
        {
            if (!string.IsNullOrEmpty(Type))
            {
                List<EMSPR.Model.Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();

                if (!string.IsNullOrEmpty(Code))
                {
                    // Returns only the distinct names, with Code again acting as a prefix filter.
                    datenew = DictionaryService.IQueryable(u => u.Type == Type && u.Code.StartsWith(Code)).OrderBy(u => u.Sort).Select(u => u.Name).Distinct().ToList();
                }
                else//如果Code为空说明是添加按钮
                {
                    datenew = DictionaryService.IQueryable(u => u.Type == Type).OrderBy(u => u.Sort).Select(u => u.Name).Distinct().ToList();
                }
            }
            else
            {
                message = EMSPR.Model.Enum.Enum_Message.Error_Parameter;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取Org2数据
        /// </summary>
        /// <param name="Code">Org2Code</param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Org2(string Code = "")
        {
            // Unlike Get_Org2ListData, this returns the full ORG2 entries and does no role-based
            // filtering.
            if (!string.IsNullOrEmpty(Code))
            {
                datenew = DictionaryService.IQueryable(u => u.Type == "ORG2" && u.Code.StartsWith(Code)).OrderBy(u => u.Sort).ToList();
            }
            else//如果Code为空说明是添加按钮
            {
                datenew = DictionaryService.IQueryable(u => u.Type == "ORG2").OrderBy(u => u.Sort).ToList();
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获公司代码
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_Company()
        {
            datenew = new
            {
                data = SoldToService.IQueryable().ToList()
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获取org1数据
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_Org1ListData()
        {
            var UserInfo = currentUserInfo.GetAuthUser();
            // All ORG1 entries are loaded into memory first. The role filter below then works on
            // that list.
            var Org1 = DictionaryService.IQueryable(u => u.Type == "ORG1").OrderBy(u => u.Sort).ToList();
            //判断当前登录人账号是否有OID  同时防止admin登陆不能显示Org1
            if (UserInfo.ID > 0)
            {
                // Users with a positive ID only see Org1 codes that appear on at least one of
                // their roles. ID zero or below skips the filter and sees every ORG1 entry.
                List<EMSPR.Model.Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();
                List<string> Org1List = roles.Select(u => u.Org1).Distinct().ToList();
                // Example: roles with Org1 "A" and "B" keep only the entries whose Code is "A" or
                // "B".
                Org1 = Org1.Where(u => Org1List.Contains(u.Code)).ToList();
            }
            datenew = new
            {
                data = Org1.Select(u => new
                {
                    Code = u.Code,
                    Name = u.Name,
                    Display = u.Name
                }).ToList()

            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 获取org2数据
        /// </summary>
        /// <param name="Code">Org2Code</param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Org2ListData(string Code = "")
        {
            var UserInfo = currentUserInfo.GetAuthUser();
            // The Code prefix filter and the role filter both run in memory after loading every
            // ORG2 entry, and the role filter matches each role's Org2 code.
            var Org2 = DictionaryService.IQueryable(u => u.Type == "ORG2").OrderBy(u => u.Sort).ToList();
            if (!string.IsNullOrEmpty(Code))
            {
                Org2 = Org2.Where(u => u.Code.StartsWith(Code)).ToList();
            }
            //判断当前登录人账号是否有OID  同时防止admin登陆不能显示Org2
            if (UserInfo.ID > 0)
            {
                List<EMSPR.Model.Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();
                List<string> Org2List = roles.Select(u => u.Org2).Distinct().ToList();
                Org2 = Org2.Where(u => Org2List.Contains(u.Code)).ToList();
            }
            datenew = new
            {
                data = Org2.Select(u => new
                {
                    Code = u.Code,
                    Name = u.Name,
                    Display = u.Name
                }).ToList()

            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// WebApi专用 数据字典通用方法
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_GeneralDBData(string cells, string tablename, string where = "")
        {
            // One parameter list is shared by the three fragments, so literal names keep counting
            // up across the column list, the table name and the where clause (@p0, @p1, ...).
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Each fragment is rebuilt token by token before it is pasted in. Example: cells
            // "Code, Name", tablename "Base_Dictionary", where "where Type = 'ORG1'" gives "select
            // [Code], [Name] from [Base_Dictionary] where [Type] = @p0", with @p0 = ORG1.
            string SQLQuery = "select " + SqlFragment(cells, parameters) + " from " + SqlFragment(tablename, parameters) + " " + SqlFragment(where, parameters);

            var list = pc.ExecuteDataTable(SQLQuery, parameters.ToArray());

            datenew = new
            {
                data = list
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// A column list, table name or where clause of Get_GeneralDBData rebuilt from its tokens:
        /// each literal becomes a parameter, each name other than a clause word is bracketed, and
        /// any other text (a statement separator, a comment, ...) is refused.
        /// </summary>
        private static string SqlFragment(string text, List<SqlParameter> parameters)
        {
            // Words in this list are kept bare so they still act as SQL keywords. Every other
            // unbracketed name gets square brackets.
            string[] clauseWords = { "where", "and", "or", "not", "like", "in", "is", "null", "between", "order", "by", "asc", "desc", "as", "distinct" };
            StringBuilder sql = new StringBuilder();
            // Alternatives are tried in order: a quoted literal (optionally N-prefixed, with '' as
            // an escaped quote), then a name (starting with a letter or underscore, or already
            // bracketed), then whitespace, a number, a comparison or punctuation. Any other single
            // character falls to the final "." and is refused.
            foreach (Match token in Regex.Matches(text ?? "", @"(?<text>N?'(?:[^']|'')*')|(?<name>[^\W\d]\w*|\[[^\]]*\])|(?<keep>\s+|-?\d+(?:\.\d+)?|[<>!]=|<>|[=<>(),.*])|."))
            {
                string t = token.Value;
                if (token.Groups["text"].Success)
                {
                    // The placeholder name and the parameter name both use the count taken before
                    // Add runs, so they match. Example: the first literal becomes @p0.
                    sql.Append("@p" + parameters.Count);
                    // The substring drops the optional N and both quotes, then turns doubled
                    // quotes back into one. Example: 'O''Brien' gives O'Brien, and N'abc' gives
                    // abc.
                    parameters.Add(new SqlParameter("@p" + parameters.Count, t.Substring(t.IndexOf('\'') + 1, t.Length - t.IndexOf('\'') - 2).Replace("''", "'")));
                }
                else if (token.Groups["name"].Success)
                {
                    // Example: "dbo.Dictionary" becomes "[dbo].[Dictionary]". "AND" stays "AND",
                    // because the clause-word check lower-cases the token first.
                    sql.Append(t[0] == '[' || clauseWords.Contains(t.ToLower()) ? t : "[" + t + "]");
                }
                else if (token.Groups["keep"].Success)
                {
                    // Whitespace, numbers such as -3 or 1.5, comparisons, parentheses, commas,
                    // dots and * pass through unchanged.
                    sql.Append(t);
                }
                else
                {
                    // A semicolon, a lone minus (so "--" as well), a double quote or any other
                    // unlisted character stops the whole request with this exception.
                    throw new ArgumentException("Get_GeneralDBData: " + t);
                }
            }
            return sql.ToString();
        }


        /// <summary>
        /// 获得Mainoffice
        /// </summary>
        /// <param name="RegionCode"></param>
        /// 大区代码
        /// <returns></returns>
        [HttpGet]
        public string Get_MainOfficeByRegion(string RegionCode)
        {
            // RegionCode is a comma-separated list of region ids, for example "R1,R2". A null
            // value makes Split throw.
            string[] regionList = RegionCode.Split(',');
            // Maps the regions to their main office ids through the region table.
            List<string> mainOfficeList = MainOfficeRegionService.IQueryable(u => regionList.Contains(u.Region_ID)).Select(u => u.Main_Office_ID).ToList();
            // Only MAIN_OFFICE dictionary entries whose Code is one of those ids are returned,
            // ordered by Sort.
            datenew = new
            {
                data = DictionaryService.IQueryable(u => u.Type == "MAIN_OFFICE" && mainOfficeList.Contains(u.Code)).OrderBy(u => u.Sort).ToList(),
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 分流任务数量
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string Get_TaskNumber(string processName, string loginId, string type)
        {
            string SQLStr = "";
            List<SqlParameter> paramList = new List<SqlParameter>();
            EMSPR.Model.V_User_Info user = currentUserInfo.GetUserInfo();

            // 按照当前操作用户的角色Org1、Org2的判断，仅列出在相应的Org1、Org2下的订单task
            List<Auth_Role> roleInfolist = currentUserInfo.GetAuthRoleOrg();
            // First-role org values or the fallbacks, sent as @Org1 and @Org2 in every branch
            // below.
            string Org1 = roleInfolist.Count > 0 ? roleInfolist[0].Org1 : "0001";
            string Org2 = roleInfolist.Count > 0 ? roleInfolist[0].Org2 : "00010001";
            // type "1" counts draft entries assigned to the raw login id, limited to the caller's
            // orgs.
            if (type == "1")
            {
                SQLStr = " select COUNT(1) from V_DraftNumber  where PROCESSNAME=@PROCESSNAME and ASSIGNEDTOUSER=@ASSIGNEDTOUSER and org1=@Org1 and org2=@Org2";
                // For projectRegistration (case-insensitive) the draft count ignores org. The
                // @Org1 and @Org2 parameters are still attached later but not referenced.
                if (processName.ToLower() == "projectRegistration".ToLower())
                {
                    SQLStr = " select COUNT(1) from V_DraftNumber  where PROCESSNAME=@PROCESSNAME and ASSIGNEDTOUSER=@ASSIGNEDTOUSER ";
                }

                paramList.Add(new SqlParameter("@PROCESSNAME", processName));
                paramList.Add(new SqlParameter("@ASSIGNEDTOUSER", loginId));
            }
            else if (type == "2")
            {
                if (processName.ToLower().Equals("order"))  // 如果进行任务抽出的流程是订单申请，则其“处理中任务”状态应为“在原订单的基础上加上delegate person是这需任务的当前登录用户，所属Org1、Org2为当前选择的Org1、Org2。
                {
                    // A task counts when it is assigned to the user and has no active delegation
                    // for function '0005', or when an active delegation (valid_start at or before
                    // now, valid_end at or after now) names this login as delegate person.
                    // status=1 and the order's org must also match.
                    SQLStr = @" select COUNT(1) from UltimusDB.dbo.Tasks a
                            left join auth_delegation b on a.ASSIGNEDTOUSER='ULTIMUS/'+b.Approver and b.valid_start<=getdate() and b.valid_end>=getdate() and b.[function]='0005'                                         
                            left join proc_order on a.incident=proc_order.incident
                            where a.PROCESSNAME=@PROCESSNAME and ((ASSIGNEDTOUSER=@ASSIGNEDTOUSER and b.[delegate person] is null) or b.[delegate person]=@DelegatePerson) and a.status=1 and proc_order.org1=@Org1 and proc_order.org2=@Org2";
                }
                else if (processName.ToLower().Equals("offer"))
                {
                    SQLStr = @" select COUNT(1) from UltimusDB.dbo.Tasks a
                            left join auth_delegation b on a.ASSIGNEDTOUSER='ULTIMUS/'+b.Approver and b.valid_start<=getdate() and b.valid_end>=getdate() and b.[function]='0002'                                         
                            left join proc_offer on a.incident=proc_offer.incident
where a.PROCESSNAME=@PROCESSNAME and ((ASSIGNEDTOUSER=@ASSIGNEDTOUSER and b.[delegate person] is null) or b.[delegate person]=@DelegatePerson) and a.status=1 and proc_offer.org1=@Org1 and proc_offer.org2=@Org2";
                }
                else
                {
                    // Other process names are counted only by direct assignment plus the project
                    // registry's org, with no delegation check.
                    SQLStr = @" select COUNT(1) from UltimusDB.dbo.Tasks  a
                       left join proc_project_registry p on a.incident=p.incident
where a.PROCESSNAME=@PROCESSNAME and ASSIGNEDTOUSER=@ASSIGNEDTOUSER and a.status=1 and p.org1=@Org1 and p.org2=@Org2";
                }
                paramList.Add(new SqlParameter("@PROCESSNAME", processName));
                // Task assignees carry an "ULTIMUS/" prefix, while the delegation table holds the
                // bare login. That is why the same login is sent in both forms.
                paramList.Add(new SqlParameter("@ASSIGNEDTOUSER", "ULTIMUS/" + loginId));
                paramList.Add(new SqlParameter("@DelegatePerson", loginId ?? string.Empty));
                // This comparison is case-sensitive, unlike the branches above. For exactly
                // "DGRegistry" the query is replaced by one with no org condition.
                if (processName.Equals("DGRegistry"))
                {
                    SQLStr = @" select COUNT(1) from UltimusDB.dbo.Tasks  a
                       left join proc_dg_project_registry p on a.incident=p.incident
                        where a.PROCESSNAME=@PROCESSNAME and ASSIGNEDTOUSER=@ASSIGNEDTOUSER and a.status=1 ";
                }
            }
            paramList.Add(new SqlParameter("@Org1", Org1));
            paramList.Add(new SqlParameter("@Org2", Org2));
            // The scalar result is converted to int for the reply.
            int tasknumber = Convert.ToInt32(pc.ExecuteScalar(SQLStr, paramList.ToArray()));
            datenew = new
            {
                data = tasknumber
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        //处理中订单
        private int Get_PreOrderTaskNumberfore2e(string loginId)
        {
            int proTaskcount = 0;

            // Any failure in the lookups or the query, such as an unknown login or missing
            // relation, falls through to the catch and yields 0.
            try
            {
                EMSPR.Model.V_User_Info user = User_InfoService.FindEntityByNoTracking(u => u.Login_ID == loginId);
                int roleid = 0;
                // Uses the role of the single relation record the service returns for this user.
                roleid = User_RelationService.FindEntityByNoTracking(u => u.User_ID == user.ID).Role_ID;
                EMSPR.Model.Auth_Role roleinfo = this.Auth_RoleService.FindEntityByNoTracking(u => u.Role_ID == roleid);
                // Non-admins count pending orders where they are the approver at status 2, or the
                // creator at status 1.
                string Sql = " select count(1) from V_Pre_Order_Task  where ((Approver_Login_ID=@Approver and status=2) or (Created_By=@Created_By and status=1 )) ";
                List<SqlParameter> paramList = new List<SqlParameter>();
                //如果是admin则显示所有
                if (roleinfo.Role_Mark.ToLower() == "admin" || user.ID < 0)//user.ID<0 为admin登陆
                {
                    Sql = " select count(1) from V_Pre_Order_Task  where 1=1 ";
                }
                else
                {
                    paramList.Add(new SqlParameter("@Approver", user.Login_ID));
                    paramList.Add(new SqlParameter("@Created_By", user.ID));
                }
                proTaskcount = Convert.ToInt32(pc.ExecuteScalar(Sql, paramList.ToArray()));
            }
            catch
            {
                return proTaskcount;
            }

            return proTaskcount;
        }

        [HttpGet]
        //处理中订单
        public string Get_PreOrderTaskNumber()
        {
            EMSPR.Model.V_User_Info user = currentUserInfo.GetUserInfo();

            List<EMSPR.Model.Auth_Role> roleListInfo = currentUserInfo.GetAuthRoleOrg();
            // Any role of the current user with Role_Mark "admin" (case-insensitive) counts as
            // admin.
            List<EMSPR.Model.Auth_Role> roleinfo = roleListInfo.Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            // Same counting rule as the login-based helper, but without its catch, so a failure
            // here is not turned into 0.
            string Sql = " select count(1) from V_Pre_Order_Task  where ((Approver_Login_ID=@Approver and status=2) or (Created_By=@Created_By and status=1 )) ";
            List<SqlParameter> paramList = new List<SqlParameter>();
            //如果是admin则显示所有
            if (roleinfo.Count > 0 || user.ID < 0)
            {
                Sql = " select count(1) from V_Pre_Order_Task  where 1=1 ";
            }
            else
            {
                paramList.Add(new SqlParameter("@Approver", user.Login_ID));
                paramList.Add(new SqlParameter("@Created_By", user.ID));
            }
            int proTaskcount = Convert.ToInt32(pc.ExecuteScalar(Sql, paramList.ToArray()));

            datenew = new
            {
                data = proTaskcount
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 分流任务数量 fore2e专用
        /// </summary>
        /// <returns></returns>
        [AllowAnonymous]
        [HttpGet]
        public string Get_TaskNumberfore2e(string loginId)
        {
            string SQLStrVerify = "";

            string SQLStrOrder = "";
            string SQLStrOffer = "";
            string SQLStrPro = "";
            List<SqlParameter> paramList = new List<SqlParameter>();
            List<SqlParameter> paramList1 = new List<SqlParameter>();

            // Draft entries use the raw login id, while Tasks rows use the ULTIMUS-prefixed form
            // added below. That is why this query has its own parameter list.
            SQLStrVerify = " select COUNT(1) from V_DraftNumber  where ASSIGNEDTOUSER=@ASSIGNEDTOUSER1 ";
            paramList1.Add(new SqlParameter("@ASSIGNEDTOUSER1", loginId));

            // Same delegation rule as the order branch of Get_TaskNumber, but across all orgs and
            // with no join to the order table.
            SQLStrOrder = @" select COUNT(1) from UltimusDB.dbo.Tasks a
                            left join auth_delegation b on a.ASSIGNEDTOUSER='ULTIMUS/'+b.Approver and b.valid_start<=getdate() and b.valid_end>=getdate() and b.[function]='0005'                                         
                            where PROCESSNAME='order' and ((ASSIGNEDTOUSER=@ASSIGNEDTOUSER and b.[delegate person] is null) or b.[delegate person]=@DelegatePerson) and status=1 ";    // 订单确认：订单手动分流

            SQLStrOffer = @" select COUNT(1) from UltimusDB.dbo.Tasks a
                            left join auth_delegation b on a.ASSIGNEDTOUSER='ULTIMUS/'+b.Approver and b.valid_start<=getdate() and b.valid_end>=getdate() and b.[function]='0002'                                         
                            where PROCESSNAME='offer' and ((ASSIGNEDTOUSER=@ASSIGNEDTOUSER and b.[delegate person] is null) or b.[delegate person]=@DelegatePerson) and status=1 ";
            //   项目登记：手动分配、拟单申请：手动分配、DG项目登记：填写代理商 / 争取时间 & 手动分配
            SQLStrPro = "select COUNT(1) from UltimusDB.dbo.Tasks  where PROCESSNAME in ('projectregistration','dgregistry') and ASSIGNEDTOUSER=@ASSIGNEDTOUSER and status=1 ";

            // One list serves the order, offer and project queries. The project query ignores
            // @DelegatePerson.
            paramList.Add(new SqlParameter("@ASSIGNEDTOUSER", "ULTIMUS/" + loginId));
            paramList.Add(new SqlParameter("@DelegatePerson", loginId ?? string.Empty));
            int ordercount = Convert.ToInt32(pc.ExecuteScalar(SQLStrVerify, paramList1.ToArray()));
            int ordercountfore2e = Convert.ToInt32(pc.ExecuteScalar(SQLStrOrder, paramList.ToArray()));
            // prototaskcount holds the offer count and offertaskcount the project and DG
            // registration count. Only the sum is used.
            int prototaskcount = Convert.ToInt32(pc.ExecuteScalar(SQLStrOffer, paramList.ToArray()));
            int offertaskcount = Convert.ToInt32(pc.ExecuteScalar(SQLStrPro, paramList.ToArray()));
            int PreOrdertaskcount = 0;
            int VCBAcceptTaskCount = 0;

            // 处理中订单及 VCB订单接单数统计
            try
            {
                // The pre-order helper catches its own failures. If the VCB helper throws (its
                // user and role lookups sit outside its try), its count stays 0 and the other
                // counts are still returned.
                PreOrdertaskcount = Get_PreOrderTaskNumberfore2e(loginId);
                VCBAcceptTaskCount = Get_VCBTaskCountforfore2e(loginId);
            }
            catch (Exception)
            {

            }

            // The reply is a single total of all six counts, not a breakdown.
            datenew = new
            {
                data = ordercount + ordercountfore2e + prototaskcount + offertaskcount + PreOrdertaskcount+ VCBAcceptTaskCount
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Counts latest-round orders waiting for the login's role. The factory COC role counts
        /// orders at tech status 2 with a pending COC action. The external customer role counts its
        /// own customer's orders with a pending customer action. SALES and admin get 0, and other
        /// roles get 0 together with the no-authorization message.
        /// </summary>
        public int Get_VCBTaskCountforfore2e(string loginId)
        {
            string Role_工厂coc = "工厂coc";
            string Role_外部客户 = "外部客户";
            string Role_SALES = "SALES";

            // These lookups run outside the try, so an unknown login or missing role throws to the
            // caller.
            EMSPR.Model.V_User_Info user = User_InfoService.FindEntityByNoTracking(u => u.Login_ID == loginId);
            int roleid = 0;
            roleid = User_RelationService.FindEntityByNoTracking(u => u.User_ID == user.ID).Role_ID;
            EMSPR.Model.Auth_Role role = this.Auth_RoleService.FindEntityByNoTracking(u => u.Role_ID == roleid);

            // Admin means Role_Mark "admin" in any case, or a negative user ID.
            bool isadmin = role.Role_Mark.ToLower() == "admin" || user.ID < 0;
            string count = "0";
            try
            {
                if (role.Role_Name == Role_工厂coc)
                {
                    // The inner join keeps only the highest round of each order number. Example:
                    // order A with rounds 1, 2 and 3 contributes just its round-3 row.
                    string sqlWithWhereClause = "select Count(*) FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m on a.order_no=m.order_no_m and a.Round=m.round WHERE Order_Tech_Status = 2 AND COC_Action_Status > 0  AND Order_Tech_Status <> 4";
                    count = pc.ExecuteScalar(sqlWithWhereClause);
                }
                else if (role.Role_Name == Role_外部客户)
                {
                    // Customers with no profile linked to a sold-to record get 0 and the
                    // no-authorization message.
                    string Customer_No = GetExternalCustomerNo(loginId);
                    if (string.IsNullOrEmpty(Customer_No))
                    {
                        message = EMSPR.Model.Enum.Enum_Message.Info_VCBProcess_NoAuth;
                        return 0;
                    }
                    string sqlWithWhereClause = "select Count(*) FROM Proc_Order a inner join (select order_no order_no_m, MAX(round) round from Proc_Order group by order_no) m on a.order_no=m.order_no_m and a.Round=m.round WHERE Order_Tech_Status > 0 AND Customer_Action_Status > 0 and Customer_No = @Customer_No AND Order_Tech_Status <> 4";
                    count = pc.ExecuteScalar(sqlWithWhereClause, new SqlParameter[] { new SqlParameter("@Customer_No", Customer_No) });
                }
                else if (role.Role_Name == Role_SALES || isadmin)
                {
                    // SALES and admin users do not take part in this acceptance step, so their
                    // count is fixed at 0.
                    count = "0";
                }
                else
                {
                    message = EMSPR.Model.Enum.Enum_Message.Info_VCBProcess_NoAuth;
                    return 0;
                }
                // Also sets datenew as a side effect. Get_TaskNumberfore2e replaces it with its
                // own total afterwards.
                datenew = new
                {
                    list = count,
                    data = count
                };
            }
            catch
            {
                // On a failed query, count still holds the last value assigned, "0" at the start
                // of each branch, so 0 is returned.
                return int.Parse(count);
            }
            return int.Parse(count);
        }

        #region 辅助方法
        /// <summary>
        /// 获取外部客户代码
        /// </summary>
        /// <param name="Login_ID"></param>
        /// <returns></returns>
        private string GetExternalCustomerNo(string Login_ID)
        {
            // The inner join means a customer number is found only when the profile's Customer_NO
            // also exists in Base_Sold_To. A null login is sent as an empty string.
            string Sql = "select a.Customer_NO from Auth_External_User_Profile a join Base_Sold_To b on a.Customer_NO=b.Cusomer_NO where a.Login_ID=@Login_ID";
            return pc.ExecuteScalar(Sql, new SqlParameter[] { new SqlParameter("@Login_ID", Login_ID ?? string.Empty) });
        }

        #endregion
        #endregion
    }
}
