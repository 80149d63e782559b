/*
 * Handles submitting a Pab order and its two close actions. Submission reads orders and details
 * from the posted JSON and rejects a detail set that mixes MVC with other PG0 values. It then
 * gives every order a shared request ID and its own request number, copies the old form's
 * attachment for each order, and saves each order through PabOrderService. Only when every save
 * reports "ok" does it delete the old form's records and call the mail procedure. The PM close
 * moves an order in status 1, 2, 3 or 9 to -1 with comments, and the Buyer close moves an order at
 * -1 to 8 and sends mail.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Common;
using SPR.WebAPI.Models;
using Spire.Xls;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Transactions;
using System.Web.Mvc;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// Attachment files sit directly in this folder, named by File_Id plus the stored
        /// File_Type, so copying an attachment means copying a file within this folder.
        /// </summary>
        public string attachmentsPath = ToolCommons.GetProjectPath() + System.Configuration.ConfigurationManager.AppSettings["PabAttachmentsPath"];
        /// <summary>
        /// Pab订单签核服务
        /// </summary>
        /// <summary>
        /// Pab订单明细服务
        /// </summary>

        #region 提交签核Pab订单

        /// <summary>
        /// 提交签核Pab订单
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_SubmitPabOrder(dynamic obj)
        {
            // Collects each new FORMID followed by a comma, for example "id1,id2,", and the whole
            // text goes to the mail procedure.
            string FORMIDs = string.Empty;
            //获取旧项目的订单ID
            string list = obj.oldFormid;
            // Guid.Parse throws a FormatException when oldFormid is not a GUID, before anything is
            // written.
            Guid oldFormid = Guid.Parse(list);
            //获取封装后的订单信息
            List<Proc_Pab_Order> PabOrder = JsonConvert.DeserializeObject<List<Proc_Pab_Order>>(obj.orderInfo.ToString());
            //获取封装后的订单明细信息
            List<Proc_Pab_Order_DT> orderDts = JsonConvert.DeserializeObject<List<Proc_Pab_Order_DT>>(obj.dtInfo.ToString());

            // Example: PG0 values MVC, MVC, X give the distinct set {MVC, X}, which is rejected,
            // while a set holding only MVC passes.
            List<string> detailedList = orderDts.Select(u => u.PG0).Distinct().ToList();
            // 判断是否同时存在 'MVC' 和其他的 PG0
            if (detailedList.Contains("MVC") && detailedList.Count > 1)
            {
                message = EMSPR.Model.Enum.Enum_Message.PabOrderFail27;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            else
            {
                //新建Pab附件存储路径
                string uploadPath = attachmentsPath;
                if (!Directory.Exists(uploadPath))
                    Directory.CreateDirectory(uploadPath);

                //对当前附件执行复制操作
                var file = AttachmentService.FindEntityByNoTracking(u => u.FORMID == oldFormid);

                V_User_Info currentUser = currentUserInfo.GetUserInfo();
                if (PabOrder != null)
                {
                    string ReqID = String.Empty;

                    // The request ID is read from the first order only, and every order in the
                    // batch is given it.
                    if (String.IsNullOrEmpty(PabOrder[0].ReqID))
                    {
                        //生成项目单号
                        ReqID = snl.Getnumcode("PabReqID", "REQID", "", "年月日", 4);

                    }
                    else
                    {
                        ReqID = PabOrder[0].ReqID;
                    }

                    // One SaveDataOperation instance is passed to every SaveData call in the loop.
                    SaveDataOperation dataOperation = new SaveDataOperation();
                    // Stays "ok" only if every save returns "ok"; otherwise it holds the reply of
                    // the last failing save.
                    string result = "ok";
                    PabOrder.ForEach(o =>
                    {
                        FORMIDs = FORMIDs + o.FORMID.ToString() + ",";
                        o.ReqID = ReqID;
                        // Unlike ReqID, each order draws its own REQ number.
                        o.Req_NO = snl.Getnumcode("PabOrder", "REQ", "", "年月日", 4);
                        o.Status = 1;
                        o.Staus1_Date = DateTime.Now;
                        o.PAB_NO = currentUser.PAB_NO;
                        o.Created_Date = DateTime.Now;
                        o.Created_By = currentUser.ID;
                        o.Modified_Date = DateTime.Now;
                        o.Modified_By = currentUser.ID;
                        //更新订单明细表中，ship_status默认为0
                        orderDts.ForEach(u => { u.Ship_Status = 0; u.FORMID = o.FORMID; });

                        // The same orderDts list goes into every order's dictionary. Its FORMID
                        // values were just overwritten with this order's ID, so each save sees the
                        // details stamped with the current order before the next iteration stamps
                        // them again.
                        Dictionary<string, object> keyValuePairs = new Dictionary<string, object>()
                        {
                                {"Proc_Pab_Order", o},
                                {"Proc_Pab_Order_DT", orderDts}
                        };

                        //复制当前附件为新GUID
                        if (file != null)
                        {
                            // The file record is read again in each iteration, so each order gets
                            // its own new File_Id and its own copy of the file on disk. File.Copy
                            // overwrites a target that already exists.
                            var file_manager_db = FileManagerService.FindEntityByNoTracking(u => u.File_Id == file.File_Id);

                            Guid newfile_id = Guid.NewGuid();

                            // 指定源文件路径 .  
                            string origin_FilePath = Path.Combine(uploadPath, Path.GetFileName(file.File_Id.ToString() + file_manager_db.File_Type));
                            //指定复制文件路径
                            string NewFile_Path = Path.Combine(uploadPath, Path.GetFileName(newfile_id.ToString() + file_manager_db.File_Type));
                            //复制文件操作
                            File.Copy(origin_FilePath, NewFile_Path, true);

                            // The untracked record now carries the new ID and is saved together
                            // with a WF_Attachment row that links it to this order.
                            file_manager_db.File_Id = newfile_id;
                            keyValuePairs.Add("FS_FileManager", file_manager_db);

                            WF_Attachment attachment = new WF_Attachment();
                            attachment.File_Id = newfile_id;
                            attachment.FORMID = o.FORMID;
                            attachment.Created_On = DateTime.Now;

                            keyValuePairs.Add("WF_Attachment", attachment);
                        }

                        string saved = PabOrderService.SaveData(dataOperation, keyValuePairs, o.FORMID.ToString());
                        if (saved != "ok") result = saved;
                    });
                    // The old form's rows are removed only after every save succeeded. If any save
                    // failed, nothing of the old form is deleted and fail26 is returned.
                    if (result == "ok")
                    {
                        PabOrderService.Delete(u => u.FORMID == oldFormid);
                        PabOrderDtService.Delete(u => u.FORMID == oldFormid);

                        if (file != null)
                        {
                            FileManagerService.Delete(u => u.File_Id == file.File_Id);
                            AttachmentService.Delete(u => u.FORMID == oldFormid);
                        }

                        // 执行存储过程 SP_PabOrder_SendMail 发送邮件
                        try
                        {
                            // The mail procedure receives the comma-joined FORMIDs with status 1.
                            // A mail failure is only logged, and the reply still reports success.
                            pc.ExecuteNonQuery("exec SP_PabOrder_SendMail @FORMIDs='" + FORMIDs + "',@Status=N'1'");
                        }
                        catch (Exception ex)
                        {
                            LogHelper.WriteLog("Post_SubmitPabOrder 邮件发送失败,错误信息:" + ex.Message.ToString());
                        }

                        message = EMSPR.Model.Enum.Enum_Message.PabOrderOK19;
                    }
                    else
                    {
                        message = EMSPR.Model.Enum.Enum_Message.PabOrderFail26;
                    }
                }
                else
                {
                    // Reached when orderInfo deserializes to null, for example from the JSON text
                    // null.
                    message = EMSPR.Model.Enum.Enum_Message.PabOrderFail18;
                }
                return APIResult.ResponseJson(true, message, status, datenew);
            }
        }
        #endregion

        #region PM关闭Pab订单
        /// <summary>
        /// PM关闭Pab订单
        /// </summary>
        /// <param name="formid"></param>
        /// <param name="comments"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_PabOrderColse(string formid, string comments)
        {
            // new Guid throws a FormatException for text that is not a GUID, so only the parsed
            // form reaches the SQL text.
            Guid Guid_Formid = new Guid(formid);
            //做判断 只有submit状态、Pm Check状态、Buyer Approve 状态、Review状态才可关闭
            if (string.IsNullOrEmpty(pc.ExecuteScalar("select status from Proc_Pab_Order where status in(1,2,3,9) and formid='" + Guid_Formid + "'")))
            {
                // ExecuteScalar yields empty when no row with this formid is in status 1, 2, 3 or
                // 9, and the order is left unchanged.
                message = EMSPR.Model.Enum.Enum_Message.PabOrderFail1013;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            //则更新项目单信息表里的状态
            if (pc.ExecuteNonQuery("update Proc_Pab_Order set status=-1,Staus8_Date=GETDATE(),comments_closed=N'" + (comments ?? string.Empty).Replace("'", "''") + "' where formid='" + Guid_Formid + "'") < 0)
            {
                // Only a negative row count sets fail75; otherwise message keeps its inherited
                // value.
                message = EMSPR.Model.Enum.Enum_Message.PabOrderFail75;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// Buyer审核人关闭Pab订单
        /// </summary>
        /// <param name="formid"></param>
        /// <param name="username"></param>
        /// <param name="userrole"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_DisConfirmOrderClose(string formid, string username, string userrole)
        {
            // Accepts only an order at -1, the status the PM close sets, and moves it to 8 with
            // the given user and role names, whose quotes are doubled.
            Guid Guid_Formid = new Guid(formid);
            //做判断 只有Buyer审核不通过状态可关闭
            if (string.IsNullOrEmpty(pc.ExecuteScalar("select status from Proc_Pab_Order where status in (-1) and formid='" + Guid_Formid + "'")))
            {
                message = EMSPR.Model.Enum.Enum_Message.PabOrderFail1013;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            //则更新项目单信息表里的状态
            if (pc.ExecuteNonQuery("update Proc_Pab_Order set status=8,Staus8_Date=GETDATE(),Status8_UserName=N'" + (username ?? string.Empty).Replace("'", "''") + "',Status8_RoleName=N'" + (userrole ?? string.Empty).Replace("'", "''") + "' where formid='" + Guid_Formid + "'") < 0)
            {
                message = EMSPR.Model.Enum.Enum_Message.PabOrderFail75;
            }
            else
            {
                // 执行存储过程 SP_PabOrder_SendMail 发送邮件
                try
                {
                    // Runs only when the update did not report a negative count. Status '9' is
                    // passed to the mail procedure while the row is set to 8, and the formid text
                    // is passed as received.
                    pc.ExecuteNonQuery("exec SP_PabOrder_SendMail @FORMIDs='" + formid + "',@Status=N'9'");

                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog("Get_PabOrderColse 邮件发送失败,错误信息:" + ex.Message.ToString());
                }
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
