/*
 * Serves HTTP endpoints that search, read, save and delete key account records. Searches and
 * detail reads build SQL text against the V_Base_KeyAccount view. Existence checks, duplicate
 * checks, inserts, updates and deletes go through BaseKeyAccountService. Each action fills the
 * shared message and datenew values and returns them through APIResult.ResponseJson with true as
 * the first argument. A save rejects duplicates within the same Org1/Org2, assigns a generated
 * KA_No to new records inside a transaction, and then copies the account's OfferSales login onto
 * matching proc_offer rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using EMSPR.Model;
using EMSPR.Model.Enum;
using EMSPR.IBLL;
using SPR.WebAPI.Models;
using EMSPR.Common;
using System.Transactions;
using System.Data;
using Newtonsoft.Json;
using System.Data.SqlClient;
using System.Reflection;
using System.Data.Entity.Core.Metadata.Edm;

namespace SPR.WebAPI.Controllers
{
    public class BaseKeyAccountController : BaseApiController
    {
        /// <summary>
        /// Entity-level data access for Base_KeyAccount. It has no initializer here, so it must be
        /// set before any action calls it.
        /// </summary>
        public EMSPR.IBLL.IBase_KeyAccountService BaseKeyAccountService { get; set; }

        //查询客户搜索页面表格
        [HttpPost]
        public string Post_SearchBaseKeyAccountList(dynamic obj)
        {
            PageInfo PageInfo = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder sbWhere = new StringBuilder();
            string orderBy = "";
            // The 1=1 lets each optional filter below be appended the same way, with a leading
            // "and".
            string sql = " select * from V_Base_KeyAccount where 1=1 ";

            string no = obj.ItemParam.KA_No;
            string cname = obj.ItemParam.KA_NameCN;
            string ename = obj.ItemParam.KA_NameEN;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            List<SqlParameter> pmts = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(no))
            {
                sbWhere.Append(" and (KA_No like @KA_No)");
                // The wildcards go into the parameter value, so a search for "KA2" matches any
                // KA_No that contains KA2.
                pmts.Add(new SqlParameter("@KA_No", "%" + no + "%"));
            }
            if (!string.IsNullOrEmpty(cname))
            {
                sbWhere.Append(" and (KA_NameCN like @KA_NameCN)");
                pmts.Add(new SqlParameter("@KA_NameCN", "%" + cname + "%"));
            }
            if (!string.IsNullOrEmpty(ename))
            {
                sbWhere.Append(" and (KA_NameEN like @KA_NameEN)");
                pmts.Add(new SqlParameter("@KA_NameEN", "%" + ename + "%"));
            }
            if (!string.IsNullOrEmpty(org1))
            {
                // The organisation filters are exact matches, unlike the name filters above.
                sbWhere.Append(" and Org1 = @org1");
                pmts.Add(new SqlParameter("@org1", org1));
            }
            if (!string.IsNullOrEmpty(org2))
            {
                sbWhere.Append(" and Org2 = @org2");
                pmts.Add(new SqlParameter("@org2", org2));
            }
            //排序处理
            if (string.IsNullOrEmpty(PageInfo.sortItem))
            {
                orderBy = " order by id desc ";
            }
            else
            {
                // The sort column is accepted only if it names a public instance property of
                // Base_KeyAccount, ignoring case. An unknown name leaves orderBy empty and does
                // not fall back to "id desc".
                EMSPR.Model.Base_KeyAccount baseModel = new Base_KeyAccount();
                //如果传递的排序参数为数据表中存在的列，则说明可以按照此列排序
                if (baseModel.GetType().GetProperty(PageInfo.sortItem, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public) != null)
                {
                    // Any sortType other than "asc", in any letter case, sorts descending. A null
                    // sortType throws here when sortItem is valid.
                    if (PageInfo.sortType.ToLower() == "asc")
                        orderBy = " order by " + PageInfo.sortItem + " ";
                    else
                        orderBy = " order by " + PageInfo.sortItem + " desc ";
                }

            }

            // PageInfo is returned alongside the table.
            DataTable dt = pc.ExecuteSkipDataTable(sql + sbWhere, orderBy, PageInfo, "", pmts.ToArray());//执行查询操作;
            datenew = new { dt, PageInfo };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        //删除关键客户信息
        [HttpPost]
        public string Post_BaseKeyAccount_Del(string Ids)
        {
            // Ids is comma-separated, such as "3,7,12". Select is lazy, so an empty or non-numeric
            // piece throws a FormatException only when the list is enumerated by the query below.
            IEnumerable<int> ids = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));

            // Only IDs that exist are kept. With input 3,7,12 where 7 is missing, noList is
            // [3,12]. If none exist, nothing is deleted and datenew is left unchanged.
            List<int> noList = BaseKeyAccountService.IQueryable(u => ids.Contains(u.ID)).Select(u => u.ID).ToList();
            if (noList.Count > 0)
            {
                int ret = BaseKeyAccountService.Delete(u => noList.Contains(u.ID));
                // Only a negative count is reported as an error; zero deleted rows still gives the
                // default message.
                if (ret < 0)
                    message = Enum_Message.error;
                datenew = new { ret };
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存关键客户信息
        /// </summary>
        [HttpPost]
        public string Post_KeyAccountSave(dynamic data)
        {
            Auth_User user = currentUserInfo.GetAuthUser();
            int ret = 0;

            if (data != null)
            {
                var content = data.BaseKeyAccountInfo;//Json字符串
                Base_KeyAccount baseData = JsonConvert.DeserializeObject<Base_KeyAccount>(content.ToString());

                //如果已经存在（序号/中文名称/英文别名-1个重复且分类/分类-1相同）
                if (BaseKeyAccountService.FindEntityByNoTracking(u => (u.KA_No == baseData.KA_No || u.KA_NameCN == baseData.KA_NameCN || u.KA_NameEN == baseData.KA_NameEN) && u.ID != baseData.ID && u.Org1 == baseData.Org1 && u.Org2 == baseData.Org2) != null)
                {
                    // A duplicate is another record (different ID) in the same Org1 and Org2 that
                    // shares any one of KA_No, KA_NameCN or KA_NameEN. A new record has ID 0, so
                    // every matching row counts. Returning here skips both the save and the offer
                    // update.
                    message = Enum_Message.Base_KeyAccountNameRepeat;
                    datenew = new { content = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                else
                {
                    //生成序号
                    string newSqnonum = "001";
                    // Takes the row with the highest ID and reads three characters from position 7
                    // of its KA_No, which is the part after "KA" and the four-digit year. It adds
                    // one and left-pads the result to three digits, so KAyyyy041 yields 042, and
                    // 999 becomes 000. The counter continues from the last record whatever its
                    // year. It is read outside the transaction. If there are no rows, the result
                    // is empty and "001" is used.
                    string sequence = pc.ExecuteScalar(" select TOP 1 right('000'+CONVERT(NVARCHAR(8),CONVERT(INT,SUBSTRING(KA_No,7,3))+1),3) from Base_KeyAccount ORDER BY ID DESC ");

                    TransactionOptions transactionOption = new TransactionOptions();
                    transactionOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
                    transactionOption.Timeout = new TimeSpan(0,0,60);
                    using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, transactionOption))
                    {
                        try
                        {
                            // An ID of 0 marks a new record; any other ID is treated as an update
                            // of that row.
                            if (baseData.ID == 0)//代表新增
                            {
                                baseData.CreateDate = DateTime.Now;
                                baseData.CreateBy = user.Login_ID;
                                baseData.ModifyDate = DateTime.Now;
                                baseData.ModifyBy = user.Login_ID;
                                // On insert, the number is always regenerated from the current
                                // year and the sequence, overriding any KA_No the client sent.
                                baseData.KA_No = "KA" + DateTime.Now.Year.ToString() + (string.IsNullOrEmpty(sequence) ? newSqnonum : sequence);
                                //插入账户信息
                                ret = BaseKeyAccountService.Insert(baseData);
                            }
                            else//代表修改
                            {
                                // A default DateTime means the posted record carried no creation
                                // time.
                                if (baseData.CreateDate == default(System.DateTime))//如果时间为空，说明是数据库导入采集，修改时间为当时
                                {
                                    baseData.CreateDate = System.DateTime.Now;
                                }
                                baseData.ModifyDate = DateTime.Now;
                                baseData.ModifyBy = user.Login_ID;
                                ret = BaseKeyAccountService.UpdateAll(baseData);//保存整体表单数据
                            }

                            // The scope commits only when the service reports affected rows.
                            // Otherwise disposal rolls back.
                            if (ret > 0)
                            {
                                scope.Complete();
                                message = Enum_Message.MsgSaveSuccess;
                            }
                            else
                            {
                                message = Enum_Message.MsgSaveErr;
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged and turned into a message rather than
                            // rethrown, so the response still carries true.
                            EMSPR.Common.LogHelper.WriteLog("KeyAccountSave:" + System.DateTime.Now.ToString() + "保存错误" + ex.ToString()
                                            + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                            message = Enum_Message.SytemException;
                        }
                        finally
                        {
                            // Disposing the scope without Complete having been called rolls the
                            // work back.
                            scope.Dispose();
                        }
                    }
                    //合同接受人（offer负责人和指派人）信息更新到offer
                    UpdateOfferByKeyAccount(baseData.KA_No, baseData.OfferSales);
                }
            }
            else
            {
                // A null body returns data_null without touching the database.
                message = Enum_Message.data_null;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 根据客户ID查询客户详细信息
        /// </summary>
        [HttpGet]
        public string Get_BaseKeyAccount_Info(int ID)
        {
            // The entity check guards the view query. An unknown ID leaves datenew unchanged.
            if (BaseKeyAccountService.FindEntityByNoTracking(u => u.ID == ID) != null)
            {
                DataTable dt = pc.ExecuteDataTable(" select * from V_Base_KeyAccount where ID='" + ID + "' ");
                datenew = new { dt };

                //通过key_account中的login_id查询合同登记人员
                string loginIds = dt.Rows[0][13].ToString();
                // Column index 13 of the view row holds comma-separated login IDs. The value "a,b"
                // becomes a','b, so the clause reads IN('a','b'). An empty value yields IN('').
                if (loginIds != "")
                {
                    loginIds = SqlQuote(loginIds).Replace(",", "','");
                }
                // dt2 holds the user rows for those logins and is returned together with the
                // account table.
                DataTable dt2 = pc.ExecuteDataTable(" select * from V_User_Info where Login_ID in('" + loginIds + "') ");

                datenew = new { dt, dt2 };
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 模糊匹配返回指定数量的关键客户信息
        /// </summary>
        [HttpPost]
        public string Post_BaseKeyAccountInfoByName(dynamic obj)
        {
            string keyAccountName = obj.KAName;
            // recordNo becomes the TOP count, so it must convert to int.
            int recordNumber = obj.recordNo;
            string org1 = obj.Org1;
            string org2 = obj.Org2;
            string loginID = obj.LoginID;
            string salesType = obj.SalesType;

            keyAccountName = SqlQuote(keyAccountName);
            org1 = SqlQuote(org1);
            org2 = SqlQuote(org2);

            // The Chinese and English names match as substrings, while Aliases must match exactly.
            // The N prefix keeps the comparison in Unicode.
            DataTable dt = pc.ExecuteDataTable(" select top " + recordNumber + " * from V_Base_KeyAccount where ORG1='" + org1 + "' and Org2='" + org2 + "' and (KA_NameCN like N'%" + keyAccountName + "%' or  KA_NameEN like N'%" + keyAccountName + "%' or Aliases =N'" + keyAccountName + "') ");
            datenew = new { dt };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 根据关键客户编码获取关键客户的详细信息
        /// </summary>
        [HttpGet]
        public string Get_BaseKeyAccountInfoByNumber(string Number)
        {
            if (BaseKeyAccountService.FindEntityByNoTracking(u => u.KA_No == Number) != null)
            {
                // The entity check runs first, and then the row is read from the view.
                DataRow dt = pc.ExecuteDataTable(" select * from V_Base_KeyAccount where KA_No = '" + SqlQuote(Number) + "'").AsEnumerable().FirstOrDefault();
                // Only the row's values are returned, as an array without column names.
                datenew = new { dt = dt.ItemArray };
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 根据单位（前台已传进后台对应的科室类型）查询科室service所属的已启用关键客户
        /// </summary>
        [HttpPost]
        public string Post_SearchKeyAccountList(dynamic obj)
        {
            //根据传过来的科室service找到对应的科室
            string org1 = obj.Org1;
            // Both organisation values must match exactly.
            string org2 = obj.Org2;

            //查询启用的关键客户
            var KeyAccountInfos = BaseKeyAccountService.IQueryable(u => u.Org1 == org1 && u.Org2 == org2 && u.Is_Valid == true);
            // Only records with Is_Valid true are included.
            datenew = new { KeyAccountInfos };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        //根据关键客户更新offer信息
        private void UpdateOfferByKeyAccount(string ka_no,string offer_sales_login_id)
        {
            // This runs after the save transaction has ended, whether it committed or not, and
            // even after a logged exception. An empty ka_no skips the update.
            if (!string.IsNullOrEmpty(ka_no))
            {
                // Every offer whose key_account_name equals the KA number gets applicant set to
                // the sales login, and created_by set to the id of the first auth_user row with
                // that login.
                string sql_update_offer = string.Format(@"update proc_offer set created_by=(select top 1 id from auth_user where 
            login_id = '{1}'),applicant='{1}' where key_account_name='{0}'", SqlQuote(ka_no), SqlQuote(offer_sales_login_id));
                pc.ExecuteNonQuery(sql_update_offer);
            }
        }

        //转义SQL字符串中的单引号
        private static string SqlQuote(string value)
        {
            // Doubles each single quote, so it's becomes it''s. Null passes through as null.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
