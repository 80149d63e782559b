/*
 * Handles the submission of a quotation order posted as JSON. It deserializes the header and
 * detail lines and returns a message at the first business check that fails. It then assigns an
 * order number and round, resolves a workflow definition, and stores the header, lines and either
 * a workflow task row or an approval-history row in one SaveData call. After a successful save it
 * writes the VBEZ columns, optionally starts VCB setup and queues email notices. Every exit goes
 * through APIResult.ResponseJson with the shared message, status and datenew values, and the
 * message is what tells callers which outcome occurred.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.DOA;
using SPR.WebAPI.Logic;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Web.Http;
namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {

        #region 提交报价单

        /// <summary>
        /// Expects obj to carry orderInfo and dtInfo, and also projectInfo and projectdtinfo for
        /// the key-account case near the end. The checks run in sequence, and the first one that
        /// fails returns at once with its own message.
        /// </summary>
        [HttpPost]
        public string Post_SubmitOrder(dynamic obj)
        {
            Proc_Order order = JsonConvert.DeserializeObject<Proc_Order>(obj.orderInfo.ToString());
            List<Proc_Order_DT> dt = JsonConvert.DeserializeObject<List<Proc_Order_DT>>(obj.dtInfo.ToString());
            // org1, org2, Is_Special and DO_VCB are read from the dynamic orderInfo rather than
            // from Proc_Order properties.
            string org1 = obj.orderInfo.org1;
            string org2 = obj.orderInfo.org2;
            string Is_Special = obj.orderInfo.Is_Special;
            // Normalizes the flag to lower-case text, so a JSON true becomes "True" and then
            // "true", and a missing value becomes "false". Only the exact text "true" starts VCB
            // setup later.
            string DO_VCB = obj.orderInfo.DO_VCB == null ? "false" : obj.orderInfo.DO_VCB.ToString().ToLower();
            // The pre-order number is checked only when one is supplied.
            if (!string.IsNullOrEmpty(order.Pre_Order_No) && !CheckPreOrderNO(order))
            {
                message = Enum_Message.order_Message18;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            if (string.IsNullOrEmpty(order.Customer_No))
            {
                message = Enum_Message.order_Message52;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // A value of 0 is treated as missing, the same as null.
            if (order.Sales_BA_Name == null || order.Sales_BA_Name == 0)
            {
                message = Enum_Message.order_Message53;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // A line set whose distinct PG0 values are {"MVC", "X"} is rejected, while lines that
            // all have "MVC" pass. "MVC" may not be mixed with any other PG0.
            var pglist = dt.Select(u => u.PG0).Distinct().ToList();
            if (pglist.Contains("MVC") && pglist.Count > 1)
            {
                message = Enum_Message.order_Message25;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // Rejects when BranchCodeVerfic returns 0, no violation reason is given and org2 is
            // "00010001". Only this rejection sends the detail lines back in datenew.
            if (BranchCodeVerfic(dt, order) == 0 && string.IsNullOrEmpty(order.Branch_Violation_Reason) && org2 == "00010001")
            {
                datenew = new { datalist = dt };
                message = Enum_Message.order_Message57;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // For this category, every line's PG0 must be among the OEM PGs recorded for the
            // project in the current fiscal-year code, unless a branch violation reason is given.
            if (order.Category == "0001")
            {
                string finalYear = "";
                // Builds a four-digit code from two-digit years. With a two-digit year of 24,
                // months 10 to 12 give "2425" and months 1 to 9 give "2324".
                if (DateTime.Now.Month > 9)
                {
                    finalYear = (DateTime.Now.Year % 100).ToString() + (DateTime.Now.Year % 100 + 1).ToString();
                }
                else
                {
                    finalYear = (DateTime.Now.Year % 100 - 1).ToString() + (DateTime.Now.Year % 100).ToString();
                }
                var oemPg = BaseOemBizDetailService.IQueryable(u => u.OEM_NO == order.Project_Id && u.FYearCode == finalYear).Select(u => u.OEM_PG).Distinct().AsNoTracking().ToList<string>();
                // If the query returns no PGs, every line counts as outside the list.
                var list = dt.Where(u => !oemPg.Contains(u.PG0)).Distinct().ToList();
                if (string.IsNullOrEmpty(order.Branch_Violation_Reason) && list.Any())
                {
                    message = Enum_Message.order_Message56;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
            }

            var user = currentUserInfo.GetUserInfo();

            SqlParameter[] regionPars = new SqlParameter[]{
                new SqlParameter("@main_office_id", (object)user.Main_Office_ID ?? DBNull.Value)
            };
            // Looks up the region name for the user's main office. The result is empty when the
            // office has no region row, and it is used only as input to the order-number
            // generator.
            DataTable regionTable = pc.ExecuteDataTable(@" select b.name  from [dbo].[Base_Main_Office_Region] a
 left join Base_Dictionary b on a.region_id=b.code and type='REGION'
 where a.main_office_id=@main_office_id", regionPars);
            string regionName = regionTable.Rows.Count > 0 ? regionTable.Rows[0][0].ToString() : "";


            // A new order gets a generated number and starts at round 1.
            if (string.IsNullOrEmpty(order.Order_NO))
            {
                order.Order_NO = snl.Getnumcode("Offer", "SPREM", regionName, "年月日", 4);
                order.Round = 1;
            }
            else
            {
                // Rows are sorted by round descending, so Rows[0] holds the latest round.
                string sql = "select [round],formid,id from proc_order where order_no=@order_no order by round desc ";
                SqlParameter[] pars1 = new SqlParameter[]{
                    new SqlParameter("@order_no",order.Order_NO)
                };
                DataTable d = pc.ExecuteDataTable(sql, pars1);
                if (d.Rows.Count > 0)
                {
                    // The incoming round is kept only when it is positive and Status is 0.
                    // Otherwise, with a latest stored round of 2, the order becomes round 3.
                    if (!(order.Round > 0 && order.Status == 0))
                    {
                        order.Round = Convert.ToInt32(d.Rows[0]["round"]) + 1;
                    }
                    // A resubmission resets Status to 1 and Created_Date to now, and clears the
                    // definition id, which is assigned again from the workflow lookup below.
                    order.Status = 1;
                    order.WF_Definition_ID = null;
                    order.Created_Date = DateTime.Now;
                }
                else
                {
                    // A supplied number with no stored rows is replaced by a newly generated one.
                    order.Order_NO = snl.Getnumcode("Offer", "SPREM", regionName, "年月日", 4);
                    order.Round = 1;
                }
            }

            // Becomes true when the lines repeat an existing offer unchanged. In that case the
            // order is saved as already submitted, with an approval-history row instead of a
            // workflow task.
            bool OfferSave = false;


            // Category is tested as a substring of "0001,0002". A matching offer must exist with
            // the same form id, customer and special agreement number.
            if (order.Gross_Margin > 0 && "0001,0002".Contains(order.Category) && OfferService.IQueryable(u => u.FORMID == order.Offer_Form_ID && u.Customer_No == order.Customer_No && u.Special_Agreement_No == order.Special_Agreement_No).AsNoTracking().Any())
            {
                // Every line must have Standard other than "0" and a non-null special discount.
                if (dt.Where(u => u.Standard == "0" || u.Offer_Special_Discount_Off == null).ToList().Count == 0)
                {
                    if (dt.Where(u => u.Offer_Qty != u.Initial_Qty).ToList().Count == 0)
                    {
                        // Quantities must be unchanged, and the line count must equal the offer's
                        // line count.
                        if (OfferDtService.IQueryable(u => u.FORMID == order.Offer_Form_ID).AsNoTracking().ToList().Count == dt.Count)
                        {
                            OfferSave = true;
                        }
                    }
                }
            }

            // temp is the task row queued for the "Order" process at step "Sales". It is stored
            // only when OfferSave is false, but its process name, table name and comments also
            // feed the email notices.
            TASKSEND_TEMP temp = new TASKSEND_TEMP();
            UltimusClass bll = new UltimusClass();
            ProcessNextStep ps = new ProcessNextStep();
            string processname = "Order";
            temp.formid = order.FORMID.ToString();
            temp.taskid = bll.GetStartTaskID(processname);
            temp.processname = processname;
            temp.stepname = "Sales";
            temp.actiontype = "0";
            temp.applicantaccout = Domain + "/" + user.Login_ID;
            temp.applicant = user.User_Name_CN;
            temp.summary = "";
            temp.type = "NewRequest";
            temp.status = 1;
            temp.retrytimes = 0;
            temp.comments = "提交申请";
            temp.tablename = "Proc_Order";
            temp.documentno = "";

            // Collects the routing inputs that Get_WF_Define matches against to choose a workflow
            // definition.
            WF_DefineParam param = new WF_DefineParam();
            param.ProcessName = "0002";
            param.Org1 = org1;
            param.Org2 = org2;
            param.SprType = order.Category;
            SqlParameter[] regionIdPars = new SqlParameter[]{
                new SqlParameter("@main_office_id", (object)user.Main_Office_ID ?? DBNull.Value)
            };
            // A second lookup fetches the raw region_id for routing, whereas the earlier query
            // fetched the region name.
            DataTable regionIdTable = pc.ExecuteDataTable("select region_id from Base_Main_Office_Region where main_office_id=@main_office_id", regionIdPars);
            param.Region = regionIdTable.Rows.Count > 0 ? regionIdTable.Rows[0][0].ToString() : "";
            param.Office = user.Main_Office_ID;
            param.Branch = order.Level_4_Code;
            param.CustomerNo = order.Customer_No;
            param.Sales = user.Login_ID;
            // At most one of OEM_Type, Project_Type and Key_Account is filled, depending on
            // Category. Other categories set none of them.
            if (order.Category == "0001")
            {
                param.OEM_Type = order.Application;
            }
            else if (order.Category == "0002")
            {
                param.Project_Type = order.Application;
            }
            else if (order.Category == "0005")
            {
                param.Key_Account = order.Key_Account_Name;
            }
            // The distinct product-group values across all lines are passed for each of the four
            // levels.
            param.PG0 = dt.Select(u => u.PG0).Distinct().ToList();
            param.PG1 = dt.Select(u => u.PG1).Distinct().ToList();
            param.PG2 = dt.Select(u => u.PG2).Distinct().ToList();
            param.PG3 = dt.Select(u => u.PG3).Distinct().ToList();
            param.Node20 = Is_Special;
            DataTable dtdef = ps.Get_WF_Define(param);
            // When no definition matches, the request is rejected before anything is saved.
            if (dtdef.Rows.Count <= 0)
            {
                message = Enum_Message.order_Message26;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // The first matching row is used. The id is stored on the order and drives the audit
            // record and the next-step lookup.
            int defID = Convert.ToInt32(dtdef.Rows[0]["WF_Definition_ID"] == null ? 0 : dtdef.Rows[0]["WF_Definition_ID"]);
            order.WF_Definition_ID = defID;
            WF_Audit wf = new WF_Audit();
            wf.SaveWfAudit(defID.ToString(), order.FORMID.ToString(), "0", processname);
            DataTable dtnext = ps.Get_NextStep_Define(defID);
            // Builds the variable string from the next-step definition and the order, and it
            // travels with the task row in varstr.
            string str = ps.OrderSetVarStr(temp.stepname, true, dtnext, order);

            temp.varstr = str;

            string result = "ok";

            // Defaults to Insert and switches to Update when a row with this FORMID already
            // exists.
            EMSPR.Common.SaveDataOperation type = SaveDataOperation.Insert;
            if (order != null)
            {
                order.Modified_Date = DateTime.Now;
                order.Modified_By = user.ID;
                var proc_order = OrderService.FindEntityByNoTracking(u => u.FORMID == order.FORMID);
                if (proc_order != null)
                {
                    type = SaveDataOperation.Update;
                }
                order.ProcessName = processname;
                order.Applicant = user.Login_ID;
                order.Incident = 0;
                // A default DateTime means no creation date was sent or set above.
                if (order.Created_Date == new DateTime()) { order.Created_Date = DateTime.Now; }
                order.Created_By = user.ID;
                // Stamps the header's FORMID on every line so the lines are saved under this
                // order.
                dt.ForEach(u =>
                {
                    u.FORMID = order.FORMID;
                });
                // The keys are table names that SaveData uses for each entity or list.
                Dictionary<string, object> htList = new Dictionary<string, object> { };
                htList.Add("Proc_Order", order);
                htList.Add("Proc_Order_DT", dt);
                if (!OfferSave)
                {
                    htList.Add("TASKSEND_TEMP", temp);
                }
                else
                {
                    //提交
                    order.Status = 2;
                    order.Process_End_Date = DateTime.Now;
                    //ultimus表加入审批信息
                    WF_Approval_His ultimuche = new WF_Approval_His();
                    // Records the applicant's own submission at step "Sales" as the
                    // approval-history entry.
                    ultimuche.FormID = order.FORMID;
                    ultimuche.ProcessName = processname;
                    ultimuche.StepName = "Sales";
                    ultimuche.Approve_Date = DateTime.Now;
                    ultimuche.Action = "提交申请";
                    ultimuche.ApproveAccount = user.Login_ID;
                    ultimuche.ApproveName = user.User_Name_CN;
                    htList.Add("WF_Approval_His", ultimuche);
                }
                // Only the exact string "ok" counts as success below.
                result = OrderService.SaveData(type, htList, order.FORMID.ToString());
                if (order.Category == "0005" && !string.IsNullOrEmpty(order.Key_Account_Name))
                {
                    // Key-account project registration runs whenever the category and name apply,
                    // before the save result is checked.
                    SaveRegisteredProject(obj.projectInfo.ToString(), obj.projectdtinfo.ToString(), order.FORMID.ToString());
                }
                if (result == "ok")
                {
                    message = Enum_Message.order_Message9;
                    StringBuilder str1 = new StringBuilder();
                    // The nine VBEZ columns are written in a separate UPDATE after SaveData.
                    str1.AppendLine("update  [Proc_Order]");
                    str1.AppendLine("set [VBEZ1] = @VBEZ1, [VBEZ1_Name] = @VBEZ1_Name, [VBEZ1_Ratio] = @VBEZ1_Ratio, [VBEZ2] = @VBEZ2,");
                    str1.AppendLine("    [VBEZ2_Name] = @VBEZ2_Name, [VBEZ2_Ratio] = @VBEZ2_Ratio, [VBEZ3] = @VBEZ3, [VBEZ3_Name] = @VBEZ3_Name,");
                    str1.AppendLine("    [VBEZ3_Ratio] = @VBEZ3_Ratio");
                    str1.AppendLine("where   [FORMID] = @Formid;");
                    SqlParameter[] pars = new SqlParameter[]{
                        new SqlParameter("@VBEZ1",order.VBEZ1),
                        new SqlParameter("@VBEZ1_Name",order.VBEZ1_Name),
                        new SqlParameter("@VBEZ1_Ratio",order.VBEZ1_Ratio),
                        new SqlParameter("@VBEZ2",order.VBEZ2),
                        new SqlParameter("@VBEZ2_Name",order.VBEZ2_Name),
                        new SqlParameter("@VBEZ2_Ratio",order.VBEZ2_Ratio),
                        new SqlParameter("@VBEZ3",order.VBEZ3),
                        new SqlParameter("@VBEZ3_Name",order.VBEZ3_Name),
                        new SqlParameter("@VBEZ3_Ratio",order.VBEZ3_Ratio),
                        new SqlParameter("@Formid",order.FORMID)
                    };
                    // Empty strings and null ratios are sent as DBNull, so those columns are
                    // stored as NULL rather than as empty text.
                    if (string.IsNullOrEmpty(order.VBEZ1))
                    {
                        pars[0].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ1_Name))
                    {
                        pars[1].Value = DBNull.Value;
                    }
                    if (order.VBEZ1_Ratio == null)
                    {
                        pars[2].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ2))
                    {
                        pars[3].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ2_Name))
                    {
                        pars[4].Value = DBNull.Value;
                    }
                    if (order.VBEZ2_Ratio == null)
                    {
                        pars[5].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ3))
                    {
                        pars[6].Value = DBNull.Value;
                    }
                    if (string.IsNullOrEmpty(order.VBEZ3_Name))
                    {
                        pars[7].Value = DBNull.Value;
                    }
                    if (order.VBEZ3_Ratio == null)
                    {
                        pars[8].Value = DBNull.Value;
                    }
                    pc.ExecuteNonQuery(str1.ToString(), pars);

                    LogHelper.WriteLog("Post_SubmitOrder VCBCheck:" + DO_VCB + " and Call Start Time::" + DateTime.Now.ToString() + " and FormID:" + order.FORMID.ToString());
                    // VCB order setup runs only when the normalized flag is "true", and its end
                    // time is logged.
                    if (DO_VCB.Equals("true"))
                    {
                        OrderVCBController.InitVCBOrder(order.FORMID.ToString());
                        LogHelper.WriteLog("Post_SubmitOrder Call END Time::" + DateTime.Now.ToString() + " and FormID:" + order.FORMID.ToString());
                    }

                    // Queues a notice under code "00030001", then runs spLocalSendMail for this
                    // order number and round with status 1.
                    emailTemplate.SaveEmailNotice(temp.processname, temp.incident.ToString(), temp.tablename, user.Login_ID, order.FORMID.ToString(), temp.comments, "00030001");
                    SqlParameter[] mailPars = new SqlParameter[]{
                        new SqlParameter("@Order_NO", (object)order.Order_NO ?? DBNull.Value),
                        new SqlParameter("@Round", (object)order.Round ?? DBNull.Value)
                    };
                    pc.ExecuteNonQuery("exec spLocalSendMail @Order_NO=@Order_NO,@Round=@Round,@Status=N'1'", mailPars);
                    if (OfferSave)
                    {
                        // Orders saved through the OfferSave path also get a second notice, under
                        // code "00030011".
                        emailTemplate.SaveEmailNotice(temp.processname, temp.incident.ToString(), temp.tablename, user.Login_ID, order.FORMID.ToString(), temp.comments, "00030011");
                    }
                }
                else
                {
                    // The save did not return "ok", so the VBEZ update, VCB setup and emails are
                    // skipped.
                    message = Enum_Message.order_Message33;
                }
            }
            else
            {
                message = Enum_Message.order_Message10;
            }

            // Success and failure after the save both reach this single return, and the message
            // differs between them.
            return APIResult.ResponseJson(true, message, status, datenew);

        }

        #endregion
    }
}
