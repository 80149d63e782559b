/*
 * Web API controller that saves, deletes, searches and looks up records linking an order number to
 * an SO number. A save inserts or updates through ProcSoService; an insert also queues a row in
 * COM_EmailNotice, filled from an enabled mail template and the latest round of the matching
 * order. The search builds a parameterized filter over V_Proc_SO, restricts it to the Org1/Org2 of
 * the caller's first role, accepts a sort column only if it names a public Proc_SO property, and
 * pages through pc.ExecuteSkipDataTable. Every action puts its result in the inherited message,
 * status and datenew fields and returns them through APIResult.ResponseJson.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public class ProcSOController : BaseApiController
    {

        /// <summary>
        /// Publicly settable so it can be assigned from outside; every insert, update and delete
        /// here goes through it, so it must be set before any of those actions run.
        /// </summary>
        public IProc_SOService ProcSoService { get; set; }

        #region  添加返利
        [HttpPost]
        public string Post_Proc_SOSave([FromBody] Proc_SO procSo)
        {
            // Read before the null check because the user's ID stamps Create_By/Update_By and the
            // user's Login_ID goes into the notice's cc column.
            Auth_User user = currentUserInfo.GetAuthUser();
            int rows = 0;
            if (procSo != null)
            {
                // An ID of 0 marks a new record; any other ID is treated as an update of that row.
                if (procSo.ID == 0)
                {
                    // On insert, both the create and update stamps get the same user and current
                    // time.
                    procSo.Create_On = DateTime.Now;
                    procSo.Create_By = user.ID;
                    procSo.Update_On = DateTime.Now;
                    procSo.Update_By = user.ID;
                    rows = ProcSoService.Insert(procSo);

                    #region 发送邮件

                    // The coordinator setting becomes the notice recipient; a null result is
                    // stored as an empty string.
                    string CompanyEmail = pc.ExecuteScalar("select para_value from [dbo].[Base_Sys_Parameter] where para_name ='Coordinator_Mail' ");
                    string Act_EmailSql = "select *from base_mail where Is_Enable=1 and Mail_Sub_Category='00030010' ";
                    // Only the first enabled template row of this subcategory is used; if none
                    // exists, no notice is queued, but the insert still counts toward the result.
                    DataTable Act_EmailDt = pc.ExecuteDataTable(Act_EmailSql);
                    if (Act_EmailDt.Rows.Count > 0)
                    {
                        string mail_subject = Act_EmailDt.Rows[0]["mail_subject"].ToString();
                        string mail_Content = Act_EmailDt.Rows[0]["Mail_Content"].ToString();
                        #region 邮件正文

                        // Sorting by round descending makes Rows[0] the highest round of the
                        // order.
                        string SelSql = @"select * from proc_order where  order_no =@Order_No order  by round desc ";


                        // Order_NO must be non-null here because it is trimmed of trailing spaces
                        // before the lookup.
                        DataTable SelDt = pc.ExecuteDataTable(SelSql, new SqlParameter[] { new SqlParameter("@Order_No", procSo.Order_NO.TrimEnd()) });
                        // If no order matches, the placeholders stay unreplaced in the subject and
                        // body, and the notice is still queued.
                        if (SelDt.Rows.Count > 0)
                        {
                            string Order_No = SelDt.Rows[0]["Order_No"].ToString();
                            string Project_Name = SelDt.Rows[0]["Project_Name"].ToString();
                            string Sold_To_Name_CN = SelDt.Rows[0]["Sold_To_Name_CN"].ToString();


                            // Only [Order_No] is replaced in the subject; for example, "SO for
                            // [Order_No]" with order A1 becomes "SO for A1".
                            mail_subject = mail_subject.Replace("[Order_No]", Order_No);

                            mail_Content = mail_Content.Replace("[Order_No]", Order_No);
                            mail_Content = mail_Content.Replace("[SO_No]", procSo.SO_NO);
                            mail_Content = mail_Content.Replace("[Project_Name]", Project_Name);
                            mail_Content = mail_Content.Replace("[Sold_To_Name_CN]", Sold_To_Name_CN);

                        }
                        #endregion

                        // Queues the mail as a row with IsSend '0'; nothing is sent from this
                        // method. Incident, TableName and FORMID are stored empty.
                        pc.ExecuteNonQuery(@" insert into [COM_EmailNotice] (ProcessName, Incident, TableName, RemindUserCode,cc_usercode, IsSend, Message, FORMID,mail_subject,mail_body)
                                                                      values(@ProcessName,@Incident,@TableName,@RemindUserCode,@CcUserCode,'0',@Message,@FormId,@MailSubject,@MailBody) ",
                            new SqlParameter[] {
                                new SqlParameter("@ProcessName", "Proc_SO"),
                                new SqlParameter("@Incident", ""),
                                new SqlParameter("@TableName", ""),
                                new SqlParameter("@RemindUserCode", CompanyEmail ?? ""),
                                new SqlParameter("@CcUserCode", user.Login_ID ?? ""),
                                new SqlParameter("@Message", "Order号关联SO号:" + procSo.SO_NO),
                                new SqlParameter("@FormId", ""),
                                new SqlParameter("@MailSubject", mail_subject),
                                new SqlParameter("@MailBody", mail_Content)
                            });
                    }
                    #endregion


                }
                else
                {

                    // A client that omits Create_On sends the default DateTime, so it is reset to
                    // now; Create_By is left as received.
                    if (procSo.Create_On == DateTime.MinValue)
                    {
                        procSo.Create_On = DateTime.Now;
                    }
                    procSo.Update_On = DateTime.Now;
                    procSo.Update_By = user.ID;
                    rows = ProcSoService.Update(procSo);

                }

                // Insert and update report with the same Success_Add/Error_Add messages.
                if (rows > 0)
                {
                    message = Enum_Message.Success_Add;
                }
                else
                {
                    message = Enum_Message.Error_Add;
                }

            }
            else
            {
                // A missing or unparsable body leaves rows at 0 and reports not found.
                message = Enum_Message.Error_nofound;
            }

            // datenew is not set in this action, so whatever the base holds is returned.
            return APIResult.ResponseJson(true, message, status, datenew);

        }
        #endregion




        [HttpGet]
        public string Get_Offer_Delete(int id)
        {
            // Deletes by predicate; only a negative result counts as an error, so 0 (nothing
            // matched) returns normally, with the count in datenew.
            int flag = this.ProcSoService.Delete(u => u.ID == id);
            if (flag < 0)
            {
                message = Enum_Message.Error_Del;
            }
            datenew = new ValueJson<int>(flag);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 查找
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchProcSOList(dynamic obj)
        {
            // PageParam is deserialized into PageInfo, while ItemParam fields are read dynamically
            // and may be absent (null).
            PageInfo pageInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            StringBuilder sbWhere = new StringBuilder();
            string sort = "";

            string so_no = obj.ItemParam.SO_NO;
            string Order_NO = obj.ItemParam.Order_NO;

            // "1=1" lets every optional filter start with " and".
            string sql = " select * from V_Proc_SO where 1=1 ";

            System.Collections.Generic.List<SqlParameter> para = new System.Collections.Generic.List<SqlParameter>();

            if (!string.IsNullOrEmpty(so_no))
            {
                // SO_NO is a substring match (for example, "123" becomes "%123%"), while Order_NO
                // below must match exactly.
                sbWhere.Append(" and (SO_NO like  @SO_NO)");
                para.Add(new SqlParameter("@SO_NO", "%" + so_no + "%"));
            }
            if (!string.IsNullOrEmpty(Order_NO))
            {
                sbWhere.Append(" and (Order_NO = @Order_NO)");
                para.Add(new SqlParameter("@Order_NO", Order_NO));
            }

            currentUserInfo.GetUserInfo();
            // roles[0] requires the caller to have at least one role; only the first role's orgs
            // restrict the rows.
            System.Collections.Generic.List<EMSPR.Model.Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();

            string Org1 = roles[0].Org1;
            string Org2 = roles[0].Org2;
            if (!string.IsNullOrEmpty(Org1))
            {
                sbWhere.Append(" and (Org1 = @Org1)");
                para.Add(new SqlParameter("@Org1", Org1));
            }

            if (!string.IsNullOrEmpty(Org2))
            {
                sbWhere.Append(" and (Org2 = @Org2)");
                para.Add(new SqlParameter("@Org2", Org2));
            }
            // With no sort column, the newest IDs come first.
            if (String.IsNullOrEmpty(pageInfo.sortItem) == true)
            {
                sort = " order by id desc ";
            }
            else
            {
                Proc_SO aut_Role = new Proc_SO();
                Type t = aut_Role.GetType();
                // The requested column is used only if it matches a public Proc_SO property,
                // ignoring case; otherwise sort stays empty. The text the client sent is used as
                // given, not the property's own name.
                PropertyInfo p = t.GetProperty(pageInfo.sortItem, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase);
                if (p != null)
                {
                    // sortType must be non-null; any value other than "asc" (any case) sorts
                    // descending.
                    if (pageInfo.sortType.ToLower() == "asc")
                    {
                        sort = " order by " + pageInfo.sortItem + " ";
                    }
                    else
                    {
                        sort = " order by " + pageInfo.sortItem + " desc ";
                    }
                }
            }

            // The filter text and its parameters are passed separately, and pageInfo goes back to
            // the client together with the returned page.
            DataTable dt = pc.ExecuteSkipDataTable(sql + sbWhere, sort, pageInfo, "", para.ToArray());
            datenew = new DataSetJson<DataTable, PageInfo>(
                dt, pageInfo);

            return APIResult.ResponseJson(true, message, status, datenew);
        }


        [HttpGet]
        public string Get_Order_DT_ByOrderNo(string Order_NO)
        {
            System.Collections.Generic.List<SqlParameter> para = new System.Collections.Generic.List<SqlParameter>();
            para.Add(new SqlParameter("@Order_NO", Order_NO));

            // Returns every matching row of V_OrderNo_DT without paging; the order number is
            // matched exactly.
            DataTable dt = pc.ExecuteDataTable("select * from V_OrderNo_DT where order_no = @Order_NO ", para.ToArray());
            datenew = new DataSetJson<DataTable>(
                dt);
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }



}
