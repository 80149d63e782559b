/*
 * Exposes two POST actions that look up an attachment's disk path by file id, then pull fields
 * from the file. Post_RecognizeOCR runs OCR on the file and checks that the sold-to, ship-to and
 * end-user names in the request appear on the lines labelled for them. Post_RecognizeCSV scans a
 * semicolon-delimited CSV for the row whose first column equals the request's DamexENo. Both wrap
 * their result with APIResult.ResponseJson and put the payload in datenew.
 */
using EMSPR.Common;
using EMSPR.Common.Orc;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Web.Http.ModelBinding;

namespace SPR.WebAPI.Controllers
{
    public partial class OcrController : BaseApiController
    {

        /// <summary>
        /// Responds with success only when all three labelled parties match; otherwise it reports
        /// the first party that failed, checked in sold-to, ship-to, end-user order.
        /// </summary>
        [HttpPost]
        public string Post_RecognizeOCR(dynamic obj)
        {
            if (obj == null) return APIResult.ResponseJson(false, Enum_Message.ERROR_SHOW, Enum_HttpStatus.ERROR_SERVER, null);
            // Single quotes are doubled because the id is spliced into a quoted SQL literal below,
            // so "a'b" becomes "a''b".
            string fileId = Convert.ToString((object)obj.FileId).Replace("'", "''");
            string sql = "select file_path+cast(file_id as nvarchar(128))+file_type from V_Attachment where file_id ='" + fileId + "'";
            // The query joins path, id and extension into one string, so the result is the full
            // file name, or null if no row matches.
            string ocrfilePath = (string)pc.ExecuteScalar(sql);
            LogHelper.WriteLog("drasarenE file path:" + ocrfilePath);
            List<string> pdfText = OcrHelper.RecognizeOcr(ocrfilePath);
            if (pdfText != null && pdfText.Count > 0)
            {
                var flag1 = false;
                var flag2 = false;
                var flag3 = false;
                // Maps each labelled line to its match result. Add throws if the same line text
                // occurs twice with one of these prefixes.
                Dictionary<string, Boolean> m = new Dictionary<string, Boolean>();
                foreach (string s in pdfText)
                {
                    if (s.StartsWith("Customer (Buyer)"))
                    {
                        // Spaces are removed from both sides before the substring test, so "ACME
                        // GmbH" matches a line containing "ACMEGmbH".
                        flag1 = Trim(s).Contains(Trim(obj.Sold_To_Name_EN.ToString()));
                        m.Add(s, flag1);
                    }
                    if (s.StartsWith("Recipient of Goods"))
                    {
                        flag2 = Trim(s).Contains(Trim(obj.Ship_To_Name_EN.ToString()));
                        m.Add(s, flag2);
                    }
                    if (s.StartsWith("Ultimate End-User"))
                    {
                        flag3 = Trim(s).Contains(Trim(obj.End_User_Name_EN.ToString()));
                        m.Add(s, flag3);
                    }
                }
                // The date and number are only taken once all three parties match.
                if (flag1 && flag2 && flag3)
                {
                    //第一行日期冒号对应字段值是否含值 无值就为空
                    var date = pdfText[0].Split(':').Length > 1 ? pdfText[0].Split(':')[1].ToString() : "";
                    //最后一行逗号对应字段值是否含值 无值就为空
                    var number = pdfText[pdfText.Count - 1].Split(',').Length > 1 ? pdfText[pdfText.Count - 1].Split(',')[1].ToString().Trim() : "";
                    // A line "Ref:12:30" gives date "12", because only the second colon part is
                    // kept and it is not trimmed.
                    datenew = new { date = date, number = number, data = pdfText };
                    // A last line "Total, 42" gives number "42".
                    return APIResult.ResponseJson(true, Enum_Message.OPERATOR_SUCCESS, Enum_HttpStatus.OK, datenew);
                }
                else
                {
                    datenew = new { indictor = m, data = pdfText };
                    // Only one failure is reported even when several flags are false.
                    if (!flag1)
                    {
                        return APIResult.ResponseJson(true, Enum_Message.SOLD_EXCEPTION, Enum_HttpStatus.OK, datenew);
                    }
                    else if (!flag2)
                    {
                        return APIResult.ResponseJson(true, Enum_Message.SHIP_EXCEPTION, Enum_HttpStatus.OK, datenew);
                    }
                    else if (!flag3)
                    {
                        return APIResult.ResponseJson(true, Enum_Message.END_EXCEPTION, Enum_HttpStatus.OK, datenew);
                    }
                }
            }
            // Reached when OCR returns null or no lines.
            return APIResult.ResponseJson(false, Enum_Message.ERROR_SHOW, Enum_HttpStatus.ERROR_SERVER, pdfText);
        }

        /// <summary>
        /// Removes ordinary spaces only; tabs and other whitespace remain.
        /// </summary>
        private String Trim(string original)
        {
            // Throws on null input, so a missing name in the request fails here.
            return original.Replace(" ", "");
        }

        /// <summary>
        /// Returns the matching row's last two columns as customer_number and csv_date.
        /// </summary>
        [HttpPost]
        public string Post_RecognizeCSV(dynamic obj)
        {
            // The same file-id lookup as the OCR action.
            if (obj == null) return APIResult.ResponseJson(false, Enum_Message.ERROR_SHOW, Enum_HttpStatus.ERROR_SERVER, null);
            string fileId = Convert.ToString((object)obj.FileId).Replace("'", "''");
            string sql = "select file_path+cast(file_id as nvarchar(128))+file_type from V_Attachment where file_id ='" + fileId + "'";
            string ocrfilePath = (string)pc.ExecuteScalar(sql);
            LogHelper.WriteLog("drasarenE file path:" + ocrfilePath);
            //处理非UTF-8格式的csv
            using (System.IO.TextReader reader = new StreamReader(ocrfilePath, Encoding.Default))
            {
                using (var csvReader = new CsvHelper.CsvReader(reader))
                {
                    //读取分号分割的Csv转换为string数组
                    //同样的在读取数据验证，之前这里报错是因为我Csv默认分割的是“，”所以没法转换
                    //所以要设置为“;”才能把每一行记录转化出来
                    csvReader.Configuration.Delimiter = ";";
                    // With quotes ignored, quote characters are kept as literal text and cannot
                    // protect a semicolon inside a field.
                    csvReader.Configuration.IgnoreQuotes=true;
                    //读取第一行
                    csvReader.Read();
                    //读取标题数组头部
                    csvReader.ReadHeader();
                    //定义错误数据
                    List<string> badRecord = new List<string>();

                    //添加错误记录到List
                    csvReader.Configuration.BadDataFound = context =>
                        {
                            // Registered after the header is read, so only data rows can be
                            // collected here.
                            badRecord.Add(context.RawRecord);
                        };
                    // The loop ends only when the parser returns null at end of file. Rows with a
                    // single field are skipped.
                    while (true)
                    {
                        string[] record = csvReader.Parser.Read();
                        if (record != null && record.Length > 1)
                        {
                            // NUL characters are stripped before comparing, so a first column
                            // "E\0123" still matches "E123".
                            if (record[0].ToString().Replace("\0", "") == obj.DamexENo.ToString())
                            {
                                // Indexes from the end, so rows need at least two fields, which
                                // the length check above guarantees.
                                datenew = new { customer_number = record[record.Length - 2].Replace("\0", ""), csv_date = record[record.Length - 1].Replace("\0", ""), data = record };
                                return APIResult.ResponseJson(true, Enum_Message.OPERATOR_SUCCESS, Enum_HttpStatus.OK, datenew);
                            }
                        }
                        else if (record == null)
                        {
                            break;
                        }
                    }
                }
            }
            // Reached when no row matches. The response still carries HTTP OK with an error
            // message.
            return APIResult.ResponseJson(true, Enum_Message.ERROR_SHOW, Enum_HttpStatus.OK, datenew);
        }
    }
}
