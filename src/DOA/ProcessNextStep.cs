/*
 * Chooses the approval workflow definition that fits a request and works out the next approval
 * step from it. Get_WF_Define filters WF_Definition rows by a WF_DefineParam. Get_NextStep_Define
 * and Get_NextStep_Instance turn a definition, or a form's saved audit copy of it, into one row
 * per non-empty node. OfferSetVarStr and OrderSetVarStr walk those rows in the order returned;
 * each row's value is JSON holding Node_Name and Users. They copy the approvers onto the offer or
 * order and build a delimited string naming the next step and each node's approvers.
 * CheckBDMApprove3VT8 answers a separate yes/no question about a form.
 */
using EMSPR.Common;
using EMSPR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace SPR.WebAPI.DOA
{
    /// <summary>
    /// Filter values for Get_WF_Define. CustomerNo, SprType, Sales, Project_Type, OEM_Type and
    /// Key_Account add a condition only when non-empty. PG0, PG1 and PG2 must be non-null lists,
    /// because their Count is read directly.
    /// </summary>
    public class WF_DefineParam
    {
        public string Org1 { get; set; }
        public string Org2 { get; set; }
        public string Region { get; set; }
        public string Office { get; set; }
        public string Branch { get; set; }
        public string ProcessName { get; set; }
        public string SprType { get; set; }
        public string CustomerNo { get; set; }
        public List<string> PG0 { get; set; }
        public List<string> PG1 { get; set; }
        public List<string> PG2 { get; set; }
        public List<string> PG3 { get; set; }
        public string Sales { get; set; }
        public string Project_Type { get; set; }
        public string OEM_Type { get; set; }
        public string Key_Account { get; set; }
        public string Special_Agreement_NO { get; set; }
        public string Node20 { get; set; }
    }



    public class ProcessNextStep
    {
        public PublicClass pc = new PublicClass();
        GetCurrentUserInfo currentUserInfo = new GetCurrentUserInfo();

        /// <summary>
        /// Returns the valid definitions of one workflow category that match the request. It tries
        /// rows with WF_Type '2' first and falls back to any type. A non-empty Key_Account replaces
        /// that result with a narrower lookup by category, org and key account.
        /// </summary>
        public DataTable Get_WF_Define(WF_DefineParam stepParam)
        {
            List<SqlParameter> para = new List<SqlParameter>();
            StringBuilder otherStr = new StringBuilder();
            // Region, office and branch match when the row's column contains the value or is
            // blank, so a blank column in a definition acts as a wildcard.
            string sql = string.Format(@"  select * from [dbo].[WF_Definition] where is_valid='1' and wf_category=@wf_category and org1 like @org1  and org2 like @org2 and (region like @region or isnull(region,'')='' ) and (office like @office or isnull(office,'')='') and (branch like @branch or isnull(branch,'')='')  ");
            string sql1 = string.Format(@"  select * from [dbo].[WF_Definition] where is_valid='1' and wf_category=@wf_category and  WF_Type='2' and org1 like @org1 and org2 like @org2 and (region like @region or isnull(region,'')='' ) and (office like @office or isnull(office,'')='') and (branch like @branch or isnull(branch,'')='')   ");
            string sql2 = string.Format(@" select * from [dbo].[WF_Definition] where is_valid = '1' and wf_category = @wf_category and org1 like @org1  and org2 like @org2 ");

            para.Add(new SqlParameter("@wf_category", stepParam.ProcessName));
            // Each value is wrapped in % for a contains match. A null or empty value gives '%%',
            // which matches any non-null column; for example, Org1 'AB' matches an org1 of 'XABY'.
            para.Add(new SqlParameter("@org1", "%" + stepParam.Org1 + "%"));
            para.Add(new SqlParameter("@org2", "%" + stepParam.Org2 + "%"));
            para.Add(new SqlParameter("@region", "%" + stepParam.Region + "%"));
            para.Add(new SqlParameter("@office", "%" + stepParam.Office + "%"));
            para.Add(new SqlParameter("@branch", "%" + stepParam.Branch + "%"));


            // Optional filters are appended only when a value is given, and each one still accepts
            // definitions whose column is blank.
            if (!string.IsNullOrEmpty(stepParam.CustomerNo))
            {
                otherStr.Append(" and (Sold_To like @Sold_To or isnull(Sold_To,'')='') ");
                para.Add(new SqlParameter("@Sold_To", "%" + stepParam.CustomerNo + "%"));
            }

            if (!string.IsNullOrEmpty(stepParam.SprType))
            {
                otherStr.Append(" and (spr_type like @spr_type or isnull(spr_type,'')='') ");
                para.Add(new SqlParameter("@spr_type", "%" + stepParam.SprType + "%"));
            }

            if (!string.IsNullOrEmpty(stepParam.Sales))
            {
                otherStr.Append(" and (Sales_Login_ID like @Sales_Login_ID or isnull(Sales_Login_ID,'')='' ) ");
                para.Add(new SqlParameter("@Sales_Login_ID", "%" + stepParam.Sales + "%"));
            }
            if (!string.IsNullOrEmpty(stepParam.Project_Type))
            {
                otherStr.Append(" and (Project_Type like @Project_Type or isnull(Project_Type,'')='' ) ");
                para.Add(new SqlParameter("@Project_Type", "%" + stepParam.Project_Type + "%"));
            }
            if (!string.IsNullOrEmpty(stepParam.OEM_Type))
            {
                otherStr.Append(" and (OEM_Type like @OEM_Type or isnull(OEM_Type,'')='' ) ");
                para.Add(new SqlParameter("@OEM_Type", "%" + stepParam.OEM_Type + "%"));
            }
            // Node20 is always constrained. A request Node20 of '2' selects definitions with
            // Node20 '1', and any other value, null included, selects Node20 '0'.
            if (!string.IsNullOrEmpty(stepParam.Node20) && stepParam.Node20 == "2")
            {
                otherStr.Append(" and cast(Node20 as nvarchar(max)) = '1' ");
            }
            else
            {
                otherStr.Append(" and cast(Node20 as nvarchar(max)) = '0' ");
            }

            // Every listed product group must be found in the row's column, or the column must
            // equal 'All'. For example, PG0 ['X','Y'] adds two ANDed tests using @pg0_0 and
            // @pg0_1, and an empty list adds nothing.
            if (stepParam.PG0.Count > 0)
            {
                for (int i = 0; i < stepParam.PG0.Count; i++)
                {
                    otherStr.Append(" and (PG0 like  @pg0_" + i + "  or pg0='All') ");
                    para.Add(new SqlParameter("@pg0_" + i, "%" + stepParam.PG0[i] + "%"));
                }
            }
            if (stepParam.PG1.Count > 0)
            {
                for (int i = 0; i < stepParam.PG1.Count; i++)
                {
                    otherStr.Append(" and (PG1 like @pg1_" + i + " or pg1='All' ) ");
                    para.Add(new SqlParameter("@pg1_" + i, "%" + stepParam.PG1[i] + "%"));
                }
            }
            if (stepParam.PG2.Count > 0)
            {
                for (int i = 0; i < stepParam.PG2.Count; i++)
                {
                    otherStr.Append(" and (PG2 like @pg2_" + i + " or PG2='All') ");
                    para.Add(new SqlParameter("@pg2_" + i, "%" + stepParam.PG2[i] + "%"));
                }
            }

            // The WF_Type '2' query runs first. Only when it returns null or no rows is the same
            // filter run without the WF_Type test.
            DataTable dt = pc.ExecuteDataTable(sql1 + otherStr, para.ToArray());
            if (dt == null || dt.Rows.Count <= 0)
            {
                dt = pc.ExecuteDataTable(sql + otherStr, para.ToArray());
            }
            // When Key_Account is set, the earlier result is discarded. This query filters only by
            // category, org1, org2 and key_account; region, office, branch, Node20 and the
            // optional filters play no part.
            if (!string.IsNullOrEmpty(stepParam.Key_Account))
            {
                para.Add(new SqlParameter("@key_account", "%" + stepParam.Key_Account + "%"));
                dt = pc.ExecuteDataTable(sql2 + " and (key_account like @key_account)", para.ToArray());
            }
            return dt;

        }

        /// <summary>
        /// Unpivots columns node1 to node11 of one definition into rows (WF_Definition_id, filed,
        /// value) and drops nodes whose value is empty; UNPIVOT itself drops NULL values.
        /// </summary>
        public DataTable Get_NextStep_Define(int wf_defineid)
        {
            string sql = string.Format(@"select * from (
 select WF_Definition_id,filed,value 
  from
  (select WF_Definition_id,node1,node2,node3,node4,node5,node6,node7,node8,node9,node10,node11  
  from WF_Definition where WF_Definition_id={0})  p
  UNPIVOT (value FOR filed IN (node1,node2,node3,node4,node5,node6,node7,node8,node9,node10,node11)) AS unpvt
) as a where cast(value as nvarchar(max))!=''", wf_defineid);
            return pc.ExecuteDataTable(sql);
        }


        /// <summary>
        /// Same unpivot as Get_NextStep_Define, but over the per-form copy in WF_Instance_Audit
        /// that SaveWfAudit writes; a null formid is sent as an empty string.
        /// </summary>
        public DataTable Get_NextStep_Instance(string formid)
        {
            string sql = @"select * from (
 select WF_Definition_id,filed,value 
  from
  (select WF_Definition_id,node1,node2,node3,node4,node5,node6,node7,node8,node9,node10,node11  
  from WF_Instance_Audit where formid=@formid)  p
  UNPIVOT (value FOR filed IN (node1,node2,node3,node4,node5,node6,node7,node8,node9,node10,node11)) AS unpvt
) as a where cast(value as nvarchar(max))!=''";
            return pc.ExecuteDataTable(sql, new SqlParameter[] { new SqlParameter("@formid", formid ?? "") });

        }

        /// <summary>
        /// Walks the node rows to set nextStep. On start it is the first node; otherwise it is the
        /// node after the one named nowStep, or 'Finish' after the last node, and the Coordinator,
        /// COC and self-approval skips then adjust it. The result is
        /// 'RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|&lt;next&gt;' followed by one
        /// '$A_&lt;node&gt;|&lt;logins&gt;' segment per node. With no rows the result ends in
        /// 'DOANEXTSTEP|' and offer is left as it was.
        /// </summary>
        public string OfferSetVarStr(string nowStep, bool start, DataTable dtDefine, Proc_Offer offer)
        {
            StringBuilder outStr = new StringBuilder();
            string nextStep = "";
            bool isSelfStep = false;
            if (dtDefine.Rows.Count > 0)
            {
                V_User_Info cu = currentUserInfo.GetOriUserInfo();
                int selfIndex = -1;
                for (int i = 0; i < dtDefine.Rows.Count; i++)
                {
                    // Each value must be JSON with Node_Name and a Users list of V_User_Info. Node
                    // names are right-trimmed before being compared with nowStep.
                    JObject nextUsers = (JObject)JsonConvert.DeserializeObject(dtDefine.Rows[i]["value"].ToString());
                    string nametmne = nextUsers["Node_Name"].ToString().TrimEnd();
                    string nextStepName = "";

                    #region 获取下一分支
                    if (i + 1 < dtDefine.Rows.Count)
                    {
                        JObject nextUsersTmp = (JObject)JsonConvert.DeserializeObject(dtDefine.Rows[i + 1]["value"].ToString());
                        nextStepName = nextUsersTmp["Node_Name"].ToString().TrimEnd();
                        List<V_User_Info> usersTmp = (List<V_User_Info>)JsonConvert.DeserializeObject(nextUsersTmp["Users"].ToString(), typeof(List<V_User_Info>));
                        // Checked for the node after the current step only, by an exact login id
                        // match; an empty current user id never matches.
                        if (nowStep == nametmne && !string.IsNullOrEmpty(cu.Login_ID) && usersTmp.Any((u) => u.Login_ID == cu.Login_ID))
                        {
                            isSelfStep = true;
                            selfIndex = i;

                        }
                    }
                    else
                    {
                        nextStepName = "Finish";
                    }
                    #endregion

                    #region 获取跳过的分支
                    // On start the first node becomes the next step, but a later row whose name
                    // equals nowStep still overrides it.
                    if (i == 0 && start)
                    {
                        if (dtDefine.Rows.Count >= 1)
                        {
                            nextStep = nametmne;
                        }
                        else
                        {
                            nextStep = "Finish";
                        }
                    }
                    // A match with nowStep moves the step to the following node's name, or to
                    // 'Finish' when this is the last row.
                    if (nowStep == nametmne)
                    {
                        nextStep = nextStepName;
                    }

                    // Both thresholds are read from Base_Sys_Parameter on every pass. An empty or
                    // null value counts as 0, and a non-numeric value makes Convert.ToDecimal
                    // throw.
                    var skipCoorder = pc.ExecuteScalar("select para_value from [dbo].[Base_Sys_Parameter] where para_name ='SKIP_COORDINATOR' ");
                    var PSB_Branch = pc.ExecuteScalar("select para_value from [dbo].[Base_Sys_Parameter] where  para_name ='COC_VOLUME' ");
                    decimal grossskip = Convert.ToDecimal(skipCoorder == "" ? "0" : skipCoorder);
                    decimal psb_branch = Convert.ToDecimal(PSB_Branch == "" ? "0" : PSB_Branch);

                    // Coordinator is passed over when the gross margin exceeds SKIP_COORDINATOR
                    // and the user's Sales_Type is not '0004'. Because this test repeats on every
                    // row, the skip lands on the node after Coordinator. For example, with nodes
                    // BDM, Coordinator, GM and nowStep 'BDM', row 0 sets 'Coordinator', and row 1,
                    // whose following node is GM, changes it to 'GM'.
                    if (nextStep == "Coordinator")
                    {
                        if (offer.Gross_Margin > grossskip && cu.Sales_Type != "0004")
                        {
                            nextStep = nextStepName;
                        }
                    }

                    if (nextStep == "COC")
                    {
                        // COC is passed over unless Total_Price exceeds COC_VOLUME or Category is
                        // '0002'. For example, with COC_VOLUME 100000, a price of 80000 in another
                        // category skips COC, while 120000 keeps it.
                        if (!(offer.Total_Price > psb_branch) && offer.Category != "0002")
                        {
                            nextStep = nextStepName;
                        }
                    }
                    // When the current user is found in the node after the current step, that
                    // node is jumped over: the step becomes the one two places after selfIndex, or Finish.
                    if (isSelfStep) //如果当前用户是该分支的 则跳过 下一分支
                    {
                        // This block runs last in every pass. Once isSelfStep is set, it overrides
                        // the Coordinator and COC skips on each later row, and the final step is
                        // the node two after selfIndex, or 'Finish'.
                        if (selfIndex + 2 < dtDefine.Rows.Count)
                        {
                            nextStep = ((JObject)JsonConvert.DeserializeObject(dtDefine.Rows[selfIndex + 2]["value"].ToString()))["Node_Name"].ToString().TrimEnd();
                        }
                        else
                        {
                            nextStep = "Finish";
                        }
                    }
                    // Logged once per node row, so a definition with n nodes writes n lines.
                    LogHelper.WriteLog("nowstep:" + nowStep + ";formid:" + offer.FORMID.ToString() + ";next step:" + nextStep);
                    #endregion

                    List<V_User_Info> users = (List<V_User_Info>)JsonConvert.DeserializeObject(nextUsers["Users"].ToString(), typeof(List<V_User_Info>));
                    // Approver logins are joined with commas: users u1 and u2 give 'u1,u2', and an
                    // empty Users list gives an empty string.
                    string usersString = string.Join(",", users.Select((u) => u.Login_ID).ToArray());

                    #region 设置变量
                    // Only these node names are copied onto the offer. GM and DGM share the GM
                    // field, so if both nodes exist the later row wins; other names appear only in
                    // the returned string.
                    switch (nametmne)
                    {
                        case "BDM":
                            offer.BDM = usersString;
                            break;
                        case "BD TL":
                            offer.BD_TL = usersString;
                            break;
                        case "SM":
                            offer.SM = usersString;
                            break;
                        case "GM":
                        case "DGM":
                            offer.GM = usersString;
                            break;
                        case "Coordinator":
                            offer.Coordinator = usersString;
                            break;
                        case "COC":
                            offer.CoC = usersString;
                            break;
                    }
                    #endregion

                    // Spaces are removed from the node name, so node 'BD TL' with users u1 and u2
                    // adds '$A_BDTL|u1,u2'.
                    outStr.Append("$A_" + nametmne.Replace(" ", "") + "|" + usersString);
                }
            }
            return string.Format("RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|{0}", nextStep) + outStr;
        }



        /// <summary>
        /// Same walk and output format as OfferSetVarStr, applied to an order, with two
        /// differences. The self-approval jump comes before the Coordinator and COC tests in each
        /// pass, and COC is decided by the PSB_Branch parameter rather than by a price limit.
        /// </summary>
        public string OrderSetVarStr(string nowStep, bool start, DataTable dtDefine, Proc_Order order)
        {
            StringBuilder outStr = new StringBuilder();
            string nextStep = "";
            bool isSelfStep = false;
            if (dtDefine.Rows.Count > 0)
            {
                V_User_Info cu = currentUserInfo.GetOriUserInfo();
                int selfIndex = -1;
                for (int i = 0; i < dtDefine.Rows.Count; i++)
                {
                    JObject nextUsers = (JObject)JsonConvert.DeserializeObject(dtDefine.Rows[i]["value"].ToString());
                    string nametmne = nextUsers["Node_Name"].ToString().TrimEnd();
                    string nextStepName = "";

                    #region 获取下一分支
                    if (i + 1 < dtDefine.Rows.Count)
                    {
                        JObject nextUsersTmp = (JObject)JsonConvert.DeserializeObject(dtDefine.Rows[i + 1]["value"].ToString());
                        nextStepName = nextUsersTmp["Node_Name"].ToString().TrimEnd();
                        List<V_User_Info> usersTmp = (List<V_User_Info>)JsonConvert.DeserializeObject(nextUsersTmp["Users"].ToString(), typeof(List<V_User_Info>));
                        if (nowStep == nametmne && !string.IsNullOrEmpty(cu.Login_ID) && usersTmp.Any((u) => u.Login_ID == cu.Login_ID))
                        {
                            isSelfStep = true;
                            selfIndex = i;

                        }
                    }
                    else
                    {
                        nextStepName = "Finish";
                    }
                    #endregion

                    #region 获取跳过的分支
                    if (i == 0 && start)
                    {
                        if (dtDefine.Rows.Count >= 1)
                        {
                            nextStep = nametmne;
                        }
                        else
                        {
                            nextStep = "Finish";
                        }
                    }
                    if (nowStep == nametmne)
                    {
                        nextStep = nextStepName;
                    }

                    var skipCoorder = pc.ExecuteScalar("select para_value from [dbo].[Base_Sys_Parameter] where para_name ='SKIP_COORDINATOR' ");
                    // PSB_Branch is used as raw text for a containment test and is never converted
                    // to a number.
                    var PSB_Branch = pc.ExecuteScalar("select para_value from [dbo].[Base_Sys_Parameter] where  para_name ='PSB_Branch' ");
                    decimal grossskip = Convert.ToDecimal(skipCoorder == "" ? "0" : skipCoorder);

                    // The jump to the node two after selfIndex happens before the Coordinator and
                    // COC tests here, so the tests of each later pass can still change the
                    // jumped-to step.
                    if (isSelfStep) //如果当前用户是该分支的 则跳过 下一分支
                    {
                        if (selfIndex + 2 < dtDefine.Rows.Count)
                        {
                            nextStep = ((JObject)JsonConvert.DeserializeObject(dtDefine.Rows[selfIndex + 2]["value"].ToString()))["Node_Name"].ToString().TrimEnd();
                        }
                        else
                        {
                            nextStep = "Finish";
                        }
                    }

                    LogHelper.WriteLog("nowstep:" + nowStep + ";formid:" + order.FORMID.ToString() + ";next step:" + nextStep + ";next 2 step:" + nextStepName);
                    // Coordinator is skipped under the same margin and Sales_Type rule as for
                    // offers; the extra log lines record the values used.
                    if (nextStep == "Coordinator")
                    {
                        LogHelper.WriteLog("margin:" + order.Gross_Margin + ";formid:" + order.FORMID.ToString() + ";SalesType:" + cu.Sales_Type + ";next 2 step:" + nextStepName);
                        if (order.Gross_Margin > grossskip && cu.Sales_Type != "0004")
                        {
                            nextStep = nextStepName;
                        }
                    }
                    // COC is kept only when Category is '0002' or the PSB_Branch text contains the
                    // order's Level_4_Code. For example, a value 'B01,B02' keeps COC for code
                    // 'B02'. This is a substring test, and an empty code is contained in any text.
                    if (nextStep == "COC" && order.Category != "0002" && !PSB_Branch.Contains(order.Level_4_Code))
                    {
                        nextStep = nextStepName;
                    }
                    LogHelper.WriteLog("after check :nowstep:" + nowStep + ";formid:" + order.FORMID.ToString() + ";next step:" + nextStep + ";next 2 step:" + nextStepName);
                    #endregion

                    List<V_User_Info> users = (List<V_User_Info>)JsonConvert.DeserializeObject(nextUsers["Users"].ToString(), typeof(List<V_User_Info>));
                    string usersString = string.Join(",", users.Select((u) => u.Login_ID).ToArray());

                    #region 设置变量
                    switch (nametmne)
                    {
                        case "BDM":
                            order.BDM = usersString;
                            break;
                        case "BD TL":
                            order.BD_TL = usersString;
                            break;
                        case "SM":
                            order.SM = usersString;
                            break;
                        case "GM":
                        case "DGM":
                            order.GM = usersString;
                            break;
                        case "Coordinator":
                            order.Coordinator = usersString;
                            break;
                        case "COC":
                            order.CoC = usersString;
                            break;
                    }
                    #endregion

                    // Same '$A_<node>|<logins>' segment as for offers.
                    outStr.Append("$A_" + nametmne.Replace(" ", "") + "|" + usersString);
                }
            }
            return string.Format("RETURNSTEP|0$CONTINUE|$DOANEXTSTEP|{0}", nextStep) + outStr;
        }


        /// <summary>
        /// True when the form has a proc_offer_dt row whose pg2 is '3VT8', '3VM' or '3VL', or when
        /// the definition's pg0 is 'cp' in any letter case; otherwise false.
        /// </summary>
        public bool CheckBDMApprove3VT8(string formid, int? wfId)
        {
            bool isAdd = false;

            var dt = pc.ExecuteDataTable(@"select * from proc_offer_dt where pg2 IN('3VT8','3VM','3VL') and formid=@formid", new SqlParameter[] { new SqlParameter("@formid", formid ?? "") });

            var roleList = currentUserInfo.GetAuthRoleOrg().Where((u) => u.Role_Mark.ToLower() == "bdm").ToList();

            // A null wfId falls back to id 0; a missing row counts as an empty pg0.
            var pgtype = pc.ExecuteScalar("select pg0 from wf_definition where wf_definition_id=" + (wfId ?? 0));
            if (dt.Rows.Count > 0 || (pgtype ?? "").ToLower().Equals("cp"))
            {
                isAdd = true;
            }
            return isAdd;
        }
    }
}
