/*
 * Web API actions that search, fetch, save and delete delegation records, each returning a JSON
 * string from APIResult.ResponseJson built from the shared message, status and datenew members.
 * The search builds a LINQ query from optional filters, counts it, pages it ordered by ID, and
 * adds dictionary names for each row's function codes. Saving inserts when ID is zero and updates
 * otherwise, filling audit fields from the current user. After a successful save it looks up an
 * enabled mail template and sends a notice to the approver. Deletion takes a comma-separated ID
 * list.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 授权代理人
    /// </summary>
    public class DelegationController : BaseApiController
    {
        /// <summary>
        /// 代理业务类
        /// </summary>
        public IAuth_DelegationService AuthDelegationService { get; set; }
        /// <summary>
        /// 字典业务类
        /// </summary>
        public IBase_DictionaryService DictionaryService { get; set; }
        /// <summary>
        /// 搜索授权代理人
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public string Post_SearchAuthDelegationManagementList(dynamic obj)
        {
            // PageParam brings in pageNum and pageSize and is sent back with totalnum filled in,
            // so the client receives the paging state along with the list.
            PageInfo PageParam = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            var query = AuthDelegationService.IQueryable();

            // Each filter is read from the dynamic ItemParam, and an empty or missing value leaves
            // that filter off, so only the given filters are combined, all with AND.
            string Approver = obj.ItemParam.Approver;//审批人
            string Delegate_Person = obj.ItemParam.Delegate_Person;//代理人
            string Function = obj.ItemParam.Function;//职能
            string Valid_Start = obj.ItemParam.Valid_Start;//有效开始时间
            string Valid_End = obj.ItemParam.Valid_End;//有效结束时间
            string Org1 = obj.ItemParam.Org1;//1级组织
            string Org2 = obj.ItemParam.Org2;//2级组织
         


            if (!string.IsNullOrEmpty(Org1))
            {
                // Text filters use Contains, so they match substrings: Org1 "Sales" also matches
                // "Sales East".
                query = query.Where(u => u.Org1.Contains(Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                query = query.Where(u => u.Org2.Contains(Org2));
            }
            if (!string.IsNullOrEmpty(Approver))
            {
                query = query.Where(u => u.Approver.Contains(Approver));
            }
            if (!string.IsNullOrEmpty(Delegate_Person))
            {
                query = query.Where(u => u.Delegate_Person.Contains(Delegate_Person));
            }
            if (!string.IsNullOrEmpty(Function))
            {
                query = query.Where(u => u.Function.Contains(Function));
            }
            if (!string.IsNullOrEmpty(Valid_Start))
            {
                // Convert.ToDateTime parses with the current culture, and text that does not parse
                // throws a FormatException out of the action.
                DateTime ValidStart = Convert.ToDateTime(Valid_Start);
                // The bounds test different columns: a record is kept only if it starts on or
                // after Valid_Start and ends on or before Valid_End, so its whole validity period
                // must fall inside the range.
                query = query.Where(u => u.Valid_Start >= ValidStart);
            }
            if (!string.IsNullOrEmpty(Valid_End))
            {
                DateTime ValidEnd = Convert.ToDateTime(Valid_End);
                query = query.Where(u => u.Valid_End <= ValidEnd);
            }
          
            //排序分页
            PageParam.totalnum = query.Count();
            // The count is taken on the filtered query before paging, so totalnum is the full
            // match count. The offset is pageSize times (pageNum - 1): pageSize 10 and pageNum 3
            // skip 20 rows and take rows 21 to 30. Ordering by ID gives Skip a fixed order.
            var QueryData = query.OrderBy(u => u.ID).Skip<Auth_Delegation>(PageParam.pageSize * (PageParam.pageNum - 1)).Take<Auth_Delegation>(PageParam.pageSize);

            // ToList loads the page first so that GetDictionaryNames runs in memory for each row,
            // with each row making its own dictionary query.
            datenew = new
            {
                 DelegationList= QueryData.ToList().Select(u => new {
                    id =u.ID,
                    approver=u.Approver,
                    delegatePerson=u.Delegate_Person,
                    function=u.Function,
                    functionName= GetDictionaryNames("LP_FUNCTION", u.Function),
                    validStart=u.Valid_Start,
                    validEnd=u.Valid_End,
                    CreateBy = u.Create_By,
                    CreateOn = u.Create_On,
                    UpdateBy = u.Update_By,
                    UpdateOn = u.Update_On,
                }),
                PageParam
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 删除授权代理人信息
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public string Post_AuthDelegation_Del(string Ids)
        {
            // An input of "3,7,12" becomes 3, 7 and 12. Any part that is not an integer throws a
            // FormatException when the sequence is enumerated.
            var IDs = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int Row = AuthDelegationService.Delete(u => IDs.Contains(u.ID));
            // Only a negative row count sets the failure message. Zero rows deleted leaves message
            // unchanged, and Row is returned in both cases.
            if (Row < 0)
            {
                message = Enum_Message.Auth_DelegationManagement_delete_OperationFailure;
            }
            datenew = new { Row };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 新增保存授权代理人信息
        /// </summary>
        /// <param name="Delegation"></param>
        /// <returns></returns>
        [System.Web.Http.HttpPost]
        public string Post_AuthDelegationSave([System.Web.Http.FromBody]Auth_Delegation Delegation)
        {
            // The current user's ID is used below for Create_By and Update_By.
            Auth_User UserInfo = currentUserInfo.GetAuthUser();
            int result = 0;//操作结果
            if (Delegation != null)
            {
                // An ID of zero marks a new record, and any other ID is treated as an update of an
                // existing row.
                if (Delegation.ID == 0)//新增
                {
                    Delegation.Create_On = DateTime.Now;
                    Delegation.Create_By = UserInfo.ID;
                    Delegation.Update_On = DateTime.Now;
                    Delegation.Update_By = UserInfo.ID;
                    result = AuthDelegationService.Insert(Delegation);

                }
                else
                {
                    // An update payload without Create_On carries the default DateTime, so it is
                    // set to now instead of being saved as the minimum date.
                    if (Delegation.Create_On == default(DateTime))
                    {
                        Delegation.Create_On = DateTime.Now;
                    }
                    Delegation.Update_On = DateTime.Now;
                    Delegation.Update_By = UserInfo.ID;
                    result = AuthDelegationService.Update(Delegation);//修改

                }

                // Only a positive result from Insert or Update counts as success and leads to the
                // notice mail.
                if (result > 0)
                {
                    message = Enum_Message.Auth_DelegationManagement_Save_OperationSuccessful;

                    //发送邮件
                    var sqlStr = "select *from base_mail where Is_Enable=1 and Mail_Sub_Category='00040001' "; //代理开启通知
                    // Subject and body come from the first matching template row. With no row, no
                    // mail is sent, but the save is still reported as successful.
                    var DataTable = pc.ExecuteDataTable(sqlStr);
                    if (DataTable.Rows.Count > 0)
                    {
                        string mailSubject = DataTable.Rows[0]["mail_subject"].ToString();
                        string mailContent = DataTable.Rows[0]["Mail_Content"].ToString();
                        // The placeholders are filled with the delegate and the start and end
                        // dates, formatted by ToShortDateString in the current culture.
                        mailContent = mailContent.Replace("[Delegation_By]", Delegation.Delegate_Person).Replace("[Active_Time]", Delegation.Valid_Start.ToShortDateString()).Replace("[Inactive_Time]", Delegation.Valid_End.ToShortDateString());
                        emailTemplate.EmailNoticeTable("Delegation", "0", "Auth_Delegation", Delegation.Approver, Delegation.ID.ToString(), "发起代理审批", mailSubject, mailContent);
                    }
                }
                else
                {
                    message = Enum_Message.Auth_DelegationManagement_Save_OperationFailure;
                }
            }
            else
            {
                message = Enum_Message.Auth_DelegationManagement_None_OperationFailure;
            }
            return APIResult.ResponseJson(true, message, status, datenew);

        }
        /// <summary>
        /// 根据ID获取代理人实体
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [System.Web.Http.HttpGet]
        public string Get_AuthDelegation_Info(int ID)
        {
            // Returns a list, which is empty when no record has this ID.
            var query = AuthDelegationService.IQueryable(u => u.ID == ID).ToList();
            datenew = new { query };
            return APIResult.ResponseJson(true, message, status, datenew);

        }
        /// <summary>
        /// 根据字典Code 和 类型 返回名称
        /// </summary>
        /// <param name="type"></param>
        /// <param name="codeList"></param>
        /// <returns></returns>
        private string GetDictionaryNames(string type,string codeList)
        {
            // A null or empty code list returns an empty string without querying.
            if (string.IsNullOrEmpty(codeList))
            {
                return "";
            }
            var codes = codeList.Split(',');
            // Names come in the order the query returns them, not the order of the codes, and
            // codes with no dictionary entry are dropped: "01,99" with only 01 defined gives one
            // name.
            return  string.Join(",",DictionaryService.IQueryable(u=>u.Type==type && codes.Contains(u.Code)).Select(u=>u.Name));
        }
    }
}
