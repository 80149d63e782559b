/*
 * Exposes three project-registry endpoints: deleting a registered project, fetching one project's
 * detail, and listing the current user's projects with optional filters. Deletion runs inside a
 * transaction scope: it resets the matching temp record, stores an email notice, and deletes the
 * registry row, and all three commit together or not at all. Detail lookups choose their key from
 * whichever parameter is present, and only the form-id path adds offer and order totals. Each
 * endpoint writes its result into the shared message and datenew fields, which
 * APIResult.ResponseJson serializes with status.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using System.Web.Http;
namespace SPR.WebAPI.Controllers
{
    /// <summary>
    ///  项目注册
    /// </summary>
    public partial class ProjectRegistryController : BaseApiController
    {
        #region----删除项目 项目注册模块
        [HttpGet]
        public string Get_RegisteredProject_Delete(string Formid)
        {
            // ReadCommitted isolation with a one-minute timeout; the temp update, notice insert
            // and delete below all enlist in this ambient scope.
            TransactionOptions options = new TransactionOptions();
            options.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            options.Timeout = new TimeSpan(0, 1, 0);
            using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, options))
            {
                try
                {
                    // A malformed Formid makes the Guid constructor throw; the catch sets Err_Save
                    // and the scope is never completed, so nothing is written.
                    Guid guid = new Guid(Formid);
                    Proc_Project_Registry project = ProcProjectRegistryService.IQueryable(u => u.FORMID == guid).AsNoTracking().FirstOrDefault();
                    // The temp record is matched through the registry row's source number, not
                    // through the form id.
                    Proc_Project_Registry_Temp temp = ProcProjectRegistryTempService.IQueryable(u => u.Project_Source_Number == project.Project_Source_NO).AsNoTracking().FirstOrDefault();
                    if (temp != null)
                    {
                        // The temp record's status is set to "1" and saved within the same scope,
                        // so a later rollback also undoes it.
                        temp.Project_Status = "1";
                        ProcProjectRegistryTempService.Update(temp);
                        //邮件提醒
                        COM_EmailNotice emailNotice = new COM_EmailNotice();
                        // The notice is stored as a row rather than sent here; IsSend and
                        // RetryCount start at "0" and 0.
                        emailNotice.ProcessName = "ProjectRegistration";
                        emailNotice.Incident = "0";
                        emailNotice.TableName = "Proc_Project_Registry";
                        emailNotice.IsSend = "0";
                        emailNotice.Message = "拒绝认领";
                        emailNotice.FORMID = Formid;
                        emailNotice.RetryCount = 0;
                        #region---获取email消息
                        // Source numbers beginning with "DI" notify the city's OM and the temp
                        // record's sales email; every other source notifies "lpadmin".
                        if (project.Project_Source_NO.StartsWith("DI"))
                        {
                            //om邮箱 销售邮箱  获取销售邮箱
                            var cityom = CityOmService.IQueryable(u => u.City_Code == project.City_Code).AsNoTracking().FirstOrDefault();
                            // The profile lookup is skipped when the city has no OM mapping.
                            var omemail = cityom == null ? null : AuthInternalUserProfileService.IQueryable(u => u.Login_ID == cityom.OM).AsNoTracking().FirstOrDefault();
                            emailNotice.Mail_Subject = "删除通知";
                            emailNotice.Mail_Body = $"您好 <br/> LPSPR 项目注册模块中有如下渠道管理模块推送项目已被删除：<br/> {project.Project_Source_NO}|{project.Project_Name_CN}<br/> LPSPR 团队";
                            var omemail1 = omemail == null ? "" : omemail.Email;
                            // A comma-joined recipient list; with no OM email found the first
                            // entry is empty, so only the sales email follows a leading comma.
                            emailNotice.RemindUserCode = omemail1 + "," + temp.Tip_Sales_Email;
                        }
                        else
                        {
                            emailNotice.Mail_Subject = "删除通知";
                            emailNotice.Mail_Body = $"您好 <br/> LPSPR 项目注册模块中有如下渠道管理模块推送项目已被删除：<br/> {project.Project_Source_NO}|{project.Project_Name_CN}<br/> LPSPR 团队";
                            emailNotice.RemindUserCode = "lpadmin";
                        }
                        EmailNoticeService.Insert(emailNotice);
                        #endregion-----------
                    }                 
                    // Delete returns a row count; zero, when nothing matched, still counts as
                    // success and lets the scope complete.
                    var num = ProcProjectRegistryService.Delete(u => u.FORMID == guid);                  
                    if (num < 0)
                    {
                        this.message = Enum_Message.Err_Save;
                    }
                    else
                    {
                        // Only here do the changes commit; any other exit disposes the scope and
                        // rolls back the temp update and notice insert.
                        ts.Complete();
                    }
                    // The count is returned to the caller even when the save was flagged as
                    // failed.
                    this.datenew = new { Num = num };
                }
                catch (Exception err)
                {
                    // After logging, the scope stays incomplete, so every change made above is
                    // rolled back.
                    LogHelper.WriteLog("UserSave:" + DateTime.Now.ToString() + "保存错误" + err.ToString() + "错误源：" + err.Source + "堆栈信息：" + err.StackTrace);
                    this.message = Enum_Message.Err_Save;
                }
                finally
                {
                    ts.Dispose();
                }
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
        /// <summary>
        /// 项目注册 详细
        /// </summary>
        [HttpGet]
        public string Get_RegisteredProjectDetail(string Formid = "", string projectName = "", int Project_Id = 0)
        {
            // Lookup priority is Formid, then projectName, then Project_Id; only the Formid branch
            // computes amounts.
            if (!string.IsNullOrEmpty(Formid))
            {
                Guid guid = new Guid(Formid);
                var dataInfo = VProjectRegistryService.IQueryable(u => u.FORMID == guid);
                var dataDetail = ProjectRegistryDtService.IQueryable(u => u.FORMID == guid).OrderByDescending(u => u.Created_Date);
                // Each query keeps one row per offer or order number, the highest round (rn=1),
                // limited to the listed statuses and category 0002 and to this project number.
                var PNNO_no = dataInfo.FirstOrDefault().Project_NO.ToString();
                //offer金额
                DataTable ds = pc.ExecuteDataTable($@"with t as (
select row_number() over (partition by offer_no order by round desc) rn,Total_Net_Price Offer_Price,Project_Id  from proc_offer 
where project_id is not null and Status in ('2','7') and Category ='0002'
)
select * from t where rn=1 and Project_Id='{PNNO_no}'");
                //order金额
                DataTable ds1 = pc.ExecuteDataTable($@"with t as (
select row_number() over (partition by order_no order by round desc) rn,Total_Net_Price Order_Price,Project_Id  from proc_order 
where project_id is not null and Status = '2' and Category ='0002' and Offer_Form_ID is not null
)
select * from t where rn=1 and Project_Id='{PNNO_no}'");
                // Sum over an empty table yields DBNull, which stringifies to "", so the total
                // falls back to "0"; for example, latest offers 100 and 50 with one order of 30
                // give differentAmt 120.
                var totaloffer = ds.Compute("Sum(Offer_Price)", "true").ToString() == "" ? "0" : ds.Compute("Sum(Offer_Price)", "true").ToString();
                var totalorder = ds1.Compute("Sum(Order_Price)", "true").ToString() == "" ? "0" : ds1.Compute("Sum(Order_Price)", "true").ToString();
                var sumc = Convert.ToDecimal(totaloffer) - Convert.ToDecimal(totalorder);
                // dataDetail lists the form's detail rows newest first by Created_Date.
                this.datenew = new { dataInfo = dataInfo.ToList(), dataDetail = dataDetail.ToList(), totalOffer = totaloffer, toalOrder = totalorder, differentAmt = sumc };
            }
            else if (!string.IsNullOrEmpty(projectName))
            {
                var dataInfo = VProjectRegistryService.IQueryable(u => u.Project_Name_CN == projectName);
                // The detail rows come from the first view row's FORMID, so when several projects
                // share a name, all of them are listed but only the first one's details are
                // returned.
                var dataDetail1 = ProjectRegistryDtService.IQueryable(u => u.FORMID == dataInfo.FirstOrDefault().FORMID).OrderByDescending(u => u.Created_Date);
                this.datenew = new { dataInfo = dataInfo.ToList(), dataDetail1 = dataDetail1.ToList() };
            }
            else if (Project_Id != 0)
            {
                // Same as the name branch, keyed by project number.
                var dataInfo = VProjectRegistryService.IQueryable(u => u.Project_NO == Project_Id);
                var dataDetail1 = ProjectRegistryDtService.IQueryable(u => u.FORMID == dataInfo.FirstOrDefault().FORMID).OrderByDescending(u => u.Created_Date);
                this.datenew = new { dataInfo = dataInfo.ToList(), dataDetail1 = dataDetail1.ToList() };
            }
            else
            {
                // With no key given, only the message is set and datenew is not assigned here.
                this.message = Enum_Message.Age_Data;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 渠道。。。GetProjectData
        /// </summary>
        [HttpPost]
        public string Post_GetProjectData(dynamic obj)
        {
            // The list is limited to projects whose Created_By is the logged-in user's ID.
            Auth_User userInfo = currentUserInfo.GetAuthUser();
            var dataInfo = VProjectRegistryService.IQueryable(u => u.Created_By == userInfo.ID);
            string Project_Name_CN = obj.Project_Name_CN;
            string Org1 = obj.Org1;
            string Org2 = obj.Org2;
            int recordNo = obj.recordNo;
            if (!string.IsNullOrEmpty(Project_Name_CN))
            {
                dataInfo = dataInfo.Where(u => u.Project_Name_CN.Contains(Project_Name_CN));
            }
            if (!string.IsNullOrEmpty(Org1))
            {
                // Rows with an empty Org1 are kept alongside matches, so the filter never hides
                // unassigned projects; Org2 below behaves the same way.
                dataInfo = dataInfo.Where(u => u.Org1.Contains(Org1) || string.IsNullOrEmpty(u.Org1));
            }
            if (!string.IsNullOrEmpty(Org2))
            {
                dataInfo = dataInfo.Where(u => u.Org2.Contains(Org2) || string.IsNullOrEmpty(u.Org2));
            }
            // A recordNo of 0 means no limit; otherwise Take applies without an explicit ordering.
            if (recordNo != 0)
            {
                dataInfo = dataInfo.Take(recordNo);
            }
            datenew = new { dataInfo = dataInfo.ToList() };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
