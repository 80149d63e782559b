/*
 * Web API endpoints for the approval workflow. They read a form's audit row and its DG approver
 * chain, find the current step of an Ultimus process incident or of an external order, save the
 * node assignments of a WF_Instance_Audit row, read approval histories, and queue an email through
 * emailTemplate. Apart from the save and the email, each action is a parameterized read whose
 * table is wrapped as DataSetJson<BaseDataNew<DataTable>>. WorkFlowEntity and EmailEntity are the
 * request bodies of the two POST actions. Results go out through the inherited message, status and
 * datenew fields.
 */
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public class ProcessInfoController : BaseApiController
    {
        #region WORKFLOW审批

        [HttpGet]
        public string Get_WorkFlow(string formid)
        {
            // The left join adds the category code from Base_Dictionary by matching process name;
            // an audit row with no match still comes back, with WF_Category null.
            string sql = @"select b.Code WF_Category,a.* from [WF_Instance_Audit] a
left join Base_Dictionary b on a.processName=b.name and type='WF_CATEGORY'
where formid=@formid";

            SqlParameter[] sp = new SqlParameter[]
        {
                new SqlParameter("@formid", formid)
        };
            DataTable data = pc.ExecuteDataTable(sql, sp);

            datenew = new DataSetJson<BaseDataNew<DataTable>>(
               new BaseDataNew<DataTable>(data));
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion

        #region WORKFLOW审批 DG

        [HttpGet]
        public string Get_DGWorkFlow(string formid)
        {
            // Builds a fixed two-node chain per form: node 1 from Office_Approver, node 2 from
            // RBD. The left joins keep each node row even when the login has no profile, leaving
            // the user columns null. The formid filter is applied after the union, and rows are
            // ordered by node number.
            string sql = @" select * from (
 select 1 Num,N'办事处审批人' Node_Name,b.ID,b.Login_ID,b.User_Name_EN,b.User_Name_CN,formid from Proc_DG_Project_Registry a
 left join Auth_Internal_User_Profile b on a.Office_Approver=b.login_id
 union all 
 select 2 Num,N'区域业务拓展经理' Node_Name,b.ID,b.Login_ID,b.User_Name_EN,b.User_Name_CN,formid from Proc_DG_Project_Registry a
 left join Auth_Internal_User_Profile b on a.RBD=b.login_id
 ) a  where formid=@formid order by formid,num ";

            SqlParameter[] sp = new SqlParameter[]
        {
                new SqlParameter("@formid", formid)
        };
            DataTable data = pc.ExecuteDataTable(sql, sp);

            datenew = new DataSetJson<BaseDataNew<DataTable>>(
               new BaseDataNew<DataTable>(data));
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion

        #region 获取步骤信息

        [HttpGet]
        public string Get_ProcessActiveStep(string processName, int incident)
        {

            // Takes a task that is active (status=1) or at the Finish step; with no ORDER BY,
            // which label comes back is not fixed when several rows match.
            string sql = "select STEPLABEL from UltimusDB.dbo.TASKS where PROCESSNAME=@ProcessName and INCIDENT=@incident and (status=1 or steplabel='Finish') ";

            SqlParameter[] sp = new SqlParameter[] {
                    new SqlParameter("@ProcessName",processName),
                    new SqlParameter("@incident",incident),
                };
            // The result is trimmed because step labels can carry trailing padding.
            string dtScalar = pc.ExecuteScalar(sql, sp);
            datenew = new ValueJson<string>(dtScalar.TrimEnd());
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_ProcessActiveStep4External(string formid)
        {

            // An order row with status 1 for the form reports the step as "Sales".
            string sql = "select 'Sales' as STEPLABEL from proc_order where formid=@Formid and status=1 ";

            SqlParameter[] sp = new SqlParameter[] {
                    new SqlParameter("@Formid",formid),
                };
            string dtScalar = pc.ExecuteScalar(sql, sp);
            // No active order row means the form is reported as "Finish".
            if (string.IsNullOrEmpty(dtScalar))
            {
                dtScalar = "Finish";
            }
            datenew = new ValueJson<string>(dtScalar.TrimEnd());
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion 获取步骤信息

        #region 保存workflow

        [HttpPost]
        public string Post_SaveWorkFlow(WorkFlowEntity workFlowEntity)
        {
            // The SET list is built from every public WorkFlowEntity property, so the property
            // names must equal the WF_Instance_Audit column names.
            PropertyInfo[] p = typeof(WorkFlowEntity).GetProperties();

            // A request without an ID is rejected before any database work.
            if (workFlowEntity.ID == 0)
            {
                message = Enum_Message.Error_nofound;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            List<SqlParameter> paras = new List<SqlParameter>();

            Auth_User user = currentUserInfo.GetAuthUser();

            // Every save stamps update_on with the database time and update_by with the current
            // user's ID.
            var Original_FormSql = " update [WF_Instance_Audit] set update_on=getdate(),update_by='" + user.ID + "' ";
            var FormSql = "";

            foreach (PropertyInfo item in p)
            {
                // ID is kept out of the SET list and used only in the WHERE clause.
                if (item.Name == "ID") continue;
                // With Node1..Node20, this yields ",Node1= @Node1 ,Node2= @Node2 …" through
                // Node20, so all twenty columns are written on every save.
                FormSql += "," + item.Name + "= @" + item.Name + " ";

                // Null values become DBNull, so any node the client omits is cleared to NULL
                // rather than left unchanged.
                paras.Add(new SqlParameter("@" + item.Name, item.GetValue(workFlowEntity, null) ?? DBNull.Value));

            }
            var FormSqlWhere = " where ID= @ID";
            paras.Add(new SqlParameter("@ID", workFlowEntity.ID));
            int rows = pc.ExecuteNonQuery(Original_FormSql + FormSql + FormSqlWhere, paras.ToArray());
            // Zero affected rows (no audit row with that ID) reports Error_Add.
            if (rows > 0)
                message = Enum_Message.Success_Add;
            else
                message = Enum_Message.Error_Add;

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Body for Post_SaveWorkFlow; adding a property here adds a column to the UPDATE
        /// statement.
        /// </summary>
        public class WorkFlowEntity
        {
            /// <summary>
            /// ID
            /// </summary>		
            public int ID { get; set; }
            /// <summary>
            /// Node1
            /// </summary>		
            public string Node1 { get; set; }
            /// <summary>
            /// Node2
            /// </summary>		
            public string Node2 { get; set; }
            /// <summary>
            /// Node3
            /// </summary>		
            public string Node3 { get; set; }
            /// <summary>
            /// Node4
            /// </summary>		
            public string Node4 { get; set; }
            /// <summary>
            /// Node5
            /// </summary>		
            public string Node5 { get; set; }
            /// <summary>
            /// Node6
            /// </summary>		
            public string Node6 { get; set; }
            /// <summary>
            /// Node7
            /// </summary>		
            public string Node7 { get; set; }
            /// <summary>
            /// Node8
            /// </summary>		
            public string Node8 { get; set; }
            /// <summary>
            /// Node9
            /// </summary>		
            public string Node9 { get; set; }
            /// <summary>
            /// Node10
            /// </summary>		
            public string Node10 { get; set; }
            /// <summary>
            /// Node11
            /// </summary>		
            public string Node11 { get; set; }
            /// <summary>
            /// Node12
            /// </summary>		
            public string Node12 { get; set; }
            /// <summary>
            /// Node13
            /// </summary>		
            public string Node13 { get; set; }
            /// <summary>
            /// Node14
            /// </summary>		
            public string Node14 { get; set; }
            /// <summary>
            /// Node15
            /// </summary>		
            public string Node15 { get; set; }
            /// <summary>
            /// Node16
            /// </summary>		
            public string Node16 { get; set; }
            /// <summary>
            /// Node17
            /// </summary>		
            public string Node17 { get; set; }
            /// <summary>
            /// Node18
            /// </summary>		
            public string Node18 { get; set; }
            /// <summary>
            /// Node19
            /// </summary>		
            public string Node19 { get; set; }
            /// <summary>
            /// Node20
            /// </summary>		
            public string Node20 { get; set; }
        }
        #endregion 保存workflow

        #region GET审批历史

        [HttpGet]
        public string Get_ApprovalHistory(string processName, int incident, string orderNo)
        {

            // Rows are matched by process name and order number and returned oldest approval
            // first; the result goes through ResponseJsonDatetime.
            string sql = @" select  * from V_ApprovalHis where processName=@processName and orderNo=@orderNo order by Approve_Date ";

            SqlParameter[] sp = new SqlParameter[] {
                    new SqlParameter("@processName",processName),
                    new SqlParameter("@orderNo",orderNo),
                };
            DataTable data = pc.ExecuteDataTable(sql, sp);

            datenew = new DataSetJson<BaseDataNew<DataTable>>(
               new BaseDataNew<DataTable>(data));
            return APIResult.ResponseJsonDatetime(true, message, status, datenew);
        }

        #endregion GET审批历史


        #region Get DG 审批历史

        [HttpGet]
        public string Get_DGApprovalHistory(string processName, int incident)
        {
            // Matches history rows by process name and incident, returned in id order.
            string sql = "select  * from [WF_Approval_His] where processName=@processName and incident=@incident order by id";

            SqlParameter[] sp = new SqlParameter[] {
                    new SqlParameter("@processName",processName),
                    new SqlParameter("@incident",incident),
                };
            DataTable data = pc.ExecuteDataTable(sql, sp);

            datenew = new DataSetJson<BaseDataNew<DataTable>>(
               new BaseDataNew<DataTable>(data));
            return APIResult.ResponseJsonDatetime(true, message, status, datenew);
        }

        #endregion

        #region 发送Email
        /// <summary>
        /// 发送Email
        /// </summary>
        [HttpPost]
        public string Post_EmailSend(EmailEntity emailEntity)
        {
            bool result;

            // The entity fields are passed positionally, with "0" fixed as the second argument; a
            // true return reports Success_Add.
            result = emailTemplate.EmailNoticeTable(emailEntity.FunctionName, "0", emailEntity.tableName, emailEntity.sendToUser, emailEntity.formid,
                emailEntity.message, emailEntity.subject, emailEntity.mailBody);
            if (result)
                message = Enum_Message.Success_Add;
            else
                message = Enum_Message.Error_Add;

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Body for Post_EmailSend; each property maps one to one onto an EmailNoticeTable
        /// argument.
        /// </summary>
        public class EmailEntity
        {
            /// <summary>
            /// FunctionName
            /// </summary>		
            public string FunctionName { get; set; }
            /// <summary>
            /// tableName
            /// </summary>		
            public string tableName { get; set; }
            /// <summary>
            /// sendToUser
            /// </summary>		
            public string sendToUser { get; set; }
            /// <summary>
            /// formid
            /// </summary>		
            public string formid { get; set; }
            /// <summary>
            /// message
            /// </summary>		
            public string message { get; set; }
            /// <summary>
            /// subject
            /// </summary>		
            public string subject { get; set; }
            /// <summary>
            /// mailBody
            /// </summary>		
            public string mailBody { get; set; }
        }
        #endregion
    }
}
