/*
 * Provides the offer controller's endpoints for uploading MLFB quantity sheets, saving and reading
 * win records (Proc_Offer_Win), and saving and listing comments. The upload reads an Excel sheet
 * into a temporary table named for this request, joins it to V_MLFBInfo, and returns the rows only
 * when every code matches. The win save decides whether the bidding file is approved at once or
 * waits for review, based on a COC_VOLUME threshold and the offer's application and category, and
 * queues email notices through emailTemplate. The comment list filters rows by the caller's
 * workflow-node sort, role mark or invitation. Each endpoint sets the shared message and datenew
 * fields and returns them, with status, through APIResult.ResponseJson.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using Spire.Xls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// 报价管理模块
    /// </summary>
    public partial class OfferController : BaseApiController
    {




        /// <summary>
        /// coc 上传
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_Upload_MLFB_COC()
        {
            // The outer try handles failures while reading the posted files or the Excel data. The
            // inner try handles the SQL batch, so a database error in one file does not stop the
            // loop.
            try
            {
                HttpFileCollection fileCollection = HttpContext.Current.Request.Files;
                // With no files posted, the method returns the file tip at once and does not touch
                // the database.
                if (fileCollection.Count <= 0)
                {
                    message = Enum_Message.Tip__file;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // Each posted part is handled in turn, and all of them write to the same message
                // and datenew. A later file can therefore overwrite what an earlier file reported.
                foreach (string key in fileCollection.AllKeys)
                {
                    HttpPostedFile file = fileCollection[key];
                    // Parts with an empty file name, such as a file input left empty, are skipped
                    // without any message.
                    if (!String.IsNullOrEmpty(file.FileName))
                    {
                        ExcelHelper helper = new ExcelHelper();


                        string path = "";
                        DataTable dt = helper.GetExcelData(file, 0, ref path);
                        // The row checks and inserts below read the columns by the names MLFB and
                        // Qty, so they depend on this rename.
                        helper.RenameTable(dt, "MLFB,Qty");

                        try
                        {
                            StringBuilder txtSQL = new StringBuilder();
                            // The 17-digit timestamp, down to milliseconds, gives each call its
                            // own temporary table name.
                            var time_uni = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                            // The drop is appended after the select in the same batch, so the
                            // table is removed once its rows have been read.
                            var delete_sql = $@" if object_id('TMP_Offer_{time_uni}') is not null Begin drop table TMP_Offer_{time_uni} End;";
                            // Qty is stored as NVARCHAR, so any cell text is accepted here, and
                            // non-numeric values pass through to the result unchanged.
                            txtSQL.Append($@" CREATE  TABLE TMP_Offer_{time_uni}
                    (
                      [ID] [int] IDENTITY(1,1) NOT NULL,
                      MLFB  NVARCHAR(100),
                        Qty NVARCHAR(100) 
                    
                    );");
                            if (dt.Rows.Count > 0)
                            {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    // One blank MLFB or Qty cell rejects the whole sheet with
                                    // COC_000011. Nothing has run against the database at this
                                    // point, so there is no table to clean up.
                                    if (dt.Rows[i]["MLFB"].ToString().Trim() == "" || dt.Rows[i]["Qty"].ToString().Trim() == "")
                                    {
                                        message = Enum_Message.COC_000011;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }

                                    // Backslashes, slashes, quotes, hyphens, equals signs and
                                    // spaces are removed from MLFB before it is matched against
                                    // Mlfb_Sort_Option. For example, "6ES7 214-1AG40" loses its
                                    // hyphen and then its space, becoming "6ES72141AG40". In Qty,
                                    // single quotes are doubled.
                                    txtSQL.Append($@" insert into TMP_Offer_{time_uni} (MLFB, Qty) 
                                        values(N'{dt.Rows[i]["MLFB"].ToString().Replace(@"\", "").Replace(@"/", "").Replace(@"""", "").Replace("'", "").Replace("-", "").Replace("=", "").Replace(" ", "").Replace("\""," ").Replace("\'"," ")}', N'{dt.Rows[i]["Qty"].ToString().Replace("'", "''")}' ); "
                                        );


                                }
                            }

                         // The left join keeps every uploaded row. A code with no match in
                         // V_MLFBInfo comes back with Mlfb_Sort_Option and the other product
                         // columns set to null.
                         string  sql   = $@" select b.Mlfb_Sort_Option,b.PID,b.ProductNamePGR,a.Qty,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7
				from {"TMP_Offer_" + time_uni} a
				left join V_MLFBInfo b on a.mlfb=b.Mlfb_Sort_Option ;";


                            //查询临时表是否有匹配不上的数据，然后提示给前端知道
                            DataTable newdt = pc.ExecuteDataTable(txtSQL + sql+delete_sql);


                            // A single null Mlfb_Sort_Option means an unmatched code. In that case
                            // only the tip message is set, and the joined rows are not returned.
                            if ((from DataRow u in newdt.AsEnumerable() select new { Mlfb_Sort_Option = u.Field<string>("Mlfb_Sort_Option") }).Where(u => u.Mlfb_Sort_Option == null).Any())
                            {
                                message = Enum_Message.tip_mlfx_notMatch;
                            }
                            else
                            {
                                // When every code matched, the joined rows, including Qty and the
                                // PG columns, become the response data.
                                datenew = new { data = newdt };
                            }
                           


                        }
                        catch (Exception ex)
                        {
                            // The error is written to the log with its source and stack trace. The
                            // caller sees only Tip_erro.
                            message = Enum_Message.Tip_erro;
                            LogHelper.WriteLog("Post_Upload_MLFB_COC:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);

                        }


                    }
                }


            }
            catch (Exception ex)
            {
                message = Enum_Message.Tip_erro;
                LogHelper.WriteLog("Post_Upload_MLFB_COC1:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);

            }


            return APIResult.ResponseJson(true, message, status, datenew);
        }



        /// <summary>
        /// 启票保存
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_FigureBookingSave(dynamic obj)
        {
            // The same request body is deserialized whole into Proc_Offer_Win and also read
            // dynamically for Type. Type decides which notices are sent and which update path
            // runs.
            Proc_Offer_Win offerWin = JsonConvert.DeserializeObject<Proc_Offer_Win>(obj.ToString());
            string SubmitType = obj.Type;
            Auth_User UserInfo = currentUserInfo.GetAuthUser();
             
            // Creator fields are filled only when they are missing. The update fields are set on
            // every save.
            if (offerWin.Created_By == null || offerWin.Created_By == 0)
            {
                offerWin.Created_By = UserInfo.ID;
                offerWin.Created_On = DateTime.Now;
            }
            offerWin.Update_By = UserInfo.ID;
            offerWin.Update_On = DateTime.Now;

            
            // A stored record for this Formid is expected, because owobj is used straight away.
            // Its CoC and Sales_Login_ID, not the ones posted, address the review notices.
            Proc_Offer_Win owobj = OfferWinService.FindEntityByNoTracking(u => u.Formid == offerWin.Formid);

            // When no CoC is assigned, there is no reviewer, so the bidding file is approved at
            // once and the approval notice is queued.
            if (string.IsNullOrEmpty(owobj.CoC))
            {
                offerWin.Bidding_File_Status = "Approved";
                emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", offerWin.Sales_Login_ID, offerWin.Formid.ToString(), "中标通知书审批通过", "00020010");
                emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", offerWin.Sales_Login_ID, offerWin.Formid.ToString(), "中标通知书审批通过", "00020010");//sales
            }
            else
            {
                // The review threshold comes from Base_Sys_Parameter COC_VOLUME. An empty value
                // becomes 0.
                var COC_VOLUME = pc.ExecuteScalar(@"select para_value from [dbo].[Base_Sys_Parameter] where  para_name ='COC_VOLUME' ");
                var COC_VOLUME_VALUE = Convert.ToDecimal(COC_VOLUME == "" ? "0" : COC_VOLUME);
                //查询总价大于100万需要提示BANK
                var offer = OfferService.IQueryable(u => u.FORMID == offerWin.Formid).FirstOrDefault();
                if (offer != null)
                {
                    // Review is needed when the total exceeds the threshold, or when Application
                    // is 0001 and Category is 0002, whatever the amount. For example, with a
                    // threshold of 1000000, a total of 1200000 needs review. A total of 800000
                    // with a different application is approved in the else branch.
                    if ((offer.Total_Price>COC_VOLUME_VALUE)||(offer.Application=="0001" && offer.Category=="0002") )
                    {
                        // A WinLoss submit with status "win" (any case) notifies the stored CoC
                        // login with template 00020009.
                        if (SubmitType == "WinLoss")
                        {
                            if (offerWin.Win_Status?.Equals("win", StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", owobj.CoC, offerWin.Formid.ToString(), "中标通知书审批", "00020009");
                            }

                        }

                        //销售可以自己上传中标通知书需要CFO和BANK确认后才能签署  COC大于100w  订单类型是COC线上的不管金额多少都需要判定cfo和bank审核才能签署
                        if (SubmitType == "Bidding")
                        {
                            // A Bidding submit carries the reviewer's decision. Approved sends
                            // template 00020010 and Rejected sends 00020011, both to the stored
                            // sales login. Any other status sends nothing.
                            if (offerWin.Bidding_File_Status?.Equals("Approved", StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", owobj.Sales_Login_ID, offerWin.Formid.ToString(), "中标通知书审批通过", "00020010");//sales
                            }
                            if (offerWin.Bidding_File_Status?.Equals("Rejected", StringComparison.CurrentCultureIgnoreCase) == true)
                            {
                                emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", owobj.Sales_Login_ID, offerWin.Formid.ToString(), "中标通知书拒绝审批", "00020011");//sales
                            }

                        }

                    }
                    else
                    {
                        // Offers under the threshold and outside the 0001/0002 rule skip review
                        // and are approved at once.
                        offerWin.Bidding_File_Status = "Approved";
                        emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", offerWin.Sales_Login_ID, offerWin.Formid.ToString(), "中标通知书审批通过", "00020010");//sales
                        emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", offerWin.Sales_Login_ID, offerWin.Formid.ToString(), "中标通知书审批通过", "00020010");//sales
                    }
                }
                else
                {
                    // When no Proc_Offer row matches the Formid, the bidding file is approved just
                    // as when no review is needed.
                    offerWin.Bidding_File_Status = "Approved";
                    emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", offerWin.Sales_Login_ID, offerWin.Formid.ToString(), "中标通知书审批通过", "00020010");
                    emailTemplate.SaveEmailNotice("Offer", "0", "Proc_Offer", offerWin.Sales_Login_ID, offerWin.Formid.ToString(), "中标通知书审批通过", "00020010");//sales
                }
            }
            int result = 0;
            // A non-empty Type saves the whole entity, including Bidding_File_Status set above. An
            // empty Type writes only the VBEZ split and the update stamps.
            if (!string.IsNullOrEmpty(SubmitType))
            {
                result = OfferWinService.Update(offerWin);
            }
            else
            {
                // Only the three VBEZ code, name and ratio slots and the update stamps are
                // written. Every other column keeps its stored value.
                StringBuilder sqlStr = new StringBuilder();
                sqlStr.AppendLine("update  [Proc_Offer_Win]");
                sqlStr.AppendLine("set [VBEZ1] = @VBEZ1, [VBEZ1_Name] = @VBEZ1_Name, [VBEZ1_Ratio] = @VBEZ1_Ratio, [VBEZ2] = @VBEZ2,");
                sqlStr.AppendLine("    [VBEZ2_Name] = @VBEZ2_Name, [VBEZ2_Ratio] = @VBEZ2_Ratio, [VBEZ3] = @VBEZ3, [VBEZ3_Name] = @VBEZ3_Name,");
                sqlStr.AppendLine("    [VBEZ3_Ratio] = @VBEZ3_Ratio, [Update_By] = @Update_By, [Update_On] = @Update_On");
                sqlStr.AppendLine("where   [Formid] = @Formid;");
                SqlParameter[] parameters = {
                        new SqlParameter("@VBEZ1", offerWin.VBEZ1),
                        new SqlParameter("@VBEZ1_Name", offerWin.VBEZ1_Name),
                        new SqlParameter ("@VBEZ1_Ratio", offerWin.VBEZ1_Ratio),
                        new SqlParameter("@VBEZ2", offerWin.VBEZ2),
                        new SqlParameter("@VBEZ2_Name", offerWin.VBEZ2_Name),
                        new SqlParameter ("@VBEZ2_Ratio", offerWin.VBEZ2_Ratio),
                        new SqlParameter("@VBEZ3", offerWin.VBEZ3),
                        new SqlParameter("@VBEZ3_Name", offerWin.VBEZ3_Name),
                        new SqlParameter ("@VBEZ3_Ratio", offerWin.VBEZ3_Ratio),
                        new SqlParameter("@Update_By", offerWin.Update_By),
                        new SqlParameter("@Update_On", offerWin.Update_On),
                        new SqlParameter("@Formid", offerWin.Formid)

              };
                // The indexes follow the order of the parameter array above. An empty string or a
                // null ratio is sent as DBNull, so the column becomes NULL.
                if (String.IsNullOrEmpty(offerWin.VBEZ1))
                {
                    parameters[0].Value = DBNull.Value;
                }
                if (String.IsNullOrEmpty(offerWin.VBEZ1_Name))
                {
                    parameters[1].Value = DBNull.Value;
                }
                if (offerWin.VBEZ1_Ratio == null)
                {
                    parameters[2].Value = DBNull.Value;
                }


                if (String.IsNullOrEmpty(offerWin.VBEZ2))
                {
                    parameters[3].Value = DBNull.Value;
                }
                if (String.IsNullOrEmpty(offerWin.VBEZ2_Name))
                {
                    parameters[4].Value = DBNull.Value;
                }
                if (offerWin.VBEZ2_Ratio == null)
                {
                    parameters[5].Value = DBNull.Value;
                }

                if (String.IsNullOrEmpty(offerWin.VBEZ3))
                {
                    parameters[6].Value = DBNull.Value;
                }
                if (String.IsNullOrEmpty(offerWin.VBEZ3_Name))
                {
                    parameters[7].Value = DBNull.Value;
                }
                if (offerWin.VBEZ3_Ratio == null)
                {
                    parameters[8].Value = DBNull.Value;
                }

                result = pc.ExecuteNonQuery(sqlStr.ToString(), parameters);
            }

            // result is the affected row count from either path. A result of 0, for example when
            // no row has this Formid, reports TIP_FAIL.
            if (result > 0)
            {
                message = Enum_Message.Tip__success;

            }
            else
            {
                message = Enum_Message.TIP_FAIL;
            }

            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// 查询启票单
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_FigureBookingDetail(string formid)
        {
            // A formid that is not a valid GUID makes the Guid constructor throw a
            // FormatException. A valid GUID with no record returns null as data.
            Guid guid_formid = new Guid(formid);

            Proc_Offer_Win owobj = OfferWinService.FindEntityByNoTracking(u => u.Formid == guid_formid);
            datenew = new { data = owobj };
            return APIResult.ResponseJson(true, message, status, datenew);
        }




        /// <summary>
        /// 修改或新增comment
        /// </summary>
        /// <param name="comments"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_CommentsSave(Proc_Comments comments)
        {
            Auth_User UserInfo = currentUserInfo.GetAuthUser();
            int result = 0;
            bool isinsert = false;
            // An Id of 0 marks a new comment. Any other Id updates the existing row and leaves its
            // creator fields as posted.
            if (comments.Id == 0)
            {
                isinsert = true;
                // When no role is posted, the first role from GetAuthRoleOrg is used. Get_Comments
                // later matches this role to a workflow node to decide who can see the comment.
                if (string.IsNullOrEmpty(comments.Created_Role))
                {
                    List<Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();
                    comments.Created_Role = roles[0].Role_Mark;
                }
                comments.Created_By = UserInfo.ID;
                comments.Created_On = DateTime.Now;
                comments.Update_By = UserInfo.ID;
                comments.Update_On = DateTime.Now;
                result = CommentsService.Insert(comments);
            }
            else
            {
                comments.Update_By = UserInfo.ID;
                comments.Update_On = DateTime.Now;
                result = CommentsService.Update(comments);
            }
            if (result > 0)
            {
                message = Enum_Message.Tip__success;

                #region 发送评论功能（只新加馆的发，修改的不发送）
                // A notice goes out only for a new comment that has an invitee. Editing a comment
                // never sends one.
                if (!string.IsNullOrEmpty(comments.Invited) & isinsert)
                {
                    // Any SPR_Type other than "Offer" is treated as an order and uses template
                    // 00030005.
                    if (comments.SPR_Type == "Offer")
                    {
                        //报价需要发的模板
                        emailTemplate.SaveEmailNotice("Offer", "0", "proc_offer", comments.Invited, comments.Formid.ToString(), comments.Remark, "00020005");
                    }
                    else
                    {
                        //订单需要发的模板
                        emailTemplate.SaveEmailNotice("Order", "0", "proc_Order", comments.Invited, comments.Formid.ToString(), comments.Remark, "00030005");
                    }

                }
                #endregion

            }
            else
            {
                message = Enum_Message.TIP_FAIL;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 获得评论数据
        /// </summary>
        /// <param name="formid"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_Comments(string formid, string processName = "")
        {
            Auth_User UserInfo = currentUserInfo.GetAuthUser();
            List<Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();
            // The caller's first role mark is treated as the current role, both for the node
            // lookup and for matching view_list.
            string CreatRole = roles[0].Role_Mark;


            string Category = "";
            // processName selects the workflow category. "offer" and "order" match in any case,
            // and an empty or unknown name falls back to the offer category 0001.
            switch (processName.ToLower())
            {
                case "offer":
                    Category = "0001";
                    break;
                case "order":
                    Category = "0002";
                    break;

                default:
                    Category = "0001";
                    break;
            }

            // The Sort of the caller's role node sets how far back the caller can see. With no
            // node found, Sort stays 0, so only comments from nodes with sort 0 or less pass the
            // sort test.
            var NowRole = pc.ExecuteDataTable("select * from WF_Predefined_Nodes where  wf_category='" + Category + "' and node_name=@nodeName", new SqlParameter[] { new SqlParameter("@nodeName", (object)CreatRole ?? DBNull.Value) });
            int Sort = 0;
            if (NowRole.Rows.Count > 0)
            {
                Sort = Convert.ToInt32(NowRole.Rows[0]["Sort"]);
            }
            // The CTE numbers each user's relations so that rn=1 keeps one role per user for the
            // role-name join. A comment is visible when its creator node's sort is at most the
            // caller's, when view_list contains the caller's role mark, or when the caller is the
            // invitee. For example, a caller at sort 3 sees comments created at sorts 1 to 3. A
            // comment whose role has no node has a null sort and passes only through the other two
            // tests.
            string sql = $@"  with t as
( select row_number() over( partition by user_id order by user_id) rn,c.login_id,a.user_id,b.role_id,b.role_name from  [dbo].[Auth_User_Relation] a
left join auth_role b on a.role_id=b.role_id and b.is_valid=1
left join auth_user c on c.id=a.user_id

) 
  select b.User_Name_CN InvitedName,c.User_Name_CN Invited_ByName,t.role_name Invited_ByRole,a.* from Proc_Comments a
left join Auth_Internal_User_Profile b on a.invited=b.login_id
left join Auth_Internal_User_Profile c on a.invited_by=c.login_id 
left join WF_Predefined_Nodes d on d.wf_category='{Category}' and node_name=a.created_role
left join t on a.invited =t.login_id and rn=1
where a.formid=@formid and (sort<=@sort or view_list like @roleMark  or invited=@loginId )  ";


            // Callers with an admin role, or with a negative user ID, see every comment on the
            // form. In this query the role name is joined on invited_by, so Invited_ByRole shows
            // the inviter's role.
            List<Auth_Role> admin = roles.Where(u => u.Role_Mark.ToLower() == "admin").ToList();
            if (admin.Count > 0 || UserInfo.ID < 0)
            {
                sql = $@"   with t as
( select row_number() over( partition by user_id order by user_id) rn,c.login_id,a.user_id,b.role_id,b.role_name from  [dbo].[Auth_User_Relation] a
left join auth_role b on a.role_id=b.role_id and b.is_valid=1
left join auth_user c on c.id=a.user_id

) 
  select b.User_Name_CN InvitedName,c.User_Name_CN Invited_ByName,t.role_name Invited_ByRole,a.* from Proc_Comments a
left join Auth_Internal_User_Profile b on a.invited=b.login_id
left join Auth_Internal_User_Profile c on a.invited_by=c.login_id 
left join WF_Predefined_Nodes d on d.wf_category='{Category}' and node_name=a.created_role
left join t on a.invited_by =t.login_id and rn=1
where a.formid=@formid ";

            }

            // The same parameter array serves both queries. The role mark is wrapped in % for the
            // LIKE match on view_list, and a null login is sent as DBNull.
            SqlParameter[] parameters = {
                    new SqlParameter("@formid", formid),
                    new SqlParameter("@sort", Sort),
                    new SqlParameter("@roleMark","%"+CreatRole+"%"),
                    new SqlParameter("@loginId", (object)UserInfo.Login_ID ?? DBNull.Value)
             };
            DataTable dialog = pc.ExecuteDataTable(sql, parameters);
            datenew = new { data = dialog };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
