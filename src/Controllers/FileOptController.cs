/*
 * A Web API controller that moves files between HTTP requests, a disk folder and database records.
 * Uploads are saved under new Guid names in the configured attachments folder and recorded in the
 * file-manager table inside one transaction, optionally linked to a form. Downloads look that
 * record up and stream the file back. The Excel endpoints parse posted workbooks or export the
 * user view as a workbook. The JSON endpoints put their outcome in the message, status and datenew
 * members and wrap them with APIResult.ResponseJson.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;

namespace SPR.WebAPI.Controllers
{
    public class FileOptController : BaseApiController
    {
        public IV_User_InfoService V_UserService { get; set; }

        public IFS_FileManagerService FileManagerService { get; set; }

        public IWF_AttachmentService AttachmentService { get; set; }

		public IV_AttachmentService VAttachmentService { get; set; }

		/// <summary>
		/// Read from app settings when the controller is constructed; it is null if the key is
		/// absent.
		/// </summary>
		public string attachmentsPath = ConfigurationManager.AppSettings["AttachmentsPath"];

		/// <summary>
		/// When present, this value is stored as the record's File_Path in place of the local
		/// folder.
		/// </summary>
		public string AttachmentsSharePath=ConfigurationManager.AppSettings["AttachmentsSharePath"];

		[HttpPost]
        [AllowAnonymous]
        public string ExcelInput()
        {
            string Sheet = HttpContext.Current.Request["ui"];
            HttpFileCollection files = HttpContext.Current.Request.Files;
            string Msg = "";
            foreach (string key in files.AllKeys)
            {
                HttpPostedFile file = files[key];
                // Parts without a file name, such as an empty file input, are skipped.
                if (!string.IsNullOrEmpty(file.FileName))
                {
                    ExcelHelper excelHelper = new ExcelHelper();
                    string Msg1 = "";
                    // Sheet index 0 is passed for every file, and each call's message is appended
                    // to Msg.
                    excelHelper.GetExcelData(file, 0, ref Msg1);
                    Msg += Msg1;
                }
            }
            return null;
        }

        [HttpGet]
        public HttpResponseMessage ExcelOutput()
        {
            string Sheet = HttpContext.Current.Request["ui"];
            // Loads every row of the user view into a DataTable for the export.
            DataTable dt = V_UserService.IQueryable().AsEnumerable().ConvertToDataTable();
            char[] invalidNameChars = Path.GetInvalidFileNameChars();
            // Removes characters that are illegal in file names from the "ui" value; a missing
            // value gives an empty prefix, so the name then starts with "_".
            string sheetName = string.Concat((Sheet ?? "").Where(c => !invalidNameChars.Contains(c)));
            // The "hh" pattern is a 12-hour clock, so a file created at 13:05:09 carries 010509 as
            // its time part.
            string name = sheetName + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            // ExportExport returns a path that is opened here; StreamContent disposes the stream
            // when the response content is disposed.
            FileStream fil = new FileStream(new ExcelHelper().ExportExport(name, dt), FileMode.OpenOrCreate);
            var result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(fil);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/vnd.ms-excel");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = name
            };
            return result;
        }

        [HttpPost]
        public string Post_Upload_Attachment(string formid="")
        {

            // ReadCommitted with a 60-second timeout; Required joins an ambient transaction if one
            // exists.
            TransactionOptions transactionOption = new TransactionOptions();
            transactionOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
            transactionOption.Timeout = new TimeSpan(0, 0, 60);
            using (TransactionScope trans = new TransactionScope(TransactionScopeOption.Required, transactionOption))
            {
                try
                {
					string attachmentsPath = this.attachmentsPath;
					string attachmentsSharePath = this.AttachmentsSharePath;
					string serverPath = attachmentsPath;
                    if (!Directory.Exists(serverPath))
                    {
                        Directory.CreateDirectory(serverPath);
                    }

                    V_User_Info userinfo = currentUserInfo.GetUserInfo();

                    string fileids = "";
                    HttpFileCollection files = HttpContext.Current.Request.Files;
                    // With no posted files it returns early with Error_Attachment_Empty, and the
                    // scope is never completed.
                    if (files.Count <= 0)
                    {
                        message = Enum_Message.Error_Attachment_Empty;
                        return APIResult.ResponseJson(success: true, code: message, msg: status, result: this.datenew);
                    }
                    foreach (string key in files.AllKeys)
                    {
                        HttpPostedFile file = files[key];
                        Guid fileid = Guid.NewGuid();
                        string filetype = "";
                        string filename = "";
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            // Splits at the last dot, so "report.v2.pdf" gives name "report.v2"
                            // and type ".pdf"; a name with no dot makes Substring throw, which the
                            // catch turns into Error_Attachment_Upload.
                            filename = file.FileName.Substring(0, file.FileName.LastIndexOf('.'));
                            filetype = file.FileName.Substring(file.FileName.LastIndexOf('.'));
                            // The disk name is the new Guid plus the extension, so uploads with
                            // the same client name cannot overwrite each other.
                            string name = Path.Combine(serverPath, Path.GetFileName(fileid.ToString() + filetype));
                            file.SaveAs(name);

                            FS_FileManager fileentity = new FS_FileManager();
                            fileentity.File_Id = fileid;
                            fileentity.File_Name = filename;
                            fileentity.File_Type = filetype;
                            fileentity.File_Size = file.ContentLength;
							// The share path wins when configured; otherwise the local folder is
							// recorded.
							fileentity.File_Path = attachmentsSharePath == null ? attachmentsPath : attachmentsSharePath;
                            fileentity.Is_Active = 1;
                            fileentity.Created_On = DateTime.Now;
                            fileentity.Created_By = userinfo.ID;
                            fileentity.Created_Name = userinfo.User_Name_CN;
                            FileManagerService.Insert(fileentity);

                            if (!string.IsNullOrEmpty(formid))
                            {
                                WF_Attachment attachment = new WF_Attachment();
                                // formid must be in Guid format; otherwise the constructor throws
                                // and the catch block handles it.
                                Guid formGuid = new Guid(formid);
                                attachment.File_Id = fileid;
                                attachment.FORMID = formGuid;
                                attachment.Created_On = DateTime.Now;
                                AttachmentService.Insert(attachment);
                            }

                            // Ids are comma-terminated, so two uploads yield "id1,id2,".
                            fileids += fileid + ",";
                        }
                    }
                    this.datenew = new { fileids = fileids };
                    // Database inserts commit only here, after every file is processed; an
                    // exception skips this call, so disposal rolls them back.
                    trans.Complete();
                }
                catch (Exception ex)
                {
                    // The response still reports success: true, with this error code and whatever
                    // datenew held.
                    message = Enum_Message.Error_Attachment_Upload;
                    LogHelper.WriteLog("Post_Upload_Attachment:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);

                }
                finally
                {
                    trans.Dispose();
                }
            }
            return APIResult.ResponseJson(success: true, code: message, msg: status, result: this.datenew);
        }

        [HttpPost]
        public string FileRemove(string fileid)
        {
            if (string.IsNullOrEmpty(fileid))
            {
                message = Enum_Message.Error_Attachment_FileId;
            }
            else
            {
                // A value that is not a Guid throws here, outside any handler.
                Guid fileId = new Guid(fileid);
                // Adds the rows deleted from both tables, so the result is zero only when neither
                // table had a row for this id.
                int filecount = FileManagerService.Delete(u => u.File_Id == fileId) + AttachmentService.Delete(u => u.File_Id == fileId);
                if (filecount <= 0)
                {
                    message = Enum_Message.Error_Attachment_Remove;
                }
            }
            return APIResult.ResponseJson(success: true, code: message, msg: status, result: this.datenew);
        }

        [HttpGet]
        [AllowAnonymous]
        public HttpResponseMessage Get_Download_Attachment(string fileid)
        {
            Guid fileId = new Guid(fileid);
            FS_FileManager fileManager = FileManagerService.FindEntityByNoTracking(u => u.File_Id == fileId);
            if (fileManager == null)
            {
                // A missing record gives 404 before any path is built.
                return Request.CreateResponse(HttpStatusCode.NotFound, Enum_Message.Error_Attachment_Not_Exist);
            }
            // The local folder is preferred; the share path is used only when the local setting is
            // missing.
            string serverPath = attachmentsPath;
			if (serverPath == null)
			{
				serverPath = AttachmentsSharePath;
			}
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            // Plain concatenation, so the configured folder must end with a separator, as in
            // "D:\att\" + id + ".pdf".
            string path = serverPath + fileManager.File_Id.ToString() + fileManager.File_Type;
            if (File.Exists(path))
            {
                // UTF-8 URL encoding with "+" replaced by "%20" keeps spaces, so "my file.pdf"
                // becomes "my%20file.pdf".
                string filename = HttpUtility.UrlEncode(fileManager.File_Name + fileManager.File_Type, Encoding.UTF8).Replace("+", "%20");
                FileStream fil = new FileStream(path, FileMode.Open);
                result.Content = new StreamContent(fil);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = filename
                };
            }
            else
            {
                // A record whose file is gone from disk also gets 404.
                result = Request.CreateResponse(HttpStatusCode.NotFound, Enum_Message.Error_Attachment_Not_Exist);
            }
            return result;
        }

        [HttpGet]
        public string Get_Attachment_List(string formid)
        {
            Guid formID = new Guid(formid);
            // Returns every attachment of the form, oldest first.
            var q = VAttachmentService.IQueryable(u => u.FORMID == formID).OrderBy(u => u.Created_On);
            this.datenew = new { returndata = new { data = q.ToList() } };
            return APIResult.ResponseJson(success: true, code: message, msg: status, result: this.datenew);
        }

        [HttpGet]
        public string Get_Attachment(string formid)
        {
            Guid formID = new Guid(formid);
            // Takes the earliest attachment, or null when the form has none, which is then
            // returned as data.
            var q = VAttachmentService.IQueryable(u => u.FORMID == formID).OrderBy(u => u.Created_On).FirstOrDefault();
            this.datenew = new { returndata = new { data = q } };
            return APIResult.ResponseJson(success: true, code: message, msg: status, result: this.datenew);
        }

    }
}
