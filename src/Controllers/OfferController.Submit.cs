/*
 * Validates a submitted offer and its detail lines, then assigns an offer number and round,
 * resolves a workflow definition and stores the offer together with a pending task record. The
 * request carries an offerInfo header and a dtInfo list, and each deserialized copy is checked in
 * turn. Any failed rule returns early through APIResult.ResponseJson with a message from
 * Enum_Message, before anything is written. Once the checks pass, the audit entry is written
 * first. The header, detail rows and task are then saved in one SaveData call, and an email notice
 * is queued only when that call returns "ok".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Http;
using EMSPR.Model;
using EMSPR.Common;
using System.Data.SqlClient;
using Newtonsoft.Json;
using SPR.WebAPI.DOA;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System.Data.Entity;
using SPR.WebAPI.Logic;
using CsvHelper;
using Spire.Xls;

namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {

        [HttpPost]
        public string Post_SubmitOffer(dynamic obj)
        {
            Proc_Offer offer = JsonConvert.DeserializeObject<Proc_Offer>(Convert.ToString(obj.offerInfo));
            List<Proc_Offer_DT> lsofferdt = JsonConvert.DeserializeObject<List<Proc_Offer_DT>>(Convert.ToString(obj.dtInfo));
            // org1, org2 and Is_Special are read from the raw dynamic payload, not from the
            // deserialized Proc_Offer.
            string org1 = Convert.ToString(obj.offerInfo.org1);
            string org2 = Convert.ToString(obj.offerInfo.org2);
            string special = Convert.ToString(obj.offerInfo.Is_Special);

            if (offer.Category== "0002"&& org2== "00010001")
            {
                // Rejects the submission if another offer with a different number already exists
                // for the same project and application, with a status other than 4 or 0.
                if (OfferService.FindEntityByNoTracking(u => u.Project_Id == offer.Project_Id && u.Application == offer.Application&& (u.Status != 4&& u.Status != 0) && u.Offer_NO != offer.Offer_NO) != null)
                {
                    message = Enum_Message.OfferExist;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
            }

            //key account名称和报价客户名称不一致
            if (offer.Category == "0005")
            {
                // For category "0005", CheckKeyAccountOffer must accept the applicant against the
                // key account name, or the offer is refused.
                if (!CheckKeyAccountOffer(offer.Applicant, offer.Key_Account_Name))
                {
                    message = Enum_Message.OfferInRight;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
            }

            //校验Customer是否为空
            if (string.IsNullOrEmpty(offer.Customer_No))
            {
                message = Enum_Message.CustomerNoIsNull;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            //校验Sales Body Assign的值是否为空或0
            if (offer.Sales_BA_Name == null || offer.Sales_BA_Name == (int)0)
            {
                message = Enum_Message.SalesBodyAssIsNull;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            //校验Pg0中是否有MVC多PG
            List <string> MVCPgList=lsofferdt.Select(u => u.PG0).Distinct().ToList();
            // MVC may only stand alone as PG0: distinct values {"MVC"} pass, while {"MVC","X"}
            // give a count of 2 and are rejected.
            if(MVCPgList.Contains("MVC") && MVCPgList.Count> 1)
            {
                message = Enum_Message.OfferMVCnotMorePg;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            //校验报价分公司是否正确, 如不正确，需要填写Branch Violation Reason, offerInfo.Branch_Violation_Reason
            if (BranchCodeVerfic(lsofferdt, offer)==0 && string.IsNullOrEmpty(offer.Branch_Violation_Reason) && org2== "00010001")
            {
                // The detail rows are echoed back in datenew so the caller can show which lines
                // failed the branch check, which only applies when org2 is "00010001" and no
                // violation reason is given.
                datenew = new { dtInfo = lsofferdt };
                message = Enum_Message.OfferbranchisNotMoreStdBranchInfo;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            if (offer.Category == "0001")
            {
                var finalYear = "";
                if (DateTime.Now.Month>9)
                {
                    // Builds a two-year code from the last two digits of each year, switching
                    // after September: in November 2024 this gives "24"+"25" = "2425", and in
                    // March 2024 it gives "23"+"24" = "2324".
                    finalYear = (DateTime.Now.Year%100).ToString()+ ((DateTime.Now.Year % 100) + 1).ToString();
                }
                else
                {
                    finalYear = ((DateTime.Now.Year % 100) -1).ToString() + (DateTime.Now.Year %100).ToString();
                }
                var oemPg = BaseOemBizDetailService.IQueryable(u => u.OEM_NO==offer.Project_Id && u.FYearCode== finalYear).Select(u => u.OEM_PG).AsNoTracking().Distinct().ToList();
                // Collects the detail lines whose PG0 is not among the project's PGs for that year
                // code; if the project has no PGs, every line counts. Any such line makes
                // Branch_Violation_Reason mandatory.
                var lsofferPg = lsofferdt.Where(u => !oemPg.Contains(u.PG0)).ToList();
                if(string.IsNullOrEmpty(offer.Branch_Violation_Reason) && lsofferPg.Any())
                {
                    message = Enum_Message.Offerbranchisno1;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
            }

            //当前登录用户
            var userinfo = currentUserInfo.GetUserInfo();
           
            //获取编码的数据库
            var region = pc.ExecuteScalar(string.Format(" select b.name  from [dbo].[Base_Main_Office_Region] a\r\n left join Base_Dictionary b on a.region_id=b.code and type='REGION'\r\n where a.main_office_id='{0}'", userinfo.Main_Office_ID));
            //offer编号
            if (string.IsNullOrEmpty(offer.Offer_NO))// 如果为空，申请新号Offer_No, 如果有值，不用生成编码，补充报价变更的情况
            {
                // An empty Offer_NO means a brand new offer, so a fresh number is generated from
                // the user's region name and the round starts at 1.
                offer.Offer_NO = snl.Getnumcode("offer", "OFFER", region, "年月日", 4);
                offer.Round = 1;
            }
            else 
            {
                string sql = "select [round],formid,id from proc_offer where offer_no=@offer_no order by round desc ";
                SqlParameter[] parameter = 
                {
                    new SqlParameter("@offer_no",offer.Offer_NO)
               };
                DataTable dt = pc.ExecuteDataTable(sql, parameter);
                if (dt.Rows.Count > 0)
                {
                    // Rows are ordered by round descending, so row 0 holds the latest round. An
                    // offer arriving with Round > 0 and Status 0 keeps its round; otherwise it
                    // moves on, e.g. stored rounds 1 and 2 give round 3.
                    if (!(offer.Round > 0 && offer.Status == 0))
                    {
                        offer.Round = Convert.ToInt32(dt.Rows[0]["round"]) + 1;
                    }
                    // A resubmission resets the status, clears the workflow definition and
                    // restamps the creation date, so it is routed again below.
                    offer.Status = 1;
                    offer.WF_Definition_ID = null;
                    offer.Created_Date = DateTime.Now;
                }
                else
                {
                    // The number was supplied but no stored offer has it, so it is replaced by a
                    // newly generated number.
                    offer.Offer_NO = snl.Getnumcode("offer", "OFFER", region, "年月日", 4);
                    offer.Round = 1;
                }
            }
            //添加待办
            TASKSEND_TEMP tt = new TASKSEND_TEMP();
            UltimusClass uc = new UltimusClass();
            ProcessNextStep pns = new ProcessNextStep();
            string processname = "Offer";
            tt.formid = offer.FORMID.ToString();
            // The task record describes the start step of the "Offer" process and is saved in the
            // same SaveData call as the offer itself.
            tt.taskid = uc.GetStartTaskID(processname);
            tt.processname = processname;
            tt.stepname = "Sales";
            tt.actiontype = "0";
            tt.applicantaccout = Domain+"/"+userinfo.Login_ID;
            tt.applicant = userinfo.User_Name_CN;
            tt.summary = "";
            tt.type = "NewRequest";
            tt.status = 1;
            tt.retrytimes = 0;
            tt.comments = "提交申请";
            tt.tablename = "Proc_Offer";
            tt.documentno = "";
            // Copies offer.Incident before it is set to 0 further down; the email notice uses this
            // copied value.
            tt.incident = offer.Incident;
            //获取定义流程
            WF_DefineParam tmodel = new WF_DefineParam();
            // Parameters for the workflow definition lookup. Only one of OEM_Type, Project_Type or
            // Key_Account is filled, chosen by category.
            tmodel.ProcessName = "0001";
            tmodel.Org1 = org1;
            tmodel.Org2 = org2;
            tmodel.SprType = offer.Category;
            tmodel.Region = pc.ExecuteScalar("select region_id from Base_Main_Office_Region where main_office_id='" + userinfo.Main_Office_ID + "'");
            tmodel.Office = userinfo.Main_Office_ID;
            tmodel.Branch = offer.Level_4_Code;
            tmodel.CustomerNo = offer.Customer_No;
            tmodel.Sales = userinfo.Login_ID;
            if (offer.Category == "0001") {
                tmodel.OEM_Type = offer.Application;
            }else if(offer.Category== "0002")
            {
                tmodel.Project_Type = offer.Application;
            }
            else if (offer.Category == "0005")
            {
                tmodel.Key_Account = offer.Key_Account_Name;
            }
            // The distinct PG values at every level of the detail lines are passed so the
            // definition can be matched on product groups.
            tmodel.PG0 = lsofferdt.Select(u => u.PG0).Distinct().ToList();
            tmodel.PG1 = lsofferdt.Select(u => u.PG1).Distinct().ToList();
            tmodel.PG2 = lsofferdt.Select(u => u.PG2).Distinct().ToList();
            tmodel.PG3 = lsofferdt.Select(u => u.PG3).Distinct().ToList();
            tmodel.Node20 = special;

            DataTable dtDefinition = pns.Get_WF_Define(tmodel);
            // Without a matching definition the offer cannot be routed, so the method returns
            // before anything is stored.
            if (dtDefinition.Rows.Count <= 0)
            {
                message = Enum_Message.CanTFindDefine;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // Takes the definition ID from the first matching row only.
            int wfDefinitionid = Convert.ToInt32(dtDefinition.Rows[0]["WF_Definition_ID"] == null ? 0 : dtDefinition.Rows[0]["WF_Definition_ID"]);
            offer.WF_Definition_ID = wfDefinitionid;
            //先保存WF_Audit
            WF_Audit wf_audit = new WF_Audit();
            // The audit entry is written here, on its own and before the main SaveData call.
            wf_audit.SaveWfAudit(wfDefinitionid.ToString(), offer.FORMID.ToString(), "0", processname);
            //带办人
            DataTable dtNextStep = pns.Get_NextStep_Define(wfDefinitionid);

            // The task's variable string is built from the next-step definition and the offer, so
            // it must follow the definition lookup above.
            string varstr = pns.OfferSetVarStr(tt.stepname, true, dtNextStep, offer);
            tt.varstr = varstr;
            //保存
            SaveDataOperation db = 0;
            if (offer != null)
            {
                offer.Modified_Date = DateTime.Now;
                offer.Modified_By = userinfo.ID;
                if (OfferService.FindEntityByNoTracking(u => u.FORMID == offer.FORMID) != null)
                {
                    db = SaveDataOperation.Update;
                }
                offer.ProcessName = processname;
                offer.Applicant = userinfo.Login_ID;
                offer.Incident = 0;
                if (offer.Created_Date== DateTime.MinValue)
                {
                    offer.Created_Date = DateTime.Now;
                }
                offer.Created_By = userinfo.ID;
                // Detail lines are stamped with the header's FORMID so they are stored under this
                // offer.
                lsofferdt.ForEach(u => { u.FORMID = offer.FORMID; });
                Dictionary<string, object> Dic = new Dictionary<string, object>();
                // Valid_Date is cleared on every submission.
                offer.Valid_Date = null;
                Dic.Add("Proc_Offer", offer);
                Dic.Add("Proc_Offer_DT", lsofferdt);
                Dic.Add("TASKSEND_TEMP", tt);
                // SaveData receives the entities keyed by table name. Only the exact reply "ok"
                // counts as success and triggers the email notice.
                if (OfferService.SaveData(db, Dic,offer.FORMID.ToString( )) == "ok")
                {
                    message = Enum_Message.Submitsuccessfully;
                    //邮件通知
                    emailTemplate.SaveEmailNotice(tt.processname, tt.incident.ToString(), tt.tablename, userinfo.Login_ID, offer.FORMID.ToString(), tt.comments, "00020001");
                }
                else
                {
                    message = Enum_Message.Submitfailure;
                }
            }
            else
            {
                message = Enum_Message.OfferInRight;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
