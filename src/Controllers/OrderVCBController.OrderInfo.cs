/*
 * Serves the technical-review screens for an order: order and product details, an Excel export of
 * the product lines, per-product review details and drawing-file uploads. Each endpoint first
 * resolves the order's highest Round through GetOrderRound, then queries Proc_Order, Proc_Order_DT
 * and WF_Tech_Review for that round only. Role checks on currentUserInfo decide which view code
 * goes to the client and, in one query, which archive name suffix is used. Results are put into
 * the controller's message, status and datenew members and serialized by APIResult. Uploaded files
 * and exports are written below attachmentsVCBPath, and IsUnderDirectory checks the paths first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using EMSPR.Common;
using SPR.WebAPI.Models;
using Newtonsoft.Json.Linq;
using EMSPR.Model.Enum;
using EMSPR.Model;
using EMSPR.IBLL;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderVCBController : BaseApiController
    {
        [HttpGet]
        public string Get_VCBOrderInfo(string Order_NO)
        {
            var userinfo = currentUserInfo.GetUserInfo();
            var currentRoles = currentUserInfo.GetAuthRoleOrg();

            // Role_Name is compared case-insensitively under the current culture, while Role_Mark
            // must exactly equal one entry of RoleMark_ExternalUser.
            bool isCOC = currentRoles.Any(u => string.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase));
            bool isManufacture = currentRoles.Any(u => Array.Exists<string>(RoleMark_ExternalUser, s => s.Equals(u.Role_Mark)));
            bool isSales = currentRoles.Any(u => string.Equals(u.Role_Name, Role_Sales, StringComparison.CurrentCultureIgnoreCase));

            //管理员可以查看所有订单
            bool isAdmin = Is_Admin(userinfo, currentRoles);
            // The order of the checks sets precedence: a user who is both COC and Sales gets "1",
            // a Sales user who is also an admin gets "3", and a user matching no role gets an
            // empty string.
            string view = isCOC ? "1" : isManufacture ? "2" : isSales ? "3" : isAdmin ? "4" : "";

            // A null round means max(round) found no Proc_Order row for this number; the reply
            // still passes true as its first argument, with er_NoOrder as the message.
            var orderRound = GetOrderRound(Order_NO);
            if (!orderRound.HasValue)
            {
                message = Enum_Message.er_NoOrder;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            //Order info
            string selectSql1 = "select Order_Tech_Status,Order_NO,Category Order_Requet_Type,Sold_To_Name_CN,Sold_To_Name_EN,Pab_Name,Project_Id,Project_Name,Case a.ApplicantType when 2 then c.User_Name_CN else b.User_Name_CN end as Sales_Name,Created_Date FROM Proc_Order a left outer join Auth_Internal_User_Profile b on a.Applicant=b.Login_ID  left outer join Auth_Internal_User_Profile c on a.ApplicantManager=c.Login_ID where Order_NO=@Order_NO AND Round=@Round";
            // The profile table is joined twice, so Sales_Name comes from the ApplicantManager
            // profile when ApplicantType is 2 and from the Applicant profile otherwise.
            DataTable dtOrder = pc.ExecuteDataTable(selectSql1,
                new SqlParameter[]{
                    new SqlParameter("@Order_NO", Order_NO),
                    new SqlParameter("@Round", orderRound)
                });

            //MLFB info
            string selectSql = "select c.Order_DT_Id, isnull(c.Status,5) as Product_Tech_Status,b.Sort_No,c.Is_Standard,b.Mlfb as Product_Id,b.Description as Product_Description,b.Initial_Qty " +
                ",CASE WHEN c.Product_Pdf_Location is not null THEN Concat(Product_Pdf_Location, '" + (isCOC | isAdmin ? "_CoC.zip" : ".zip") + "') ELSE '' END AS Product_Pdf_Location " +
                "from (Proc_Order a inner join Proc_Order_DT b on a.FORMID=b.FORMID) left join WF_Tech_Review c on (a.Project_Id=c.Project_Id or (a.Project_Id is null AND a.Order_NO=c.Project_Id)) and a.Order_NO=c.Order_NO and a.Round=c.Round and b.Mlfb=c.Product_Id AND b.Id=c.Order_DT_Id where a.Order_NO=@OrderNO AND a.Round=@Round order by b.Sort_No";
            // The archive suffix is built into the SQL text from the role flags, so COC or admin
            // users get Location + "_CoC.zip" and others Location + ".zip". Lines with no matching
            // review row still appear through the left join, with status 5, an empty PDF location
            // and sorting by Sort_No. The review row is matched by Project_Id, or by Order_NO held
            // in Project_Id when the order has no project.
            DataTable dtMLFBInfo = pc.ExecuteDataTable(selectSql,
                new SqlParameter[]{
                    new SqlParameter("@OrderNO", Order_NO),
                    new SqlParameter("@Round", orderRound)
                });

            // option carries the view code worked out above, so the client can tell COC, external,
            // sales and admin views apart.
            datenew = new
            {
                option = view,
                main = dtOrder,
                product_list = dtMLFBInfo
            };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_VCBExportMLFBList(string Order_NO)
        {
            var orderRound = GetOrderRound(Order_NO);
            if (!orderRound.HasValue)
            {
                message = Enum_Message.er_NoOrder;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            //Order info
            string selectSql1 = "select case c.Status" +
                "				       when 1 then N'待客户上传需求'" +
                "				       when 2 then N'待工厂CoC上传设计图'" +
                "				       when 3 then N'待客户最终反馈'" +
                "				       when 4 then N'技术确认完成'" +
                "				       else N'不需要VCB审核' end as 技术确认状态," +//0 is null
                "               b.Sort_No as 'No.'," +
                "               case c.Is_Standard" +
                "					   when 1 then N'标准图纸'" +
                "					   when 0 then N'非标准图纸'" +
                "					   else (case when c.id is null then '' else N'待确认' end) end as 类型," +
                "               b.Mlfb as 产品型号," +
                "               b.Initial_Qty as 申请数量," +
                "               b.Description as 产品描述 " +
                "from (Proc_Order a join Proc_Order_DT b on a.FORMID=b.FORMID) left join WF_Tech_Review c " +
                "on (a.Project_Id=c.Project_Id or (a.Project_Id is null AND a.Order_NO=c.Project_Id)) and a.Order_NO=c.Order_NO and b.Mlfb=c.Product_Id AND b.Id=c.Order_DT_Id AND a.Round=c.Round where a.Order_NO=@OrderNO AND a.Round=@Round order by b.Sort_No";
            // Review statuses 1 to 4 become readable labels, and any other value, including a line
            // with no review row, gets the "no VCB review needed" label. The type column is blank
            // when no review row exists and shows "pending" when a row exists but Is_Standard is
            // null. The column aliases become the sheet headers.
            DataTable dtOrderList = pc.ExecuteDataTable(selectSql1,
                new SqlParameter[]{
                    new SqlParameter("@OrderNO", Order_NO),
                    new SqlParameter("@Round", orderRound)
                });
            
            // The file name is the order number, an underscore and a timestamp down to the second,
            // so repeated exports of one order do not overwrite each other unless they fall in the
            // same second.
            string fileName = Order_NO + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xls";

            //Export excel
            ExcelHelper excelHelper = new ExcelHelper();
            string exportPath = Path.Combine(attachmentsVCBPath, "exports", "excel");
            // CreateDirectory does nothing if the folder already exists, so every export can call
            // it.
            Directory.CreateDirectory(exportPath);
            excelHelper.ExportToFile(Path.Combine(exportPath, fileName), dtOrderList);

            // The url is relative to attachmentsVCBPath and uses forward slashes, mirroring the
            // exports/excel folder built above.
            var exportResult = new
            {
                url = "exports/excel/" + fileName
            };

            return APIResult.ResponseJson(true, message, status, exportResult);
        }

        /// <summary>
        /// Anonymous callers may read this; it returns the raw VCBTraining app setting, or null
        /// when the key is absent.
        /// </summary>
        [AllowAnonymous]
        [HttpGet]
        public string Get_VCBTraining()
        {
            return System.Configuration.ConfigurationManager.AppSettings["VCBTraining"];
        }

        /// <summary>
        /// Returns the highest Round for the order number. ExecuteScalar yields a string here, and
        /// a null or empty result (no rows, as max over nothing is NULL) becomes null; a
        /// non-integer text would make int.Parse throw.
        /// </summary>
        private int? GetOrderRound(string orderNO)
        {
            var orderRoundSql = "select max(round) from Proc_Order where Order_NO=@Order_NO";
            string round = pc.ExecuteScalar(orderRoundSql,
                new SqlParameter[]{ 
                    new SqlParameter("@Order_NO", orderNO) 
                });
            if (string.IsNullOrEmpty(round))
            {
                return null;
            }
            return int.Parse(round);
        }

        /// <summary>
        /// The base is made absolute, stripped of trailing separators and given exactly one, so a
        /// base of "C:\att" accepts "C:\att\p\o" but rejects "C:\att2\x" and "C:\att\..\x", which
        /// resolves to "C:\x". The base folder itself is not counted as under itself. An empty base
        /// means the current directory.
        /// </summary>
        private static bool IsUnderDirectory(string path, string baseDir)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The status is compared as text: "2" counts as pending action only for COC users, and "1"
        /// or "3" only for external users; any other value returns false.
        /// </summary>
        private bool IsNeedAction(object status)
        {
            var currentRoles = currentUserInfo.GetAuthRoleOrg();
            bool isCOC = currentRoles.Any(u => string.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase));
            bool isExternalUserSales = currentRoles.Any(u => Array.Exists<string>(RoleMark_ExternalUser, s => s.Equals(u.Role_Mark)));
            //待工厂CoC上传设计图  && isCOC  2
            //待客户上传需求	       && 外部用户  1
            //待客户最终反馈	       && 外部用户  3
            return (status.ToString().Equals("2") & isCOC) || ((status.ToString().Equals("1")
                || status.ToString().Equals("3")) & isExternalUserSales);
        }

        /// <summary>
        /// Appends a string column and fills every existing row from the callback; DataTable throws
        /// if the column name is already taken.
        /// </summary>
        private void AddColumn(DataTable dt, string columnName, Func<DataRow, string> action)
        {
            dt.Columns.Add(columnName, typeof(String));
            foreach (DataRow row in dt.Rows)
            {
                row[columnName] = action.Invoke(row);
            }
        }

        //列可以输出非字符串类型
        private void UpdateColumn(DataTable dt, string columnName, Func<DataRow, string> action)
        {
            // A string column can be overwritten in place, but a typed column cannot hold the
            // callback's text. It is rebuilt through a temporary string column instead.
            if (dt.Columns[columnName].DataType.Equals(typeof(String)))
            {
                foreach (DataRow row in dt.Rows)
                {
                    row[columnName] = action.Invoke(row);
                }
            }
            else
            {
                // The replacement column is appended, so after the remove and rename the column
                // moves to the last position. A column already named columnName + "_tmp" would
                // clash here.
                var tmp = dt.Columns.Add(columnName + "_tmp");
                tmp.DataType = typeof(String);
                foreach (DataRow row in dt.Rows)
                {
                    row[columnName + "_tmp"] = action.Invoke(row);
                }
                //Remove column
                dt.Columns.Remove(columnName);
                //Override to new column
                dt.Columns[columnName + "_tmp"].ColumnName = columnName;
            }
        }

        /// <summary>
        /// The cell is read with "as string", so a non-string value (for example an integer status)
        /// becomes null and maps to the empty result like any unknown code.
        /// </summary>
        private string MappingOrderTechStatusType(DataRow row)
        {
            switch (row["技术确认状态"] as string)
            {
                case "0":
                    return "无需技术确认";

                case "1":
                    return "未开始";

                case "2":
                    return "进行中";

                case "3":
                    return "已完成";

                case "4":
                    return "已拒绝";
            }
            return "";
        }

        /// <summary>
        /// Only the three four-digit request codes are mapped; any other value, or a non-string
        /// cell, gives an empty string.
        /// </summary>
        private string MappingOrderRequetType(DataRow row)
        {
            switch (row["申请类型"] as string)
            {
                case "0001":
                    return "OEM";

                case "0002":
                    return "PROJECT";

                case "0003":
                    return "Channel Policy";
            }
            return "";
        }

        [HttpGet]
        public string Get_VCBProductInfo(string Project_Id, string Order_NO, string Product_Id, string Order_DT_Id)
        {
            var userinfo = currentUserInfo.GetUserInfo();
            var currentRoles = currentUserInfo.GetAuthRoleOrg();

            bool isCOC = currentRoles.Any(u => string.Equals(u.Role_Name, Role_COC, StringComparison.CurrentCultureIgnoreCase));
            bool isManufacture = currentRoles.Any(u => Array.Exists<string>(RoleMark_ExternalUser, s => s.Equals(u.Role_Mark)));
            bool isSales = currentRoles.Any(u => string.Equals(u.Role_Name, Role_Sales, StringComparison.CurrentCultureIgnoreCase));
            //管理员可以查看所有订单
            bool isAdmin = Is_Admin(userinfo, currentRoles);
            // Same role precedence as in Get_VCBOrderInfo: COC, then external user, then sales,
            // then admin.
            string view = isCOC ? "1" : isManufacture ? "2" : isSales ? "3" : isAdmin ? "4" : "";

            var orderRound = GetOrderRound(Order_NO);
            var product = GetVCBInfo(Project_Id, Order_NO, Order_DT_Id);
            if (product != null)
            {
                // Only when the review record is missing at least one diagram name is the
                // product's main technical data fetched to fill the gaps.
                if (string.IsNullOrEmpty(product.Diagram_No1_Name) || string.IsNullOrEmpty(product.Diagram_No2_Name))
                {
                    JObject main_tech_data = Get_MVCB_Tech_Data_Src(Product_Id);
                    if (main_tech_data != null && main_tech_data["Main_Tech"] != null)
                    {
                        // Each diagram is filled only if its name is still empty, so names already
                        // stored are never overwritten.
                        if (main_tech_data["Main_Tech"]["尺寸图"] != null && string.IsNullOrEmpty(product.Diagram_No1_Name))
                        {
                            var tmpMLFB = main_tech_data["Main_Tech"]["尺寸图"].ToString();
                            if (!string.IsNullOrEmpty(tmpMLFB) && tmpMLFB.Contains("."))
                            {
                                // The name is the text before the first '/', or, with no '/', the
                                // text before the last '.'. The extension is always taken after
                                // the last '.'. For example, "ABC/x.pdf" gives name "ABC" and path
                                // .../Dimension/ABC.pdf, and "ABC.dwg" gives "ABC" and
                                // .../Dimension/ABC.dwg.
                                product.Diagram_No1_Name = tmpMLFB.Contains("/") ? tmpMLFB.Substring(0, tmpMLFB.IndexOf('/')) : (tmpMLFB.Contains(".") ? tmpMLFB.Substring(0, tmpMLFB.LastIndexOf('.')) : tmpMLFB);
                                product.Diagram_No1_Path = "https://drawings.example/files/Drawing/Dimension/" + product.Diagram_No1_Name + "." + tmpMLFB.Substring(tmpMLFB.LastIndexOf(".") + 1);
                            }
                        }
                        if (main_tech_data["Main_Tech"]["二次原理图"] != null && string.IsNullOrEmpty(product.Diagram_No2_Name))
                        {
                            var tmpMLFB = main_tech_data["Main_Tech"]["二次原理图"].ToString();
                            if (!string.IsNullOrEmpty(tmpMLFB) && tmpMLFB.Contains("."))
                            {
                                // Same derivation as the dimension drawing, but under the
                                // Schematic folder.
                                product.Diagram_No2_Name = tmpMLFB.Contains("/") ? tmpMLFB.Substring(0, tmpMLFB.IndexOf('/')) : (tmpMLFB.Contains(".") ? tmpMLFB.Substring(0, tmpMLFB.LastIndexOf('.')) : tmpMLFB);
                                product.Diagram_No2_Path = "https://drawings.example/files/Drawing/Schematic/" + product.Diagram_No2_Name + "." + tmpMLFB.Substring(tmpMLFB.LastIndexOf(".") + 1);
                            }
                        }
                        // The record is saved whenever Main_Tech exists, even if neither diagram
                        // was changed.
                        WFTechReviewService.Update(product);
                    } 
                }
            }

            // The total is built from an int, so it holds only digits and can be placed straight
            // into the SELECT list below as a constant column.
            string total_qty = getTotalQty(Order_NO, orderRound);
            // Review rows for orders without a project store the order number as Project_Id,
            // matching the join rule used in the other queries.
            if (Project_Id == null)
            {
                Project_Id = Order_NO;
            }
            //订单头  a.Order_NO,a.Order_Tech_Status,b.Initial_Qty,
            string selectSql = "select a.Order_NO, a.Order_Tech_Status, b.Initial_Qty, " + total_qty + " as Total_Qty, b.Mlfb, a.Project_Name Project_Name_CN, a.Project_Name Project_Name_EN, b.Description from Proc_Order a join Proc_Order_DT b on a.FORMID=b.FORMID  where a.Order_NO=@Order_NO and a.Round=@Round and b.id=@Order_DT_Id";
            DataTable dtOrders = pc.ExecuteDataTable(selectSql,
                new SqlParameter[]{
                    new SqlParameter("@Order_NO", Order_NO),
                    new SqlParameter("@Round", orderRound),
                    new SqlParameter("@Order_DT_Id", Order_DT_Id)
                });

            //确认表
            string selectSql2 = "select User_No2_Name COC_Name, Status as Product_Tech_Status, WF_Tech_Review.* from WF_Tech_Review where Project_Id=@Project_Id and Order_NO=@Order_NO and Order_DT_Id=@Order_DT_Id and Round=@Round";
            // Returns the matching review rows with every WF_Tech_Review column, plus aliases for
            // the COC user name and the status under the names the client expects.
            DataTable dtContents = pc.ExecuteDataTable(selectSql2,
                new SqlParameter[]{ 
                    new SqlParameter("@Project_Id", Project_Id),
                    new SqlParameter("@Order_NO", Order_NO),
                    new SqlParameter("@Order_DT_Id", Order_DT_Id),
                    new SqlParameter("@Round", orderRound)
                });

            datenew = new
            {
                option = view,
                main = dtOrders,
                content_list = dtContents
            };
            return APIResult.ResponseJsonDatetime(true, message, status, datenew);
        }

        /// <summary>
        /// Overload that counts accessory lines too.
        /// </summary>
        private string getTotalQty(String Order_NO, int? round)
        {
            return getTotalQty(Order_NO, round, true);
        }
        /// <summary>
        /// Loads every line of the order round and looks up master data by MLFB, creating it
        /// through InitMLFBMD when absent. A line counts only if PG6 is "0" and, unless accessories
        /// are included, it is not an accessory. Lines with no master data at all are counted. For
        /// example, quantities 2 (PG6 "0"), 3 (PG6 "1") and 1 (no master data) give "3". No lines
        /// give "0", and a null Initial_Qty makes Value throw.
        /// </summary>
        private string getTotalQty(String Order_NO, int? round, bool includeAccessory)
        {
            string selectSql = "select b.* from Proc_Order a join Proc_Order_DT b on a.FORMID=b.FORMID where a.Order_NO=@Order_NO and a.Round=@Round";
            var list = OrderDtService.FindList(selectSql,
                            new SqlParameter[]{
                                new SqlParameter("@Order_NO", Order_NO),
                                new SqlParameter("@Round", round)
                            }).Where(dt =>
                            {
                                var mdDetail = BaseMlfbMdService.FindEntity(md => md.MLFB_Sort_Option.Equals(dt.Mlfb));
                                if (mdDetail == null)
                                {
                                    mdDetail = InitMLFBMD(dt.Mlfb);
                                }
                                //过滤掉非CoC授权的产品
                                if (mdDetail != null)
                                {
                                    return mdDetail.PG6 != null && mdDetail.PG6.Equals("0") && (includeAccessory || !IsAccessory(mdDetail));
                                }
                                else
                                {
                                    return true;
                                }
                            });

            //Sum qty
            int total_qty = list.Sum(dt => dt.Initial_Qty.Value);
            return "" + total_qty;
        }

        //get Accessory detail of Order
        private string GetOrderAccessory(Proc_Order order)
        {
            var Order_NO = order.Order_NO;
            var round = order.Round;
            string selectSql = "select b.* from Proc_Order a join Proc_Order_DT b on a.FORMID=b.FORMID where a.Order_NO=@Order_NO and a.Round=@Round";
            var list = OrderDtService.FindList(selectSql,
                            new SqlParameter[]{
                                new SqlParameter("@Order_NO", Order_NO),
                                new SqlParameter("@Round", round)
                            }).Where(dt =>
                            {
                                var mdDetail = BaseMlfbMdService.FindEntity(md => md.MLFB_Sort_Option.Equals(dt.Mlfb));
                                if (mdDetail == null)
                                {
                                    mdDetail = InitMLFBMD(dt.Mlfb);
                                }
                                //过滤掉非CoC授权的产品
                                if (mdDetail != null)
                                {
                                    return IsAccessory(mdDetail) && (mdDetail.PG2 == null
                                        || (!mdDetail.PG2.Equals("Import_VC_3TM_Fixed") && !mdDetail.PG2.Equals("Local_VCB_Accessory_Special")));
                                }
                                else
                                {
                                    return true;
                                }
                            });

            //Max MLFB length
            if (list.Count() > 0)
            {
                // Each row is the MLFB padded to the longest MLFB plus four spaces, then the
                // quantity left-aligned in five characters, then the description. For MLFBs "AB"
                // and "ABCD", "AB" gets six spaces and "ABCD" four, and quantity 10 becomes "10"
                // followed by three spaces. Rows are joined with "\n", and null is returned when
                // there are no rows.
                int? length = list.Max(dt => dt.Mlfb.Length);
                var res = list.Select(dt => String.Format("{0}{1}{2}{3}", dt.Mlfb, new String(' ', length.Value + 4 - dt.Mlfb.Length), dt.Initial_Qty.Value.ToString().PadRight(5), dt.Description)).ToList();
                return String.Join("\n", res.ToArray());
            }
            return null;
        }

        /// <summary>
        /// Only the first posted file is saved; any others in the request are ignored.
        /// </summary>
        [HttpPost]
        public string Post_VCBUploadFile(string Project_Id, string Order_NO, string Product_Id, string Order_DT_Id)
        {
            //Request Files.
            var files = System.Web.HttpContext.Current.Request.Files;
            if (files.Count <= 0)
            {
                message = Enum_Message.er_FileNotFound;
                return APIResult.ResponseJson(true, message, status, datenew);
            }

            var userinfo = currentUserInfo.GetUserInfo();
            var orderRound = GetOrderRound(Order_NO);
            if (!orderRound.HasValue)
            {
                message = Enum_Message.er_NoOrder;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            var product = GetVCBInfo(Project_Id, Order_NO, Order_DT_Id);

            //For Files Logic
            var file = files[0];
            // The folder path is built from request values, so the check below rejects values such
            // as ".." in Project_Id that would resolve outside attachmentsVCBPath.
            string dirdocs = Path.Combine(attachmentsVCBPath, Project_Id, Order_NO, Order_DT_Id + "_" + Product_Id);
            // The extension is the text after the last '.', or the whole file name if there is
            // none. An extension holding characters that are invalid in file names is rejected
            // with er_FileNotFound.
            string extension = file.FileName.Substring(file.FileName.LastIndexOf('.') + 1);
            if (!IsUnderDirectory(dirdocs, attachmentsVCBPath) || extension.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                message = Enum_Message.er_FileNotFound;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            if (!Directory.Exists(dirdocs))
            {
                Directory.CreateDirectory(dirdocs);
            }
            //Save file origin name
            //以 Status + LoginID + Time
            string disPlayName = file.FileName.Substring(file.FileName.LastIndexOf('\\') + 1);
            // The stored name is review status, login ID and tick count plus the extension, so two
            // uploads by the same user never share a name unless their ticks match. The client's
            // name is kept only as the display name.
            string saveName = string.Format("{0}_{1}_{2}.{3}", product.Status, userinfo.Login_ID, DateTime.Now.Ticks, extension);
            string savePath = Path.Combine(dirdocs, saveName);
            // The second check applies the same containment rule to the final file path against
            // the product folder.
            if (!IsUnderDirectory(savePath, dirdocs))
            {
                message = Enum_Message.er_FileNotFound;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            file.SaveAs(savePath);
            // The returned path is relative to attachmentsVCBPath and uses forward slashes,
            // whatever the server's separator.
            var relativePath = string.Format("/{0}/{1}/{2}/{3}", Project_Id, Order_NO, Order_DT_Id + "_" + Product_Id, saveName);
            datenew = new
            {
                filename = disPlayName,
                filepath = relativePath,
            };

            // Only this successful path sets Enum_HttpStatus.OK explicitly; the earlier returns
            // pass the current status unchanged.
            return APIResult.ResponseJson(true, message, Enum_HttpStatus.OK, datenew);
        }
    }
}
