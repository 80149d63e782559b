/*
 * Builds the downloadable packages for VCB order reviews and supplies the query, lookup and HTTP
 * helpers the order controller uses. generatePdfForOrderCustomerByNPOI fills a workbook template
 * from an order and its tech review row, saves it as a workbook and a PDF, gathers the diagram
 * files beside it and zips them per product. GenerateOrderVCBZips then packs the existing
 * per-product zips into one order-level zip per role under AttachmentsVCBPath/Project_Id/Order_NO.
 * IsNeedVCBReview and IsAccessory decide from the PG0–PG7 fields whether a product needs review.
 * ConcatWhere and ConcatOrderBy build list-query fragments whose parameters go into a list the
 * caller owns.
 */
namespace SPR.WebAPI.Controllers
{
    #region 引用
    using Ionic.Zip;
    using Newtonsoft.Json;
    using Spire.Xls;
    using EMSPR.Common;
    using EMSPR.IBLL;
    using EMSPR.Model;
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Data.SqlClient;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Web;
    using System.Web.Http;
    using System.Web.Mvc;
    using System.Security.Cryptography;
    using EMSPR.DALFactory;
    using EMSPR.IDAL;
    using System.Net.Http;
    using Swashbuckle.Swagger.Annotations;
    using System.Linq.Expressions;
    #endregion

    public partial class OrderVCBController : BaseApiController
    {
        /// <summary>
        /// Read from appSettings each time a controller instance is created; attachmentsVCBPath is
        /// used with Path.Combine and also as a plain string prefix when the illustrative diagram
        /// is copied, so for that copy it must end with a path separator.
        /// </summary>
        public string attachmentsVCBPath = ConfigurationManager.AppSettings["AttachmentsVCBPath"];
        public string vcbProcessTemplateName = ConfigurationManager.AppSettings["VCBProcessTemplateName"];
        public string LPCOCLogin = ConfigurationManager.AppSettings["LPCOCLogin"];

        private string Role_COC = "工厂coc";
        private string[] RoleMark_ExternalUser = new string[] { "VCB_Distributor", "PabOrder_Dis", "分销商采购", "分销商PDP专员", "分销商销售", "分销商商务" };
        private string Role_Sales = "SALES";
        private string Role_Admin = "工厂OM";
        private string MASK_Admin = "Admin";

        private string FullTextSql = " and (Project_Name like @FullText or Sold_To_Name_CN like @FullText  or End_User_Name_CN like @FullText  or Pab_Name like @FullText  or Order_NO like @FullText  or Project_Id like @FullText  or a.Customer_No like @FullText  or Currency like @FullText  or Total_Net_Price like @FullText  or Created_Date like @FullText  or Process_End_Date like @FullText  or Requested_Discount_Off like @FullText  or Final_Discount_Off like @FullText  )";

        /// <summary>
        /// Reads finalCustomer.xlsx from parentPath and writes product_Id.xlsx, product_Id.pdf and
        /// product_Id.zip into that same folder, together with any diagram files it collects.
        /// </summary>
        private void generatePdfForOrderCustomerByNPOI(string parentPath, Proc_Order order,string product_Id,string Order_DT_Id)
        {
            string templatePath = Path.Combine(parentPath, "finalCustomer.xlsx");

            // An order with no Project_Id falls back to its Order_NO, so the review lookup below
            // still has a key to match on.
            var projectId = order.Project_Id == null ? order.Order_NO : order.Project_Id;
            Workbook wbTemplate = new Workbook();
            wbTemplate.LoadFromFile(templatePath);
            Worksheet sheetTemplate = wbTemplate.Worksheets[0];
            // Spire.Xls indexes cells as [row, column] starting at 1, so every fixed coordinate
            // here must match the template layout.
            sheetTemplate[3, 8].Value = order.Project_Name;
            sheetTemplate[3, 5].Value = order.Order_NO;
            sheetTemplate.PageSetup.LeftFooter = "SPR Order:" + order.Order_NO + "       MLFB: " + product_Id;
            sheetTemplate.PageSetup.CenterFooter = "";

            EMSPR.IBLL.IWF_Tech_ReviewService db = WFTechReviewService;
            string sql = "select * from WF_Tech_Review where Project_Id=@Project_Id and Order_NO=@Order_NO and Order_DT_Id = @Order_DT_Id and Round = @Round";
            // Only the first matching review is used; an empty result makes the [0] index fail
            // before any file is saved.
            WF_Tech_Review review = db.FindList(sql, new SqlParameter("@Project_Id", projectId),
                new SqlParameter("@Order_NO", order.Order_NO),new SqlParameter("@Order_DT_Id", Order_DT_Id),
                new SqlParameter("@Round", order.Round))[0];


            // Row 4 column 8 shows the initial quantity of this single order line, while column 5
            // shows the total that getTotalQty returns for the whole order and round.
            sheetTemplate[4, 8].Text = Convert.ToString(DbHelperSQL.ExecuteScalar("select Initial_Qty from Proc_Order_DT where FORMID=@FORMID and id = @Order_DT_Id",
                new SqlParameter("@FORMID", order.FORMID),new SqlParameter("@Order_DT_Id", Order_DT_Id)));
            sheetTemplate[4, 5].Text = getTotalQty(order.Order_NO, order.Round);

            // A value of 1 ticks the box captioned 标准, any other non-null value ticks 非标准, and
            // null leaves both boxes as the template has them.
            if (review.Is_Standard != null)
            {
                if (review.Is_Standard == 1)
                {
                    SetSheetCheckBoxState(sheetTemplate, "标准", true);
                }
                else
                {
                    SetSheetCheckBoxState(sheetTemplate, "非标准", true);

                }
            }
            var diagramNo1 = review.Diagram_No1_Name;
            if (!string.IsNullOrEmpty(diagramNo1))
            {
                // Only the last extension is removed, so "AB-12.v2.pdf" becomes "AB-12.v2" and a
                // name with no dot is kept whole; the result is then copied into two more cells.
                sheetTemplate[33, 5].Text = diagramNo1.Contains(".") ? diagramNo1.Substring(0, diagramNo1.LastIndexOf('.')) : diagramNo1;
                sheetTemplate[33, 10].Text =sheetTemplate[33, 5].Text;
                sheetTemplate[40, 5].Text = sheetTemplate[33, 5].Text;

            }

            var diagramNo2 = review.Diagram_No2_Name;
            if (!string.IsNullOrEmpty(diagramNo2))
            {
                sheetTemplate[34, 5].Text = diagramNo2.Contains(".") ? diagramNo2.Substring(0, diagramNo2.LastIndexOf('.')) : diagramNo2;
            }

            // When Is_Standard is 0 this cell takes Sec_Diagram_NO (or ""); for 1 or null it
            // repeats whatever the second diagram cell holds.
            sheetTemplate[41, 5].Text = review.Is_Standard == 0 ? (review.Sec_Diagram_NO == null ? "" : review.Sec_Diagram_NO) : sheetTemplate[34,5].Text == null ? "" : sheetTemplate[34, 5].Text;

            if (review.Draft_Name != null)
            {
                sheetTemplate[34, 10].Text = review.Draft_Name;
            }
            if (review.Special_Require_Desc != null)
            {
                sheetTemplate[35, 10].Text = review.Special_Require_Desc;
            }
            if (review.User_No1_Time != null)
            {
                sheetTemplate[36, 10].Text = review.User_No1_Time.Value.ToString("yyyy/MM/dd HH:mm:ss");
            }
            // The second approver's name and time are written only when both are present, so a
            // name without a time leaves both cells blank.
            if (review.User_No2_Name != null)
            {
                if (review.User_No2_Time != null)
                {
                    sheetTemplate[40, 10].Text = review.User_No2_Name;
                    sheetTemplate[41, 10].Text = review.User_No2_Time.Value.ToString("yyyy/MM/dd HH:mm:ss");
                }
            }

            string comment = string.IsNullOrEmpty(review.Comment) ? "" : review.Comment;

            string attachments = null;

            sheetTemplate[42, 5].Text = string.IsNullOrEmpty(attachments) ? (comment + " ") : (string.Format("{0}\nOrder {1}中包含以下附件：\n{2}", comment, order.Order_NO, attachments));
            sheetTemplate[43, 5].Text = (review.User_No3_Time != null ? review.User_No3_Time.Value.ToString("yyyy/MM/dd HH:mm:ss") : "");
            sheetTemplate[43, 10].Text = (review.User_No3_Name != null ? review.User_No3_Name : "");
            sheetTemplate[47, 3].Value = ConfigurationManager.AppSettings["VCBTraining"];
            

            // The PDF is the file that goes into the product zip; the workbook copy stays in the
            // folder.
            wbTemplate.SaveToFile(Path.Combine(parentPath, product_Id + ".xlsx"), FileFormat.Version97to2003);
            wbTemplate.SaveToFile(Path.Combine(parentPath, product_Id + ".pdf"), FileFormat.PDF);

            // The returned values are treated as file names inside parentPath; GenerateZip skips a
            // null name and any name with no matching file.
            var diagram_No1_File_Name = DownloadDiagramFromSPR(review.Diagram_No1_Name + ".pdf", parentPath, review.Diagram_No1_Path);
            var diagram_No2_File_Name = DownloadDiagramFromSPR(review.Diagram_No2_Name + ".pdf", parentPath, review.Diagram_No2_Path);
            if(review.Illustrative_Diagram_Path != null)
            {
                // For a non-standard review that has an illustrative diagram, that file replaces
                // the second diagram in the zip; its name is the text after the last '/', e.g.
                // "/P1/O7/sketch.png" gives "sketch.png".
                if (review.Is_Standard != null && review.Is_Standard != 1)
                {
                    diagram_No2_File_Name = review.Illustrative_Diagram_Path.Substring(review.Illustrative_Diagram_Path.LastIndexOf("/")+1);
                    // The file is copied in only when its stored path does not contain the order
                    // number; otherwise the zip picks it up only if it already exists in
                    // parentPath.
                    if (!review.Illustrative_Diagram_Path.Contains(order.Order_NO))
                    {
                        // Slashes become backslashes and the leading separator is trimmed, so the
                        // stored path is appended to attachmentsVCBPath as a relative path; an
                        // existing copy is overwritten.
                        File.Copy(attachmentsVCBPath + review.Illustrative_Diagram_Path.Replace("/", "\\").TrimStart('\\'), parentPath + "\\" + diagram_No2_File_Name, true);
                    }
                }
            }
            GenerateZip(parentPath, new string[] { product_Id + ".pdf", diagram_No1_File_Name, diagram_No2_File_Name }, product_Id + ".zip");
        }

        /// <summary>
        /// Writes the CoC zip first and then the customer zip, and returns
        /// "/Project_Id/Order_NO/Order_NO" without an extension, e.g. "/P1/O7/O7", which is the
        /// shared start of both zip paths.
        /// </summary>
        private string GenerateOrderVCBZips(Proc_Order order,List<WF_Tech_Review> reviews)
        {
            GenerateOrderVCBZips(order, reviews, "CoC");
            GenerateOrderVCBZips(order, reviews, "Customer");
            return string.Format("/{0}/{1}/{1}", order.Project_Id, order.Order_NO);
        }

        private void GenerateOrderVCBZips(Proc_Order order, List<WF_Tech_Review> reviews,string role)
        {
            // File.Create does not create directories, so this folder must already exist. A
            // failure here is logged below and rethrown to the caller.
            string zipParentPath = Path.Combine(attachmentsVCBPath, order.Project_Id, order.Order_NO);
            try
            {
                // The comparison ignores case, and any role other than CoC yields the customer
                // file names.
                bool isCoC = string.Equals(role, "CoC", StringComparison.OrdinalIgnoreCase);
                //向总的zip中添加zip
                string orderZip = order.Order_NO + (isCoC ? "_CoC" : "") + ".zip";
                //生成总的zip
                using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(Path.Combine(zipParentPath, orderZip))))
                {
                    zipStream.AlternateEncoding = System.Text.Encoding.UTF8;

                    byte[] entryOut = new byte[4096];
                   
                    //遍历reviews，生成文件
                    foreach (WF_Tech_Review review in reviews)
                    {
                        // Source path is
                        // AttachmentsVCBPath/Project_Id/Order_NO/{Order_DT_Id}_{Product_Id}/{Product_Id}[_CoC].zip;
                        // the entry name never carries _CoC, so both order zips use the same inner
                        // names.
                        var pp = Path.Combine(Path.Combine(attachmentsVCBPath, review.Project_Id, review.Order_NO, review.Order_DT_Id + "_" + review.Product_Id), review.Product_Id + (isCoC ? "_CoC" : "") + ".zip");
                        zipStream.PutNextEntry (review.Order_DT_Id + "_" + review.Product_Id + ".zip");
                        // A missing per-product zip makes OpenRead throw, and the catch below
                        // rethrows it, so every review's zip must exist before this runs.
                        using (FileStream fs = File.OpenRead(pp))
                        {
                            int nLength;
                            // The loop copies in 4096-byte chunks and stops after the read that
                            // returns 0; writing that final zero-length chunk adds nothing.
                            do
                            {
                                nLength = fs.Read(entryOut, 0, entryOut.Length);
                                zipStream.Write(entryOut, 0, nLength);
                            }
                            while (nLength > 0);
                        }
                    }
                    zipStream.Flush();
                    zipStream.Close();
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine("Exception during processing {0}", ee);
                throw;
            }
        }

        /// <summary>
        /// Entry names are stored as UTF-8, and the empty directory argument places every file at
        /// the archive root.
        /// </summary>
        private void GenerateZip(String parentPath, String[] srcFileNames, String zipFileName)
        {
            // Any failure is written to the console and rethrown to the caller.
            try
            {
               using (ZipFile zip = new ZipFile(System.Text.Encoding.UTF8))
                {
                    foreach (var srcFileName in srcFileNames)
                    {
                        if(srcFileName != null)
                        {
                            var fullFilePath = Path.Combine(parentPath, srcFileName);
                            if (System.IO.File.Exists(fullFilePath))
                            {
                                zip.AddFile(fullFilePath,"");
                            }
                        }
                        zip.Save(Path.Combine(parentPath, zipFileName));
                    }
                }
            }
            catch (Exception ee)
            {
                Console.WriteLine("Exception during processing {0}", ee);
                throw;
            }
        }

        /// <summary>
        /// Matches on the exact caption text and sets every checkbox with that caption; other boxes
        /// are left untouched, so ticking one caption does not clear the other.
        /// </summary>
        private void SetSheetCheckBoxState(Worksheet sheet, string name, bool isChecked)
        {
            for (int i = 0; i < sheet.CheckBoxes.Count; i++)
            {
                Spire.Xls.Core.ICheckBox cb = sheet.CheckBoxes[i];
                if (name.Equals(cb.Text))
                {
                    cb.CheckState = isChecked ? CheckState.Checked : CheckState.Unchecked;
                }
            }
        }

        private bool IsNeedVCBReview(Base_MLFB_MD mlfb)
        {
            // A product needs review only when PG6 is exactly "0" and no accessory pattern matches
            // it; a null PG6 never needs review.
            return string.Equals("0", mlfb.PG6) && !IsAccessory(mlfb);
        }

        /// <summary>
        /// Each Base_Accessories row is a pattern in which a null column matches anything; PG0 and
        /// PG1 are always tested, while a null PG2–PG7 on the product drops that test, e.g. a
        /// product with PG2 null matches a row whose PG2 is "X".
        /// </summary>
        private bool IsAccessory(Base_MLFB_MD mlfb)
        {
            List<SqlParameter> accessoryParameters = new List<SqlParameter>() {
                 new SqlParameter("@PG0", mlfb.PG0), new SqlParameter("@PG1", mlfb.PG1)
            };


            string accessorySql = "SELECT count(*)  FROM  Base_Accessories where (PG0 is null or PG0=@PG0) " +
                                  "AND (PG1 is null or PG1=@PG1)";
            if (mlfb.PG2 != null)
            {
                accessorySql += " AND (PG2 is null or PG2=@PG2)";
                accessoryParameters.Add(new SqlParameter("@PG2", mlfb.PG2));
            }
            if (mlfb.PG3 != null)
            {
                accessorySql += " AND (PG3 is null or PG3=@PG3)";
                accessoryParameters.Add(new SqlParameter("@PG3", mlfb.PG3));
            }
            if (mlfb.PG4 != null)
            {
                accessorySql += " AND (PG4 is null or PG4=@PG4)";
                accessoryParameters.Add(new SqlParameter("@PG4", mlfb.PG4));
            }
            if (mlfb.PG5 != null)
            {
                accessorySql += " AND (PG5 is null or PG5=@PG5)";
                accessoryParameters.Add(new SqlParameter("@PG5", mlfb.PG5));
            }
            if (mlfb.PG6 != null)
            {
                accessorySql += " AND (PG6 is null or PG6=@PG6)";
                accessoryParameters.Add(new SqlParameter("@PG6", mlfb.PG6));
            }
            if (mlfb.PG7 != null)
            {
                accessorySql += " AND (PG7 is null or PG7=@PG7)";
                accessoryParameters.Add(new SqlParameter("@PG7", mlfb.PG7));
            }

            // The count comes back as text and is compared with "0" as a string, so "2" gives true
            // and "0" gives false.
            return DbHelperSQL.ExecuteScalar(accessorySql, accessoryParameters.ToArray()).CompareTo("0") > 0;
        }

        /// <summary>
        /// Returns the review rows for each line of the order identified by orderId, limited to the
        /// order's current Round and to the given project; reviews from earlier rounds are left
        /// out.
        /// </summary>
        private List<WF_Tech_Review> GetReviewsByOrder(string projectId, int orderId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>
            {
                new SqlParameter("@ProjectId", projectId),new SqlParameter("@OrderId", orderId)
            };
            EMSPR.IBLL.IWF_Tech_ReviewService db = WFTechReviewService;
            string sql =
                "select WF_Tech_Review.* from Proc_Order a join Proc_Order_DT b on a.FORMID=b.FORMID inner join " +
                " WF_Tech_Review  on Order_DT_Id = b.id and WF_Tech_Review.Project_Id=@ProjectId and WF_Tech_Review.Order_NO=a.Order_NO and "+
                " WF_Tech_Review.Round=a.Round Where a.Id=@OrderId";
            List<WF_Tech_Review> reviews =
                db.FindList(sql, parameters.ToArray()).ToList();
            return reviews;
        }

        private string GetExternalCustomerNo(V_User_Info userInfo)
        {
            // The join with Base_Sold_To means a login whose customer number is absent there
            // yields no result.
            string sql = "select a.Customer_NO from Auth_External_User_Profile a join Base_Sold_To b on " +
                         "a.Customer_NO=b.Cusomer_NO where a.Login_ID=@Login_ID";
            // A null Login_ID is sent as an empty string, so the parameter always carries a value.
            var custNo = DbHelperSQL.ExecuteScalar(sql, new SqlParameter("@Login_ID", userInfo.Login_ID ?? ""));
            return custNo;
        }


        /// <summary>
        /// sortItem reaches the SQL text only when it names a public instance property of
        /// Proc_Order, matched ignoring case; otherwise rows come newest first, e.g. sortItem
        /// "order_no" with sortType "ASC" gives " order by order_no asc".
        /// </summary>
        private static string ConcatOrderBy(PageInfo pageInfo)
        {
            string orderBy = " order by Created_Date desc ";
            if (!string.IsNullOrEmpty(pageInfo.sortItem) &&
                new Proc_Order().GetType().GetProperty(pageInfo.sortItem, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) != null)
            {
                // Any sortType other than "asc" in any letter case gives descending order.
                orderBy = " order by " + pageInfo.sortItem + (pageInfo.sortType.ToLower() == "asc" ? " asc" : " desc");
            }
            return orderBy;
        }

        /// <summary>
        /// Each non-empty filter adds an " and ..." clause and its parameter to the caller's list,
        /// so the base query must already contain WHERE and the aliases a and b; empty inputs add
        /// nothing.
        /// </summary>
        private string ConcatWhere(string Project_Name, string Project_Id, string Order_No, string Sales_Name, string Submit_Date_Start,
            string Submit_Date_End, string Order_Requet_Type, string FullText, List<SqlParameter> list)
        {
            StringBuilder whereBuilder = new StringBuilder();
            if (!string.IsNullOrEmpty(Project_Name))
            {
                whereBuilder.Append(" and Project_Name like @Project_Name ");
                // Project_Name and FullText match anywhere through % wildcards, while Project_Id
                // and Order_No must match exactly.
                list.Add(new SqlParameter("@Project_Name", "%" + Project_Name + "%"));
            }
            if (!string.IsNullOrEmpty(Project_Id))
            {
                whereBuilder.Append(" and Project_Id = @Project_Id ");
                list.Add(new SqlParameter("@Project_Id", Project_Id));
            }
            if (!string.IsNullOrEmpty(Order_No))
            {
                whereBuilder.Append(" and a.Order_NO = @Order_No ");
                list.Add(new SqlParameter("@Order_No", Order_No));
            }
            if (!string.IsNullOrEmpty(Sales_Name))
            {
                // The salesperson name matches either b.User_Name_CN or Applicant through the same
                // parameter.
                whereBuilder.Append(" and (b.User_Name_CN = @Sales_Name OR Applicant = @Sales_Name) ");
                list.Add(new SqlParameter("@Sales_Name", Sales_Name));
            }
            if (!string.IsNullOrEmpty(Submit_Date_Start))
            {
                // Style 23 turns created_date into year-month-day text with the time dropped, so
                // the bounds compare as strings, must use that same form, and the end bound
                // includes the whole end day.
                whereBuilder.Append(" and convert(nvarchar(20),created_date,23) >= @Submit_Date_Start ");
               
                list.Add(new SqlParameter("@Submit_Date_Start", Submit_Date_Start));
            }
            if (!string.IsNullOrEmpty(Submit_Date_End))
            {
                whereBuilder.Append(" and convert(nvarchar(20),created_date,23) <= @Submit_Date_End ");
                list.Add(new SqlParameter("@Submit_Date_End", Submit_Date_End));
            }
            if (!string.IsNullOrEmpty(Order_Requet_Type))
            {
                whereBuilder.Append(" and Category = @Order_Requet_Type ");
                list.Add(new SqlParameter("@Order_Requet_Type", Order_Requet_Type));
            }
            if (!string.IsNullOrEmpty(FullText))
            {
                whereBuilder.Append(FullTextSql);
                list.Add(new SqlParameter("@FullText", "%" + FullText + "%"));
            }
            
            return whereBuilder.ToString();
        }

        /// <summary>
        /// Sends reqParams as a UTF-8 JSON body and returns the response text; ContentLength counts
        /// bytes, not characters, so "é" counts as 2.
        /// </summary>
        private string PostJson(string url, string reqParams)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] body = Encoding.UTF8.GetBytes(reqParams);
            request.ContentLength = body.Length;
            try
            {
                Stream outputStream = request.GetRequestStream();
                outputStream.Write(body, 0, body.Length);
                outputStream.Close();
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader mysr = new StreamReader(responseStream);
                string rStr = mysr.ReadToEnd();
                mysr.Close();
                return rStr;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.ToString());
                return null;
            }
        }
    }
}
