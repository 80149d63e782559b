/*
 * Reassigns forms of one kind to a new applicant and records each reassignment.
 * Post_TransferManagementUp reads a type code, a comma-separated list of form IDs and the new
 * applicant's ID from the request body. It picks the target table and its number column from the
 * code, then runs one SQL batch per form ID through DbHelperSQL. Each batch writes a
 * Base_Transfer_History row and then updates that form's applicant fields. The first batch that
 * affects no rows, or an unrecognised type code, ends the request with a failure message.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    public class TransferManagementController : BaseApiController
    {
        #region 属性注入
        public IBase_Transfer_HistoryService BaseTransferHistoryService { get; set; }
        #endregion

        #region POST Method

        [HttpPost]
        public string Post_TransferManagementUp(dynamic obj)
        {
            var user = currentUserInfo.GetAuthUser();
            string transferType = obj.transferType;
            string formID = obj.formID;
            string applicantID = obj.applicantID;
            string tablename = "";
            string entityNO = ""; //存entityNO的column
            // Only the codes "1", "2" and "3" set a table; any other value leaves tablename empty,
            // which is handled inside the loop.
            switch (transferType)
            {
                case "1":
                    tablename = "Proc_Project_Registry";
                    entityNO = "Project_NO";
                    break;
                case "2":
                    tablename = "Proc_Offer";
                    entityNO = "Offer_NO";
                    break;
                case "3":
                    tablename = "Proc_Order";
                    entityNO = "Order_NO";
                    break;
            }

            // For example, formID "F1,F2" runs two batches, one with @FormID F1 and one with F2;
            // an empty formID still gives one pass with an empty ID.
            for (int i = 0; i < formID.Split(',').Length; i++)
            {
                var str = formID.Split(',')[i];
                StringBuilder sbSql = new StringBuilder();
                // The history row copies the form's current Created_By as the original applicant,
                // before the updates below overwrite Created_By, so this insert must stay first in
                // the batch.
                sbSql.AppendLine("insert into Base_Transfer_History(Entity_NO, Entity_Type, Orginal_Applicant_Name, Current_Applicant_Name, Create_By, Create_On, Update_By, Update_On) ");
                // entityNO and transferType are written into the text itself; transferType becomes
                // the literal Entity_Type value, for example 2 for offers.
                sbSql.AppendLine("            select " + entityNO + ", " + transferType + " EntityType, Created_By, @applicantID, @CreatedBy, getdate(), @CreatedBy, getdate()");
                sbSql.AppendLine("            from    " + tablename);
                sbSql.AppendLine("            where   FormID = @FormID;");
                if (tablename == "Proc_Project_Registry")
                {
                    // Applicant receives the new applicant's Login_ID, while Created_By receives
                    // their numeric ID.
                    sbSql.AppendLine("update  Proc_Project_Registry");
                    sbSql.AppendLine("set Applicant = (select Login_ID");
                    sbSql.AppendLine("                 from   Auth_User");
                    sbSql.AppendLine("                 where  ID = @applicantID), Created_By = @applicantID");
                    sbSql.AppendLine("where   FormID = @FormID;");
                }
                else if (tablename == "Proc_Offer")
                {
                    sbSql.AppendLine("update  Proc_Offer");
                    sbSql.AppendLine("set Applicant = (select Login_ID");
                    sbSql.AppendLine("                 from   Auth_User");
                    sbSql.AppendLine("                 where  ID = @applicantID), Created_By = @applicantID");
                    sbSql.AppendLine("where   FormID = @FormID;");
                    // Offers also store the applicant's login in VBEZ1 of Proc_Offer_Win, matched
                    // on the same form ID.
                    sbSql.AppendLine("update  [Proc_Offer_Win]");
                    sbSql.AppendLine("set VBEZ1 = (select Login_ID");
                    sbSql.AppendLine("             from   Auth_User");
                    sbSql.AppendLine("             where  ID = @applicantID)");
                    sbSql.AppendLine("where   Formid = @FormID;");
                }
                else if (tablename == "Proc_Order")
                {
                    // The login is looked up once into @LoginID and then reused for both Applicant
                    // and VBEZ1.
                    sbSql.AppendLine("declare @LoginID nvarchar(50);");
                    sbSql.AppendLine("select  @LoginID = Login_ID");
                    sbSql.AppendLine("from    Auth_User");
                    sbSql.AppendLine("where   ID = @applicantID;");
                    sbSql.AppendLine("update  Proc_Order");
                    sbSql.AppendLine("set Applicant = @LoginID, VBEZ1 = @LoginID, Created_By = @applicantID");
                    sbSql.AppendLine("where   FORMID = @FormID;");
                }

                // @CreatedBy is the signed-in user performing the transfer, recorded as both
                // creator and updater of the history row.
                List<SqlParameter> lstPara = new List<SqlParameter>
                {
                    new SqlParameter("@applicantID", applicantID),
                    new SqlParameter("@CreatedBy", user.ID),
                    new SqlParameter("@FormID", str)
                };


                if (tablename != "")
                {
                    // A count above zero counts as success; this method does nothing to reverse
                    // batches already run for earlier IDs when a later one returns zero.
                    if (DbHelperSQL.ExecuteNonQuery(sbSql.ToString(), lstPara.ToArray()) > 0)
                    {
                        message = Enum_Message.Transfer_Successful;
                    }
                    else
                    {
                        message = Enum_Message.Transfer_Failed;
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                }
                else
                {
                    // Reached on the first pass when transferType was not recognised, so no SQL
                    // runs at all.
                    message = Enum_Message.DataTransfer_Failed;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
            }
            // Reached only when every form ID's batch affected rows, so message is
            // Transfer_Successful.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
