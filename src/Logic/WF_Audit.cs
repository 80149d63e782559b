/*
 * Copies a workflow definition row into WF_Instance_Audit as the per-form audit copy that
 * Get_NextStep_Instance later unpivots by formid. The copy keeps the definition's nodes and filter
 * columns. It adds incident, formid, process name, fresh getdate() timestamps and
 * Is_Manual_Changed 0.
 */
using EMSPR.Common;
using EMSPR.Model;
using System;
using System.Linq;
using System.Data.SqlClient;

namespace SPR.WebAPI.Logic
{
    public class WF_Audit
    {
        private PublicClass pc = new PublicClass();

        public bool SaveWfAudit(string wf_definition_id, string formid, string incident, string processname)
        {

            // Delete and insert run as one batch, so an earlier copy for the same form is replaced
            // rather than duplicated. If wf_definition_id matches no definition, the insert adds
            // nothing.
            var delSql = "delete from WF_Instance_Audit where formid=@formid;";
            var sql = @"insert into [WF_Instance_Audit] ([WF_Definition_ID],[Version],[Node1],[Node2],[Node3],[Node4]
,[Node5],[Node6],[Node7],[Node8],[Node9],[Node10],[Node11],[Node12],[Node13],[Node14],[Node15],[Node16],[Node17],[Node18],[Node19]
,[Node20],[SPR_Type],[Org1],[Org2],[Region],[Office],[Branch],[Sold_To],[Special_Agreement_NO],[Sales_Login_ID],[Project_Type],[OEM_Type]
,[Key_Account],[Create_By],[Create_On],[Update_By],[Update_On],[PG0],[PG1],[PG2],[PG3],Incident,FormID,ProcessName,Is_Manual_Changed)
SELECT [WF_Definition_ID]
,[Version],[Node1],[Node2],[Node3],[Node4],[Node5],[Node6],[Node7],[Node8],[Node9],[Node10],[Node11],[Node12],[Node13],[Node14],[Node15]
,[Node16],[Node17],[Node18],[Node19],[Node20],[SPR_Type],[Org1],[Org2],[Region],[Office],[Branch],[Sold_To],[Special_Agreement_NO]
,[Sales_Login_ID],[Project_Type],[OEM_Type],[Key_Account],[Create_By],getdate(),[Update_By],getdate(),[PG0],[PG1],[PG2],[PG3]
,@incident,@formid,@processname,0 FROM  WF_Definition where wf_definition_id=@wf_definition_id";
            var myparam = new SqlParameter[]{
                    new SqlParameter("@formid", formid ?? ""),
                    new SqlParameter("@incident", incident ?? ""),
                    new SqlParameter("@processname", processname ?? ""),
                    new SqlParameter("@wf_definition_id", wf_definition_id ?? "")
            };

            // True when the batch reports any affected rows; null arguments are sent as empty
            // strings.
            if (pc.ExecuteNonQuery(delSql + sql, myparam) > 0)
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
