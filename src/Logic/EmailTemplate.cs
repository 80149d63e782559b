/*
 * Queues notification emails by inserting rows into COM_EmailNotice with IsSend '0'.
 * SaveEmailNotice takes the subject and body from the enabled base_mail template of a sub-category
 * and fills placeholders from the form's row in the named table. EmailNoticeTable instead inserts
 * a subject and body supplied by the caller. TableExists guards the form lookup by checking that
 * the name resolves to a database object.
 */
using EMSPR.Common;
using EMSPR.Model;
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace SPR.WebAPI.Logic
{
    public class EmailTemplate
    {
        private PublicClass pc = new PublicClass();

        /// <summary>
        /// Does nothing when no enabled template exists for mailSubCategory. Otherwise it takes the
        /// first template row and always inserts one notice, even when the form row cannot be
        /// loaded and placeholders stay unfilled.
        /// </summary>
        public void SaveEmailNotice(string processName, string incident, string tableName, string sendToUser, string formid, string message, string mailSubCategory)
        {
            string sql1 = "select *from base_mail where Is_Enable=1 and Mail_Sub_Category=@Mail_Sub_Category ";
            DataTable dtMail = pc.ExecuteDataTable(sql1, new SqlParameter[] { new SqlParameter("@Mail_Sub_Category", mailSubCategory ?? "") });
            if (dtMail.Rows.Count > 0)
            {
                string mail_subject = dtMail.Rows[0]["mail_subject"].ToString();
                string mail_body = dtMail.Rows[0]["Mail_Content"].ToString();
                //替换邮件标题和邮件内容
                DataTable dt = new DataTable();
                // Only a name that resolves through TableExists is queried; otherwise dt stays
                // empty and no placeholder is replaced.
                if (TableExists(tableName))
                {
                    string mySql = "select * from " + tableName + " where   formid=@formid ";
                    dt = pc.ExecuteDataTable(mySql, new SqlParameter[] { new SqlParameter("@formid", formid ?? "") });
                }
                if (dt.Rows.Count > 0)
                {
                    // Placeholders depend on the right-trimmed process name; for example, 'Offer'
                    // replaces [Offer_No] with the row's Offer_NO in subject and body. Other names
                    // leave the text unchanged. For offers and orders, [Reject_Comments] and
                    // [Invite_Comments] both receive the same message, and a null message removes
                    // them.
                    switch (processName.TrimEnd())
                    {
                        case "ProjectRegistration":
                            string projectName = dt.Rows[0]["Project_Name_EN"].ToString();
                            mail_subject = mail_subject.Replace("[Project_Name]", projectName);
                            mail_body = mail_body.Replace("[Project_Name]", projectName);
                            break;
                        case "Offer":
                            string offer_no = dt.Rows[0]["Offer_NO"].ToString();
                            mail_subject = mail_subject.Replace("[Offer_No]", offer_no);
                            mail_body = mail_body.Replace("[Offer_No]", offer_no);
                            mail_body = mail_body.Replace("[Reject_Comments]", message);
                            mail_body = mail_body.Replace("[Invite_Comments]", message);
                            break;
                        case "Order":
                            string orderno = dt.Rows[0]["Order_No"].ToString();
                            mail_subject = mail_subject.Replace("[Order_No]", orderno);
                            mail_body = mail_body.Replace("[Order_No]", orderno);
                            mail_body = mail_body.Replace("[Reject_Comments]", message);
                            mail_body = mail_body.Replace("[Invite_Comments]", message);
                            break;
                    }
                }

                // Apart from processName, null arguments are stored as empty strings.
                var insertParams = new SqlParameter[]{
                        new SqlParameter("@ProcessName", processName),
                        new SqlParameter("@Incident", incident ?? ""),
                        new SqlParameter("@TableName", tableName ?? ""),
                        new SqlParameter("@RemindUserCode", sendToUser ?? ""),
                        new SqlParameter("@Message", message ?? ""),
                        new SqlParameter("@FORMID", formid ?? ""),
                        new SqlParameter("@mail_subject", mail_subject),
                        new SqlParameter("@mail_body", mail_body)
                };
                pc.ExecuteNonQuery(" insert into [COM_EmailNotice] (ProcessName, Incident, TableName, RemindUserCode, IsSend, Message, FORMID,mail_subject,mail_body) values(@ProcessName,@Incident,@TableName,@RemindUserCode,'0',@Message,@FORMID,@mail_subject,@mail_body) ", insertParams);

            }
        }

        /// <summary>
        /// OBJECT_ID returns NULL for a name that resolves to no object, so a DBNull first cell
        /// means absent. A null or empty name is rejected without a query, and any object type, a
        /// view included, passes.
        /// </summary>
        private bool TableExists(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                return false;
            }
            DataTable dtObj = pc.ExecuteDataTable("select OBJECT_ID(@tableName) as object_id", new SqlParameter[] { new SqlParameter("@tableName", tableName) });
            return dtObj != null && dtObj.Rows.Count > 0 && dtObj.Rows[0][0] != DBNull.Value;
        }

        /// <summary>
        /// Inserts a notice with a caller-supplied subject and body and returns true when the
        /// insert affects at least one row. Unlike SaveEmailNotice, null arguments are not replaced
        /// by empty strings.
        /// </summary>
        public bool EmailNoticeTable(string processName, string incident, string tableName, string sendToUser, string formid, string message, string subject, string mailBody)
        {
            var sql = string.Format(" insert into [COM_EmailNotice] (ProcessName, Incident, TableName, RemindUserCode, IsSend, Message, FORMID,mail_subject,mail_body) values(@ProcessName,@Incident,@TableName,@RemindUserCode,'0',@Message,@FORMID,@mail_subject,@mail_body)");
            var myparam = new SqlParameter[]{
                    new SqlParameter("@processName", processName),
                    new SqlParameter("@Incident", incident),
                    new SqlParameter("@TableName", tableName),
                    new SqlParameter("@RemindUserCode", sendToUser),
                    new SqlParameter("@Message", message),
                    new SqlParameter("@FORMID", formid),
                    new SqlParameter("@mail_subject", subject),
                    new SqlParameter("@mail_body",mailBody)
            };
            if (pc.ExecuteNonQuery(sql, myparam) > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
