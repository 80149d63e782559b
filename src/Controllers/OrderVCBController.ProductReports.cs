/*
 * Fills Excel templates with breaker product data taken from a JSON object, using Spire.Xls
 * workbooks, and exports a finished product sheet. The two template methods each copy a template
 * into parentPath and write cells from the "Main_Tech" fields and the "Z Option Code" list, with
 * different layouts. Where a field has a value, they also tick the checkbox named by that field
 * key through SetSheetCheckBoxState. The PDF method reopens the final.xlsx written by the product
 * method, so it must run after that method for the same parentPath. It adds order, review and
 * sign-off data read from the database, then saves xlsx and pdf copies and zips them.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Http;
using EMSPR.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Spire.Xls;
using Spire.Xls.Core;
using Spire.Xls.Core.Spreadsheet.Collections;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderVCBController :BaseApiController
    {
        /// <summary>
        /// NPOI方式生成激活码
        /// </summary>
        /// <param name="template"></param>
        /// <param name="detailInfo"></param>
        /// <param name="parentPath"></param>
        private void generateExcelForProductByNPOI(string template, JObject detailInfo, string parentPath, string productId)
        { 
            // The template is copied and only the copy is edited, so the template stays unchanged
            // and any earlier final.xlsx in parentPath is overwritten.
            var finalTemplate = Path.Combine(parentPath, "final.xlsx");
            File.Copy(template, finalTemplate, true);
            Workbook workbook = new Workbook();
            workbook.LoadFromFile(finalTemplate);
            // Every cell below is addressed as sheet[row, column] on the first worksheet, so the
            // template layout must keep these positions.
            Worksheet sheet = workbook.Worksheets[0];
            //产品ID
            sheet[5, 5].Value = productId;
            // With a null detailInfo, only the product ID is written and the copy is saved
            // otherwise untouched.
            if (detailInfo != null)
            {
                //MLFB
                string mlfb = detailInfo["Main_Tech"]["MLFB"].ToString();
                // The dash at 12 is inserted first so that index 7 still points into the original
                // text; "ABCDEFGHIJKLMNOP" becomes "ABCDEFG-HIJKL-MNOP". An MLFB shorter than 12
                // characters makes Insert throw.
                sheet[3, 5].Value = mlfb.Insert(12, "-").Insert(7, "-");

                //option
                sheet[4, 5].Value = ChangeOption(detailInfo["Main_Tech"]["Option"].ToString());
                //断路器参数 额定电压/额定电流/开断时间
                string[] DLQ = detailInfo["Main_Tech"]["断路器参数"].ToString().Split(new string[]{"  "},StringSplitOptions.None);
                // The value is split on two spaces, so "A  B  C" gives three parts. Any other
                // count, such as single-space separators, leaves all three cells blank.
                if (DLQ.Length==3)
                {
                    // Columns 6, 7 and 9 take the parts in their original order, which differs
                    // from the customer sheet.
                    sheet[5, 6].Value = DLQ[0];
                    sheet[5, 7].Value = DLQ[1];
                    sheet[5, 9].Value = DLQ[2];
                }
                //储能电动机
                if (detailInfo["Main_Tech"]["储能电动机"] != null)
                {
                    // A missing key returns a C# null, so the outer check avoids calling ToString
                    // on it, while a JSON null or empty string is caught by IsNullOrEmpty.
                    string ndj = detailInfo["Main_Tech"]["储能电动机"].ToString();
                    if (!string.IsNullOrEmpty(ndj))
                    {
                        // The value is split after its first two characters: "ABxyz" puts "xyz" in
                        // column 7 and "AB" in column 9. A one-character value makes Substring
                        // throw, and a two-character one leaves column 7 empty. The optional
                        // device fields below follow the same split.
                        sheet[6, 7].Value = ndj.Substring(2);
                        sheet[6, 9].Value = ndj.Substring(0, 2);
                    }
                }

                //合闸电磁铁
                if (detailInfo["Main_Tech"]["合闸电磁铁"] != null)
                {
                    string hzdcx = detailInfo["Main_Tech"]["合闸电磁铁"].ToString();
                    if (!string.IsNullOrEmpty(hzdcx))
                    {
                        sheet[7, 7].Value = hzdcx.Substring(2);
                        sheet[7, 9].Value = hzdcx.Substring(0, 2);
                    }
                   
                }
                //分闸电磁铁
                if (detailInfo["Main_Tech"]["分闸电磁铁"] != null)
                {
                    string fzdcx = detailInfo["Main_Tech"]["分闸电磁铁"].ToString();
                    if (!string.IsNullOrEmpty(fzdcx))
                    {
                        sheet[8, 7].Value = fzdcx.Substring(2);
                        sheet[8, 9].Value = fzdcx.Substring(0, 2);
                    }
                }
                //辅助开关
                if (detailInfo["Main_Tech"]["辅助开关"] != null)
                {
                    // Auxiliary switch and secondary connection values are copied whole, with no
                    // split and no checkbox.
                    sheet[9, 7].Value = detailInfo["Main_Tech"]["辅助开关"].ToString();

                }
                //二次联接
                if (detailInfo["Main_Tech"]["二次联接"] != null)
                {
                    sheet[10, 7].Value = detailInfo["Main_Tech"]["二次联接"].ToString();
                }

                //带第二脱扣器(Y2)
                if (detailInfo["Main_Tech"]["带第二脱扣器(Y2)"] != null)
                {
                    string dedtkq = detailInfo["Main_Tech"]["带第二脱扣器(Y2)"].ToString();
                    if (!string.IsNullOrEmpty(dedtkq))
                    {
                        // The checkbox is ticked only when the field has a value. Otherwise it
                        // keeps its state from the template.
                        SetSheetCheckBoxState(sheet, "带第二脱扣器(Y2)", true);
                        sheet[12, 7].Value = dedtkq.Substring(2);
                        sheet[12, 9].Value = dedtkq.Substring(0, 2);
                    }
                    
                }
                //带欠电压脱扣器(Y7)
                if (detailInfo["Main_Tech"]["带欠电压脱扣器(Y7)"] != null)
                {
                    string qdytkq = detailInfo["Main_Tech"]["带欠电压脱扣器(Y7)"].ToString();
                    if (!string.IsNullOrEmpty(qdytkq))
                    {
                        SetSheetCheckBoxState(sheet, "带欠电压脱扣器(Y7)", true);
                        sheet[13, 7].Value = qdytkq.Substring(2);
                        sheet[13, 9].Value = qdytkq.Substring(0, 2);
                    }
                    
                }
                //带过电流脱扣器(Y4/Y5/Y41/Y42)
                if (detailInfo["Main_Tech"]["带过电流脱扣器(Y4/Y5/Y41/Y42)"] != null)
                {
                   string dgldtkq= detailInfo["Main_Tech"]["带过电流脱扣器(Y4/Y5/Y41/Y42)"].ToString();
                   if (!string.IsNullOrEmpty(dgldtkq))
                   {
                       SetSheetCheckBoxState(sheet, "带过电流脱扣器(Y4/Y5/Y41/Y42)", true);
                       sheet[14, 7].Value = dgldtkq.Substring(2);
                       sheet[14, 9].Value = dgldtkq.Substring(0, 2); 
                   }

                }
                //带合闸闭锁电磁铁(F1)
                if (detailInfo["Main_Tech"]["带合闸闭锁电磁铁(F1)"] != null)
                {
                    string dhzbdcx = detailInfo["Main_Tech"]["带合闸闭锁电磁铁(F1)"].ToString();
                    if (!string.IsNullOrEmpty(dhzbdcx))
                    {
                        SetSheetCheckBoxState(sheet, "带合闸闭锁电磁铁(F1)", true);
                        sheet[15, 7].Value = dhzbdcx.Substring(2);
                        sheet[15, 9].Value = dhzbdcx.Substring(0, 2);
                    }
                }
                //带手车电磁铁(Y0/Y11)
                if (detailInfo["Main_Tech"]["带手车电磁铁(Y0/Y11)"] != null)
                {
                    string dscdcx = detailInfo["Main_Tech"]["带手车电磁铁(Y0/Y11)"].ToString();
                    if (!string.IsNullOrEmpty(dscdcx))
                    {
                        SetSheetCheckBoxState(sheet, "带手车电磁铁(Y0/Y11)", true);
                        sheet[16, 7].Value = dscdcx.Substring(2);
                        sheet[16, 9].Value = dscdcx.Substring(0, 2);
                    }
                   
                }
                //带接地开关电磁锁(Y8)
                if (detailInfo["Main_Tech"]["带接地开关电磁锁(Y8)"] != null)
                {
                    string djkgdcs = detailInfo["Main_Tech"]["带接地开关电磁锁(Y8)"].ToString();
                    if (!string.IsNullOrEmpty(djkgdcs))
                    {
                        SetSheetCheckBoxState(sheet, "带接地开关电磁锁(Y8)", true);
                        sheet[17, 7].Value = djkgdcs.Substring(2);
                        sheet[17, 9].Value = djkgdcs.Substring(0, 2);
                    }
                }
                //进口防跳继电器(K1)
                if (detailInfo["Main_Tech"]["进口防跳继电器(K1)"] != null)
                {
                    // This field and the two after it are written whole instead of split into
                    // two-character prefix and remainder.
                    string djkgdcs = detailInfo["Main_Tech"]["进口防跳继电器(K1)"].ToString();
                    if (!string.IsNullOrEmpty(djkgdcs))
                    {
                        SetSheetCheckBoxState(sheet, "进口防跳继电器(K1)", true);
                        sheet[18, 7].Value = djkgdcs;
                    }
                   
                }
                //触头至锁孔距离(mm)
                if (detailInfo["Main_Tech"]["触头至锁孔距离(mm)"] != null)
                {
                    string ctzsk = detailInfo["Main_Tech"]["触头至锁孔距离(mm)"].ToString();
                    if (!string.IsNullOrEmpty(ctzsk))
                    {
                        SetSheetCheckBoxState(sheet, "触头至锁孔距离(mm)", true);
                        sheet[19, 7].Value = ctzsk;
                    }
                    
                }
                //脱扣信号(S6/S6,S7)
                if (detailInfo["Main_Tech"]["脱扣信号(S6/S6,S7)"] != null)
                {
                    string tkxh = detailInfo["Main_Tech"]["脱扣信号(S6/S6,S7)"].ToString();
                    if (!string.IsNullOrEmpty(tkxh))
                    {
                        SetSheetCheckBoxState(sheet, "脱扣信号(S6/S6,S7)", true);
                        sheet[20, 7].Value = tkxh;
                    }
                }

                //相距
                sheet[22, 5].Value = detailInfo["Main_Tech"]["相距"].ToString();
                //极距
                sheet[22, 8].Value = detailInfo["Main_Tech"]["极距"].ToString();
                //安装方式
                sheet[23, 4].Value = detailInfo["Main_Tech"]["安装方式"].ToString();
                //二次原理图
                string ecylt= detailInfo["Main_Tech"]["二次原理图"].ToString();
                // The diagram text is cut at its first "/" if one exists, and otherwise loses
                // everything from its last "."; "AB/CD.x" gives "AB", "X.Y.pdf" gives "X.Y", and
                // text with neither is kept. The PDF method may later overwrite this cell.
                sheet[23, 7].Text = ecylt.Contains("/") ? ecylt.Substring(0, ecylt.IndexOf('/')) : (ecylt.Contains(".") ? ecylt.Substring(0, ecylt.LastIndexOf('.')) : ecylt);
                //下极至底盘车/断路器距离
                sheet[24, 8].Value = detailInfo["Main_Tech"]["下极至底盘车/断路器距离"].ToString();
                //静触头直径
                sheet[25, 9].Value = detailInfo["Main_Tech"]["静触头直径"].ToString();

                //批量选择器性
                int z_option_row = 46;
                // Each Z option gets its own row from row 46 down, with PN in column 2 and
                // Description in column 3. A missing "Z Option Code" key throws here.
                foreach (var token in detailInfo["Z Option Code"].Children())
                {
                    sheet[z_option_row, 2].Value = token["PN"].ToString();
                    sheet[z_option_row, 3].Value = token["Description"].ToString();
                    z_option_row++;
                }
            }
            // Save writes back to the file the workbook was loaded from, which is the final.xlsx
            // copy that the PDF method reopens.
            workbook.Save();
        }
        /// <summary>
        /// 改变选项按3个为一组拼接
        /// </summary>
        /// <param name="option"></param>
        /// <returns></returns>
        private string ChangeOption(string option)
        {
            // Splits the option code into groups of three joined by "+": "ABCDEFGH" gives
            // "ABC+DEF+GH" and "ABCDEF" gives "ABC+DEF". A string of three characters or fewer,
            // including an empty one, is returned unchanged.
            StringBuilder optStr = new StringBuilder();
            int tempIndex = 0;
            // The loop runs while more than three characters remain, so the last group of one to
            // three characters is never followed by a "+".
            while (option.Length > 3)
            {
                optStr.Append(option.Substring(0, 3));
                optStr.Append("+");
                option = option.Substring(3);
                tempIndex += 3;
            }
            optStr.Append(option);
            return optStr.ToString();
        }

        /// <summary>
        /// NPOI方式生成给客户激活码
        /// </summary>
        /// <param name="template"></param>
        /// <param name="detailInfo"></param>
        /// <param name="parentPath"></param>
        /// <param name="productId"></param>
        private void generateExcelForProductCustomerByNPOI(string template, JObject detailInfo, string parentPath, string productId)
        {
            // A separate file name keeps this customer copy from overwriting the final.xlsx that
            // the PDF method reads.
            var finalTemplate = Path.Combine(parentPath, "finalCustomer.xlsx");
            File.Copy(template, finalTemplate, true);
            Workbook workbook = new Workbook();
            workbook.LoadFromFile(finalTemplate);
            Worksheet sheet = workbook.Worksheets[0];
            //产品ID
            sheet[5, 8].Value = productId;
            if (detailInfo != null)
            {
                //编号
                sheet[5, 5].Value = productId.Length > 8 ? productId.Substring(0, 8) : productId;

                //MLFB
                sheet[5, 8].Value = detailInfo["Main_Tech"]["MLFB"].ToString()+ detailInfo["Main_Tech"]["Option"].ToString();

                //断路器参数 额定电压/额定电流/开断时间
                string dlqcs = detailInfo["Main_Tech"]["断路器参数"].ToString();
                if (!string.IsNullOrEmpty(dlqcs))
                {
                    // This layout puts the third part in column 8 and the second in column 11,
                    // which swaps them compared with the product sheet.
                    string[] DLQ = detailInfo["Main_Tech"]["断路器参数"].ToString().Split(new string[] { "  " }, StringSplitOptions.None);
                    if (DLQ.Length == 3)
                    {
                        sheet[9, 5].Value = DLQ[0];
                        sheet[9, 8].Value = DLQ[2];
                        sheet[9, 11].Value = DLQ[1];
                    }
                }
                //安装方式
                sheet[10, 5].Value = detailInfo["Main_Tech"]["安装方式"].ToString();
                //间距
                sheet[10, 8].Value = detailInfo["Main_Tech"]["相距"].ToString();
                //极距
                sheet[10, 11].Value = detailInfo["Main_Tech"]["极距"].ToString();

                //下极至底盘车/断路器距离
                sheet[11, 5].Value = detailInfo["Main_Tech"]["下极至底盘车/断路器距离"].ToString();
                //静触头直径
                sheet[11, 8].Value = detailInfo["Main_Tech"]["静触头直径"].ToString();

                //储能电动机
                sheet[15, 5].Value = detailInfo["Main_Tech"]["储能电动机"].ToString();

                //合闸电磁铁
                sheet[15, 8].Value = detailInfo["Main_Tech"]["合闸电磁铁"].ToString();
                //分闸电磁铁
                sheet[15, 11].Value = detailInfo["Main_Tech"]["分闸电磁铁"].ToString();

                //辅助开关
                sheet[16, 5].Value = detailInfo["Main_Tech"]["辅助开关"].ToString();
                //二次联接
                sheet[16, 8].Value = detailInfo["Main_Tech"]["二次联接"].ToString();

                //带第二脱扣器(Y2)
                if (detailInfo["Main_Tech"]["带第二脱扣器(Y2)"] != null)
                {
                    // On this sheet, optional device values are written whole without the
                    // two-character split. Each field still ticks its checkbox only when it has a
                    // value.
                    string dedtkq = detailInfo["Main_Tech"]["带第二脱扣器(Y2)"].ToString();
                    if (!string.IsNullOrEmpty(dedtkq))
                    {
                        SetSheetCheckBoxState(sheet, "带第二脱扣器(Y2)", true);
                        sheet[20, 5].Value = dedtkq;
                    }
                   
                }
                //带欠电压脱扣器(Y7)
                if (detailInfo["Main_Tech"]["带欠电压脱扣器(Y7)"] != null)
                {
                    string qdytkq = detailInfo["Main_Tech"]["带欠电压脱扣器(Y7)"].ToString();
                    if (!string.IsNullOrEmpty(qdytkq))
                    {
                        SetSheetCheckBoxState(sheet, "带欠电压脱扣器(Y7)", true);
                        sheet[20, 10].Value = qdytkq;
                    }
                   
                }

                //带过电流脱扣器(Y4/Y5/Y41/Y42)
                if (detailInfo["Main_Tech"]["带过电流脱扣器(Y4/Y5/Y41/Y42)"] != null)
                {
                   string eddbhzlt= detailInfo["Main_Tech"]["带过电流脱扣器(Y4/Y5/Y41/Y42)"].ToString();
                   if (!string.IsNullOrEmpty(eddbhzlt))
                   {
                       SetSheetCheckBoxState(sheet, "带过电流脱扣器(Y4/Y5/Y41/Y42)", true);
                       sheet[21, 5].Value = eddbhzlt;
                   }
                    
                }
               
                //带合闸闭锁电磁铁(F1)
                if (detailInfo["Main_Tech"]["带合闸闭锁电磁铁(F1)"] != null)
                {
                   string dhzbsdctq= detailInfo["Main_Tech"]["带合闸闭锁电磁铁(F1)"].ToString();
                   if (!string.IsNullOrEmpty(dhzbsdctq))
                   {
                       SetSheetCheckBoxState(sheet, "带合闸闭锁电磁铁(F1)", true);
                       sheet[21, 10].Value = dhzbsdctq;
                   }
                    
                }
                //带手车电磁铁(Y0/Y11)
                if (detailInfo["Main_Tech"]["带手车电磁铁(Y0/Y11)"] != null)
                {
                    string dscctq = detailInfo["Main_Tech"]["带手车电磁铁(Y0/Y11)"].ToString();
                    if (!string.IsNullOrEmpty(dscctq))
                    {
                        SetSheetCheckBoxState(sheet, "带手车电磁铁(Y0/Y11)", true);
                        sheet[22, 5].Value = dscctq; 
                    }
                }

                //进口防跳继电器(K1)
                if (detailInfo["Main_Tech"]["进口防跳继电器(K1)"] != null)
                {
                    string jkftjdqk= detailInfo["Main_Tech"]["进口防跳继电器(K1)"].ToString();
                    if (!string.IsNullOrEmpty(jkftjdqk))
                    {
                        SetSheetCheckBoxState(sheet, "进口防跳继电器(K1)", true);
                        sheet[22, 10].Value = jkftjdqk;
                    }
                    
                }
                //触头至锁孔距离(mm)
                if (detailInfo["Main_Tech"]["触头至锁孔距离(mm)"] != null)
                {
                   string ctzsk= detailInfo["Main_Tech"]["触头至锁孔距离(mm)"].ToString();
                   if (!string.IsNullOrEmpty(ctzsk))
                   {
                       SetSheetCheckBoxState(sheet, "触头至锁孔距离(mm)", true);
                       sheet[23, 5].Value = ctzsk;
                   }
                }
              
                //脱扣信号(S6/S6,S7)
                if (detailInfo["Main_Tech"]["脱扣信号(S6/S6,S7)"] != null)
                {
                    string tkxh = detailInfo["Main_Tech"]["脱扣信号(S6/S6,S7)"].ToString();
                    if (!string.IsNullOrEmpty(tkxh))
                    {
                        SetSheetCheckBoxState(sheet, "脱扣信号(S6/S6,S7)", true);
                        sheet[23, 10].Value = tkxh;
                    }
                   
                }

                //批量选择器性
                foreach (var item in detailInfo["Z Option Code"].Children())
                {
                    // All Z options are appended to the existing text of one cell as "PN:
                    // Description" followed by four spaces, so two options give "P1: D1    P2: D2
                    // ".
                    sheet[28, 3].Value += item["PN"].ToString() + ": " + item["Description"].ToString() + "    ";
                }
       
            }
            // Saves back to finalCustomer.xlsx, the copy loaded above.
            workbook.Save();
        }
        /// <summary>
        /// NPOI方式生成产品PDF签印版
        /// </summary>
        /// <param name="parentPath"></param>
        /// <param name="order"></param>
        /// <param name="product_Id"></param>
        private void generatePdfForOrderByNPOI(string parentPath, Proc_Order order, string product_Id, string Order_DT_Id)
        {
            // Reads the final.xlsx that the product method saved, so that file must already exist
            // in parentPath.
            var src = Path.Combine(parentPath, "final.xlsx");
            // When the order has no Project_Id, the order number is used in its place as the key
            // for both review queries.
            string projectId = order.Project_Id == null ? order.Order_NO : order.Project_Id;
            Workbook workbook = new Workbook();
            workbook.LoadFromFile(src);
            Worksheet sheet = workbook.Worksheets[0];
            // Reads the sort number and initial quantity of one order detail line. If no row
            // matches, Rows[0] throws.
            var data20 = pc.ExecuteDataTable("select Sort_No, Initial_Qty from Proc_Order_DT where FORMID=@FORMID and id = @Order_DT_Id", new SqlParameter("@FORMID", order.FORMID), new SqlParameter("@Order_DT_Id", Order_DT_Id));
            // The left footer becomes "<order number>-<sort number>", and the right footer holds
            // the current local time.
            sheet.PageSetup.LeftFooter = string.Format("{0}-{1}", order.Order_NO, data20.Rows[0]["Sort_No"]);
            sheet.PageSetup.RightFooter = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            //工程名称
            sheet[4, 3].Value = string.Format("{0}/{1}", order.Sold_To_Name_CN, order.Project_Name);
            //所属订单合同
            var arbeg = WFTechReviewService.FindList("select * from WF_Tech_Review where Project_Id=@Project_Id and Order_NO=@Order_NO and Order_DT_Id = @Order_DT_Id and Round = @Round",
                new SqlParameter("@Project_Id", projectId),
                new SqlParameter("@Order_NO", order.Order_NO),
                new SqlParameter("@Order_DT_Id", Order_DT_Id),
               new SqlParameter("@Round", order.Round))[0];
            //产品数量
            sheet[6, 2].NumberValue = double.Parse(Convert.ToString(data20.Rows[0]["Initial_Qty"]));
            // The quoted text in the format is shown as a label while the cell keeps a plain
            // number, so 5 shows as the label followed by 5.
            sheet[6, 2].NumberFormat = "\"数量\"    0";
            // getTotalQty returns text that is parsed as a number here. Round.Value throws if the
            // order has no round.
            sheet[6, 3].NumberValue = double.Parse(getTotalQty(order.Order_NO, order.Round.Value, false));
            sheet[6, 3].NumberFormat = "\" / 总数量\"   0";
            // An Is_Standard value of 0 takes the diagram number as stored. Any other value takes
            // Diagram_No2_Name cut at its last ".". Both overwrite the text written into this cell
            // by the product method.
            if (arbeg.Is_Standard == 0)
            {
                if (arbeg.Sec_Diagram_NO != null)
                {
                    //标准 二次系统反联接图编号
                    sheet[23, 7].Text = arbeg.Sec_Diagram_NO;
                }

            }
            else
            {
                //非标准 二次系统反联接图编号
                if (arbeg.Diagram_No2_Name != null)
                {
                    // "D1.2.pdf" becomes "D1.2", and a name without a "." is kept whole.
                    sheet[23, 7].Text = arbeg.Diagram_No2_Name.Contains(".") ? arbeg.Diagram_No2_Name.Substring(0, arbeg.Diagram_No2_Name.LastIndexOf('.')) : arbeg.Diagram_No2_Name;
                }
            }
            //产品开发日期
            sheet[26, 5].Text = arbeg.Update_On.Value.ToString("yyyy-MM-dd");
            //产品签印人 签印时间
            var hisLog = WFTechReviewHisService.FindList(@"select * from WF_Tech_Review_His where Project_Id=@Project_Id and Order_NO=@Order_NO and Product_Id = @Product_Id and Status=3 order by Action_Time desc", new SqlParameter("@Project_Id", projectId), new SqlParameter("@Order_NO", order.Order_NO), new SqlParameter("@Product_Id", product_Id));
            // The history is sorted newest first, so entry 0 is the latest Status 3 action. With
            // no entries, the cell keeps its template content.
            if (hisLog.Count > 0)
            {
                // The login ID has single quotes doubled before it is placed inside the quoted SQL
                // literal, and a null login becomes an empty string. The result reads as "<user
                // name> / <date>".
                sheet[26, 7].Text = pc.ExecuteScalar("select User_Name_CN from Auth_Internal_User_Profile where Login_ID ='" + (hisLog[0].User_Login_ID ?? "").Replace("'", "''") + "'") + " / " + hisLog[0].Action_Time.ToString("yyyy-MM-dd");
            }
            string comment = string.IsNullOrEmpty(arbeg.Comment) ? "" : arbeg.Comment;
            string qtext = GetOrderAccessory(order);
            // Without accessories, only the review comment is shown. Otherwise the comment is
            // followed by a line naming the order and then the accessory text.
            sheet[30, 2].Value = string.IsNullOrEmpty(qtext) ? comment : string.Format("{0}\nOrder {1} 中包含以下附件：\n{2}", comment, order.Order_NO, qtext);

            // The filled sheet is saved under new names, so final.xlsx on disk keeps the content
            // written by the product method.
            workbook.SaveToFile(Path.Combine(parentPath, product_Id + "_CoC.xlsx"), ExcelVersion.Version2013);
            workbook.SaveToFile(Path.Combine(parentPath, product_Id + "_CoC.pdf"), Spire.Xls.FileFormat.PDF);
            // Bundles the two files just saved into "<product_Id>_CoC.zip" in the same folder.
            GenerateZip(parentPath, new string[]{product_Id + "_CoC.xlsx", product_Id + "_CoC.pdf" }, product_Id + "_CoC.zip");
        }
    }
}
