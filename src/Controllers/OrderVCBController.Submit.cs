/*
 * Handles one step of an order's VCB report review, driven by the stored status of the current
 * round's WF_Tech_Review row and the requested Action_Type. The caller's roles gate each status:
 * external users act at statuses 1 and 3, the CoC role at status 2, and status 4 is final. A
 * request that passes these checks builds a partial review object, moves its status forward, back
 * or not at all, writes a history row and updates the review. Reaching status 4 also updates the
 * order and stores a generated report PDF location. Every action other than a save then
 * recalculates the order's VCB info and sends an email notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using EMSPR.Model;
using SPR.WebAPI.Models;
using System.Data;
using System.Web.Hosting;
using System.IO;
using EMSPR.Common;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EMSPR.IBLL;
using System.Data.SqlClient;
using Spire.Xls;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderVCBController : BaseApiController
    {

        #region Post模式 提交订单VCB报告审核

        /// <summary>
        /// Post模式 提交订单VCB报告审核
        /// <para>Project_Id 项目号</para>
        /// <para>Order_No 订单</para>
        /// <para>Product_Id 产品ID</para>
        /// <para>Order_DT_Id 交货清单ID</para>
        /// <para>Action_Type 订单VCB报告审核操作类型，0拒绝，1提交，2保存</para>
        /// <para>Diagram_No1_Name 订单图纸1文件名称</para>
        /// <para>Diagram_No1_Path 订单图纸1文件路径</para>
        /// <para>Diagram_No2_Name 订单图纸2文件名称</para>
        /// <para>Diagram_No2_Path 订单图纸2文件路径</para>
        /// <para>Reject_Comment 拒绝原因</para>
        /// <para>Reject_File 拒绝附件</para>
        /// <para>Reject_File_Name 拒绝附件名称</para>
        /// <para>File_Name 设计草图文件名称</para>
        /// <para>File_Path 设计草图文件路径</para>
        /// <para>Sec_Diagram_NO 图片编号</para>
        /// <para>Description 说明</para>
        /// <para>Is_Standard 是否标准件</para>
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_VCBSubmit(dynamic obj)
        {
            //Header头存储token参数信息
            //请求数据格式
            //{
            //   "Project_Id": "",
            //  "Order_No": "",
            //    "Product_Id": "",
            //  "Order_DT_Id": "",
            //  "Action_Type": "",
            //  "Diagram_No1_Name": "",
            //  "Diagram_No1_Path": "",
            //  "Diagram_No2_Name": "",
            //  "Diagram_No2_Path": "",
            //  "Reject_Comment" : "",
            //  "Reject_File": "",
            //  "Reject_File_Name": "",
            //  "File_Name": "",
            //  "File_Path": "",
            //  "Sec_Diagram_NO": "",
            //  "Description": "",
            //  "Is_Standard":""
            //}


            string Project_Id = obj.Project_Id;
            string Order_No = obj.Order_No;
            string Product_Id = obj.Product_Id;
            string Order_DT_Id = obj.Order_DT_Id;
            string Action_Type = obj.Action_Type;
            string Is_Standard = obj.Is_Standard;
            // When Is_Standard is missing or empty, standard is 0. Otherwise the dynamic value is
            // converted to int at runtime. The later branches treat 0 as a new part; at status 1,
            // any value above 0 marks a standard part.
            int standard = string.IsNullOrEmpty(Is_Standard) ? 0 : obj.Is_Standard;
            // The whole request body is kept as text and stored in the history row's Detail_Info.
            string detailInfo = Convert.ToString(obj);
            V_User_Info user = currentUserInfo.GetUserInfo();

            List<Auth_Role> roles = currentUserInfo.GetAuthRoleOrg();
            // A user can hold both kinds of role. The CoC role is checked first, so it wins when
            // choosing userRoleID.
            bool isInternal = roles.Any(u => string.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase));
            bool isExternalUser = roles.Any(u => RoleMark_ExternalUser.Contains(u.Role_Mark));
            // userRoleID stays 0 when the user has neither role. It is written only to the history
            // row as User_Role.
            int userRoleID = 0;
            if (isInternal)
            {
                userRoleID = roles.Find(u => string.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase)).Role_ID;
            }
            else if (isExternalUser)
            {
                userRoleID = roles.Find(u => RoleMark_ExternalUser.Contains(u.Role_Mark)).Role_ID;
            }

            // Only the review row of the order's current round is read. Single quotes in the
            // inputs are doubled before they go into the SQL text.
            int? round = GetOrderRound(Order_No);
            string sql = @"select * from WF_Tech_Review where Project_Id='{0}' and Order_NO='{1}' and Order_DT_Id='{2}' and Round={3}";
            sql = string.Format(sql, (Project_Id ?? "").Replace("'", "''"), (Order_No ?? "").Replace("'", "''"), (Order_DT_Id ?? "").Replace("'", "''"), round);
            DataTable dt = DbHelperSQL.ExecuteDataTable(sql);
            // With no review row for this round, the request ends here with the open_plan_exists
            // message and the controller's current status value.
            if (dt.Rows.Count == 0)
            {
                message = Enum_Message.open_plan_exists;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // Only the first matching row is used. Its Status picks the branch below, and its Id
            // ties the update to that row.
            DataRow dr = dt.Rows[0];
            int oldStatus = (int)dr["Status"];
            // The object carries only the fields that this request changes. The stored row is
            // merged back in later for the email.
            WF_Tech_Review review = new WF_Tech_Review
            {
                Id = (int)dr["Id"],
                Status = oldStatus,
                Project_Id = Project_Id,
                Order_NO = Order_No,
                Product_Id = Product_Id,
                Update_On = DateTime.Now,
                Update_By = user.ID
            };

            // Is_Standard is written only when the key is present in the request, so a request
            // without it leaves that field unset on the object.
            if (Is_Standard != null)
            {
                review.Is_Standard = standard;
            }

            // The order supplies the customer name below and is passed on to the status, PDF and
            // email helpers.
            Proc_Order order = GetOrder(Order_No);

            // decision is the action code saved in the history row and passed to EmailNotice. It
            // stays 0 when Action_Type is missing or is not "0", "1" or "2".
            int decision = 0;

            // The sub-customer name is used only when IsGroup has a value and it is false. For
            // example, IsGroup false gives "False", lowercased to "false". A null IsGroup or a
            // true value falls back to the order's Sold_To_Name_CN.
            string customer = user.IsGroup.HasValue && user.IsGroup.ToString().ToLower().Equals("false")
                    ? user.Sub_Customer_Name : order.Sold_To_Name_CN;

            // Status codes: 1 waits for the PA's materials, 2 waits for CoC confirmation, 3 waits
            // for customer VCB review, and 4 is complete. Any other stored status skips the switch
            // and is recorded with decision 0 and an unchanged status.
            switch (oldStatus)
            {
                case 1: //待PA提资料

                    // A caller without an external-user role gets an OK response and no change is
                    // written.
                    if (!isExternalUser)
                        return APIResult.ResponseJson(true, message, Enum_HttpStatus.OK, datenew);

                    review.Diagram_No1_Name = obj.Diagram_No1_Name;
                    review.Diagram_No1_Path = obj.Diagram_No1_Path;
                    review.Diagram_No2_Name = obj.Diagram_No2_Name;
                    review.Diagram_No2_Path = obj.Diagram_No2_Path;
                   

                    if (Action_Type != null)
                    {
                        switch (Action_Type)
                        {
                            // A save keeps the status at 1 and only stores the draft fields.
                            // Decision 7 later skips the recalculation and the email.
                            case "2": //PA 保存
                                decision = 7;
                                review.Draft_Name = obj.File_Name;
                                review.Draft_Path = obj.File_Path;
                                review.Special_Require_Desc = obj.Description;
                                break;
                            // Earlier CoC rejection data is cleared on every PA submit, whether
                            // the part is standard or not.
                            case "1"://PA 提交
                                review.COC_Reject_Draft_Reason = "";
                                review.COC_Reject_Draft_File = "";
                                review.COC_Reject_Draft_File_Name = "";
                                review.User_No2_Name="";

                                // For a new part (standard of 0 or less), status goes from 1 to 2
                                // for CoC confirmation, and the draft is recorded as the first
                                // user's step.
                                if(standard <= 0)
                                {
                                    review.User_No1 = user.ID;
                                    review.User_No1_Name = customer;
                                    review.User_No1_Time = DateTime.Now;

                                    decision = 0;
                                    review.Status += 1;
                                    review.Draft_Name = obj.File_Name;
                                    review.Draft_Path = obj.File_Path;
                                    review.Special_Require_Desc = obj.Description;
                                }
                                else
                                {
                        
                                    // For a standard part, the CoC and customer reviews are
                                    // skipped. The status is set straight to 4 and the caller is
                                    // recorded as the third user, so the PDF is generated in this
                                    // same request.
                                    review.User_No3 = user.ID;
                                    review.User_No3_Name = customer;
                                    review.User_No3_Time = DateTime.Now;

                                    decision = 6;
                                    review.Status = 4;
                                }
                                break;

                            case "0": //PA 拒绝

                                decision = 3;
                                // A PA rejection moves the status from 1 to 0, and the reason and
                                // file are stored as the customer's MLFB rejection.
                                review.Status -= 1;
                                review.Customer_Reject_MLFB_Reason = obj.Reject_Comment;
                                review.Customer_Reject_MLFB_File = obj.Reject_File;
                                review.Customer_Reject_MLFB_File_Name = obj.Reject_File_Name;
                                
                                review.User_No1 = user.ID;
                                review.User_No1_Time = DateTime.Now;
                                review.User_No1_Name = customer;

                                break;
                        }
                    }
                    break;
                case 2: //待CoC确认资料 
                    // Only the CoC role may act at status 2. Anyone else gets an OK response with
                    // no change.
                    if (!isInternal)
                        return APIResult.ResponseJson(true, message, Enum_HttpStatus.OK, datenew);

                    if (Action_Type != null)
                    {
                        switch (Action_Type)
                        {
                            // A save stores the illustrative diagram path directly and keeps
                            // status 2. Unlike the submit below, no rename is done.
                            case "2": //CoC 保存

                                decision = 7;
                                review.Illustrative_Diagram_Name = obj.File_Name;
                                review.Illustrative_Diagram_Path = obj.File_Path;
                                review.Comment = obj.Description;
                                review.Sec_Diagram_NO = obj.Sec_Diagram_NO;
                                break;
                            // Submitting clears the customer's previous diagram rejection and
                            // moves the status from 2 to 3 for customer review. The CoC user's
                            // Chinese name is used, or the English name when it is null.
                            case "1"://CoC 提交
                               review.Customer_Reject_Diagram_Reason = "";
                               review.Customer_Reject_Diagram_File = "";
                                review.Customer_Reject_Diagram_File_Name = "";
                                review.User_No2 = user.ID;
                                review.User_No2_Name = (user.User_Name_CN == null) ? user.User_Name_EN : user.User_Name_CN;
                                review.User_No2_Time = DateTime.Now;
                                review.User_No3_Name = "";

                                decision = 1;
                                review.Status = review.Status + 1;
                                review.Illustrative_Diagram_Name = obj.File_Name;
                                review.Comment = obj.Description;
                                review.Sec_Diagram_NO = obj.Sec_Diagram_NO;
                                //针对新件生成图号文件名
                                if (standard == 0 && !string.IsNullOrEmpty(review.Sec_Diagram_NO))
                                {
                                    // For a new part with a drawing number, the drawing is copied
                                    // under that number in the same folder, keeping the original
                                    // extension. For example, File_Path "/VCB/a/draft.dwg" and
                                    // Sec_Diagram_NO "X1" give source "VCB\a\draft.dwg",
                                    // destination "VCB\a\X1.dwg" and a stored path of
                                    // "/VCB/a/X1.dwg".
                                    string bigDrawingSrcFullName = obj.File_Path;
                                    // Leading slashes are trimmed so that the path can be appended
                                    // after attachmentsVCBPath as a relative path.
                                    string bigDrawingSrcPath = bigDrawingSrcFullName.Replace("/", "\\").TrimStart('\\');
                                    string bigDrawingDstPath = bigDrawingSrcPath.Substring(0, bigDrawingSrcPath.LastIndexOf('\\') + 1) + review.Sec_Diagram_NO + bigDrawingSrcFullName.Substring(bigDrawingSrcFullName.LastIndexOf("."));

                                    // Both paths must resolve inside attachmentsVCBPath. Otherwise
                                    // the request ends with data_save_failure before anything is
                                    // copied or written.
                                    if (!IsInsideFolder(attachmentsVCBPath, bigDrawingSrcPath) || !IsInsideFolder(attachmentsVCBPath, bigDrawingDstPath))
                                    {
                                        message = Enum_Message.data_save_failure;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }

                                    // The copy is skipped when the file already carries the
                                    // drawing number, since source and destination are then the
                                    // same file. An existing destination file is overwritten.
                                    if (!bigDrawingSrcPath.Equals(bigDrawingDstPath))
                                    {
                                        File.Copy(attachmentsVCBPath + bigDrawingSrcPath, attachmentsVCBPath + bigDrawingDstPath, true);
                                    }
                                    // When this block is skipped, the submit does not assign
                                    // Illustrative_Diagram_Path.
                                    review.Illustrative_Diagram_Path = "/" + bigDrawingDstPath.Replace("\\", "/");
                                }
                                break;
                            // A CoC rejection moves the status from 2 back to 1, clears the
                            // customer's diagram rejection and stores the CoC's rejection of the
                            // draft for the PA.
                            case "0": //CoC 拒绝

                                review.Customer_Reject_Diagram_Reason = "";
                                review.Customer_Reject_Diagram_File = "";
                                review.Customer_Reject_Diagram_File_Name = "";
                                decision = 4;
                                review.Status = review.Status - 1;
                                review.COC_Reject_Draft_Reason = obj.Reject_Comment;
                                review.COC_Reject_Draft_File = obj.Reject_File;
                                review.COC_Reject_Draft_File_Name = obj.Reject_File_Name;
                                review.User_No2_Name = (user.User_Name_CN == null) ? user.User_Name_EN : user.User_Name_CN;
                                break;
                        }
                    }
                   
                    break;
                case 3://待客户VCB复核
                    if (!isExternalUser)
                        return APIResult.ResponseJson(true, message, Enum_HttpStatus.OK, datenew);
                    if (Action_Type != null)
                    {
                        switch (Action_Type)
                        {
                            // Customer confirmation moves the status from 3 to 4, which triggers
                            // the order update and PDF generation after the save.
                            case "1"://客户已确认

                                decision = 2;
                                review.Status = review.Status + 1;
                                review.User_No3 = user.ID;
                                review.User_No3_Name = customer;
                                review.User_No3_Time = DateTime.Now;
                                break;
                            // A customer rejection moves the status from 3 back to 2 for the CoC
                            // to revise the diagram.
                            case "0": //客户拒绝

                                decision = 5;
                                review.Status = review.Status - 1;
                                review.Customer_Reject_Diagram_Reason = obj.Reject_Comment;
                                review.Customer_Reject_Diagram_File = obj.Reject_File;
                                review.Customer_Reject_Diagram_File_Name = obj.Reject_File_Name;
                                review.User_No3_Name = customer;

                                break;
                        }
                    }
                 
                    break;
                // A completed review is never changed. The call returns OK with no history row.
                case 4: //已完成
                    return APIResult.ResponseJson(true, message, Enum_HttpStatus.OK, datenew);
                default:
                    break;
            }

            //记录操作日志
            WF_Tech_Review_His wfTechReviewHis = new WF_Tech_Review_His
            {
                Action = decision,
                Status = review.Status,
                Project_Id = Project_Id,
                Order_NO = Order_No,
                Product_Id = Product_Id,
                Action_Time = DateTime.Now,
                Detail_Info = detailInfo,
                User_Login_ID = user.Login_ID,
                User_Role = userRoleID,
                Create_On = DateTime.Now,
                Update_On = DateTime.Now,
                Create_By = user.ID,
                Update_By = user.ID
            };

            try
            {
                // The history row is inserted before the review is updated. Steps that finished
                // before an exception are not undone in this block.
                WFTechReviewHisService.Insert(wfTechReviewHis);
                WFTechReviewService.Update(review);
                // Status 4 is reached here only through a standard-part PA submit or a customer
                // confirmation. The review is then saved a second time so that it holds the PDF
                // location.
                if (review.Status == 4) //新件完成时生成VCB报告
                {
                    UpdateProcOrderTechStatus(order);
                    review.Product_Pdf_Location = GenerateVCBPDF(review.Project_Id ?? "", review.Order_NO, review.Product_Id, Order_DT_Id);
                    WFTechReviewService.Update(review);
                }
                // Every decision except the save code 7 recalculates the order and sends a notice.
                if (decision < 7)
                {
                    CalcOrderVCBInfo(order);
                    //发送邮件通知
                    JObject jsonObject = JArray.FromObject(dt, JsonSerializer.CreateDefault(new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    })).FirstOrDefault() as JObject;
                    JObject jsonItem = JObject.FromObject(review);
                    jsonObject.Merge(jsonItem);
                    EmailNotice(order, JsonConvert.DeserializeObject<WF_Tech_Review>(jsonObject.ToString()), decision);

                }


            }
            catch (Exception ex)
            {
                // Any failure in the saves, PDF or email is logged and reported as
                // data_save_failure.
                LogHelper.WriteLog(ex.Message + "\n" + ex.StackTrace + "\n" + ex.ToString());

                message = Enum_Message.data_save_failure;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            return APIResult.ResponseJson(true, message, Enum_HttpStatus.OK, datenew);
        }

        /// <summary>
        /// Returns true when baseFolder followed by relativePath resolves to a location under
        /// baseFolder. The full path of baseFolder, with a trailing separator added, is compared
        /// case-insensitively against the resolved path. For example, base "D:\files\" with
        /// "VCB\a.dwg" passes, while "..\a.dwg" resolves to "D:\a.dwg" and fails.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string relativePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            // The path is built by plain concatenation, matching how File.Copy builds it. A
            // baseFolder without a trailing separator yields a sibling path such as
            // "D:\filesVCB\a.dwg", which fails the check.
            string full = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? Path.Combine(root, relativePath) : baseFolder + relativePath);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        #endregion
    }
}
