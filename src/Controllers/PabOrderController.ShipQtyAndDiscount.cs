/*
 * Lets users export an order's line items to Excel templates and upload filled-in sheets back, for
 * two kinds of data: ship quantities and discount factors. The export actions read rows of
 * V_PabOrder_DT for one formid, rename the columns to sheet headers through ExcelHelper and stream
 * the generated file as a download. The discount export first loads client-sent coefficients into
 * a temporary table and left-joins them in. Each upload action reads the first sheet of each
 * posted file, checks required cells, then sends one SQL batch that creates a timestamp-named
 * table, inserts the rows, selects them back sorted by Sort_No and drops the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.Http;
using System.Net;
using EMSPR.Common;
using Newtonsoft.Json;
using System.Text;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using EMSPR.DALFactory;
using System.IO;

namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, which concatenation and string.Format render as empty
        /// text, giving ''.
        /// </summary>
        private static string SqlEscape(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        [System.Web.Mvc.HttpPost]
        public HttpResponseMessage Post_PabShipQtyOutput(dynamic obj)
        {
            string formid = obj.formid;
            string reqNO = obj.Req_NO;
            // The constant 0 as ShipQty gives the exported sheet a ship-quantity column for the
            // user to fill in before uploading it again.
            string SearchSql = " select  Sort_No,Mlfb,Feedback_Qty,Has_Ship_Qty,Can_Ship_Qty,0 as ShipQty from V_PabOrder_DT where formid='" + SqlEscape(formid) + "' ORDER BY Sort_No";
            string colname = "Sort_No,Mlfb,Feedback_Qty,Has_Ship_Qty,Can_Ship_Qty";
            // RenameTable gets six headers in the same order as the six selected columns, so a
            // change to the select list needs a matching change here.
            string Exportcolname = "序号,订货号,数量,已发货数量,可发货数量,发货数量";
            /**查询数据****/
            DataTable dt = pc.ExecuteDataTable(SearchSql);
            // The same name is used to create the file and as the download name in the
            // Content-Disposition header.
            string fileName = reqNO + "物料清单" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excelhelper = new ExcelHelper();
            excelhelper.RenameTable(dt, Exportcolname);
            // ExportTemplate returns a file path, which is opened here and handed to StreamContent
            // to be read when the response is sent.
            var fs = new FileStream(excelhelper.ExportTemplate(fileName, dt, "PabOrder", "PabOrder_ShipQty.xlsx"), FileMode.Open);
            var result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(fs);
            // The octet-stream type plus an attachment disposition makes browsers save the file
            // rather than display it.
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result;
        }

        /// <summary>
        /// The JSON reply is built from the message, status and datenew fields, which the steps
        /// below set. No permanent table is written; the rows are only parsed by SQL Server and
        /// returned.
        /// </summary>
        [System.Web.Mvc.HttpPost]
        [System.Web.Mvc.AllowAnonymous]
        public string Post_Upload_ShipQty(string formid = "")
        {
            try
            {
                HttpFileCollection files = HttpContext.Current.Request.Files;
                // A request without files returns at once with the noFileUp message.
                if (files.Count <= 0)
                {
                    message = Enum_Message.noFileUp;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // Each named file is processed in turn and datenew is replaced each time, so with
                // several files only the last file's rows are returned.
                foreach (string key in files.AllKeys)
                {
                    HttpPostedFile file = files[key];
                    if (!string.IsNullOrEmpty(file.FileName))
                    {
                        ExcelHelper excelHelper = new ExcelHelper();
                        string strFilePath = "";
                        DataTable dtExcelList = excelHelper.GetExcelData(file, 0, ref strFilePath);//读取excel文件的第一页
                        // The names mirror the exported layout plus a remark column; the lookups
                        // below depend on these exact names.
                        excelHelper.RenameTable(dtExcelList, "Sort_No,Mlfb,Feedback_Qty,Has_Ship_Qty,Can_Ship_Qty,ShipQty,remark");
                        try
                        {
                            StringBuilder sbInsert = new StringBuilder();
                            // Millisecond precision keeps table names of concurrent uploads apart
                            // unless two start in the same millisecond.
                            string tableID = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                            // The drop statement is appended after the select in the batch, so the
                            // table still exists while it is read.
                            string sbDrop = string.Format(" if object_id('TMP_Pab_Order_ShipQty_" + tableID + "') is not null Begin drop table TMP_Pab_Order_ShipQty_" + tableID + " End;");
                            /***创建临时表**/
                            sbInsert.Append(" CREATE  TABLE TMP_Pab_Order_ShipQty_" + tableID + "\r\n                    (\r\n                      [ID] [int] IDENTITY(1,1) NOT NULL,\r\n                        Sort_No  int,\r\n                        Mlfb  NVARCHAR(100),\r\n                        Feedback_Qty  NVARCHAR(100),\r\n                        ShipQty  NVARCHAR(100)\r\n                    );");
                            #region 根据多条
                            if (dtExcelList.Rows.Count > 0)
                            {
                                for (int i = 0; i < dtExcelList.Rows.Count; i++)
                                {
                                    // A row missing Sort_No, Mlfb or ShipQty aborts the whole
                                    // upload with paboderdtisnull before any SQL runs;
                                    // Feedback_Qty may be blank.
                                    if (dtExcelList.Rows[i]["Sort_No"].ToString().Trim() == "" || dtExcelList.Rows[i]["Mlfb"].ToString().Trim() == ""
                                        || dtExcelList.Rows[i]["ShipQty"].ToString().Trim() == "")
                                    {
                                        message = Enum_Message.paboderdtisnull;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }
                                    // Every value goes in as N'...' text; Sort_No is an int
                                    // column, so SQL Server converts it, and a non-numeric sort
                                    // number fails the batch and ends in the catch below. "MLFB"
                                    // finds the Mlfb column because DataRow name lookup ignores
                                    // case.
                                    sbInsert.Append(string.Format(@" insert into TMP_Pab_Order_ShipQty_" + tableID + @" (Sort_No,Mlfb,Feedback_Qty,ShipQty) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}'); "
                                        , SqlEscape(dtExcelList.Rows[i]["Sort_No"]), SqlEscape(dtExcelList.Rows[i]["MLFB"].ToString()), SqlEscape(dtExcelList.Rows[i]["Feedback_Qty"]), SqlEscape(dtExcelList.Rows[i]["ShipQty"])));
                                }
                            }
                            string sbSelect = string.Format(@" select Sort_No,Mlfb,Feedback_Qty,ShipQty
				                                from {0}  order by Sort_No", "TMP_Pab_Order_ShipQty_" + tableID);
                            // One round trip runs create, inserts, select and drop; the returned
                            // table is the select's result. An empty sheet gives no inserts and an
                            // empty table.
                            DataTable ShipInfo = pc.ExecuteDataTable(sbInsert?.ToString() + sbSelect + sbDrop);

                            ShipInfo.AcceptChanges();
                            #endregion
                            datenew = new { dtOutput = ShipInfo };
                        }
                        catch (Exception ex)
                        {
                            // Errors for one file are logged and the loop moves on to the next
                            // file; no step in this method resets message afterwards, so the reply
                            // carries dbError.
                            message = Enum_Message.dbError;
                            LogHelper.WriteLog("Post_Upload_ShipQty:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-file SQL step, such as reading the posted files
                // or the sheet.
                message = Enum_Message.dbError;
                LogHelper.WriteLog("Post_Upload_ShipQty:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [System.Web.Mvc.HttpPost]
        public HttpResponseMessage Post_PabDiscountOffOutput(dynamic obj)
        {
            string formid = obj.formid;
            string reqNO = obj.Req_NO;
            // dtInfo arrives as JSON inside obj and is turned into PabOrderDtInfo items; only Id
            // and Discount_Coefficient are used below.
            List<PabOrderDtInfo> dtInfo = JsonConvert.DeserializeObject<List<PabOrderDtInfo>>(obj.dtInfo.ToString());


            StringBuilder sql = new StringBuilder();
            string tableID = DateTime.Now.ToString("yyyyMMddhhmmssfff");
            // Appended after the select so the table is dropped only once the join has been read.
            string sqlDrop = string.Format(@" if object_id('TMP_PabDiscountOffOutput_" + tableID + "') is not null Begin drop table TMP_PabDiscountOffOutput_" + tableID + " End;");
            /***创建临时表**/
            sql.Append(@" CREATE  TABLE TMP_PabDiscountOffOutput_" + tableID + @"
                    (
                       [ID] [int],
                       Discount_Coefficient NVARCHAR(100),
                    );");
            // One insert per client row; an empty list gives no inserts, and the join then returns
            // every line with a null coefficient.
            dtInfo.ForEach(o => {
                sql.Append(string.Format(@" insert into TMP_PabDiscountOffOutput_" + tableID + @" (ID, Discount_Coefficient) 
                                        values(N'{0}', N'{1}'); ",
                        SqlEscape(o.Id), SqlEscape(o.Discount_Coefficient)));
            });
            string SearchSql1 = string.Format(@" select {1} from (select a.*,b.Discount_Coefficient 
				                                from V_PabOrder_DT a
				                                left join {0} b on a.id=b.id 
				                                where a.formid='{2}') t ORDER BY t.Sort_No"
                    , "TMP_PabDiscountOffOutput_" + tableID, "Sort_No,Mlfb, Confirm_Delivery_Date,Discount_Coefficient", SqlEscape(formid));
            string colname = "Sort_No,Mlfb, Confirm_Delivery_Date,Discount_Coefficient";
            // Four headers for the four selected columns, in the same order.
            string Exportcolname = "序号,订货号,分销商确认交货日期,折扣后系数";
            /**查询数据****/
            DataTable dt = pc.ExecuteDataTable(sql?.ToString() + SearchSql1 + sqlDrop);
            string fileName = reqNO + "物料清单" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excelhelper = new ExcelHelper();
            excelhelper.RenameTable(dt, Exportcolname);
            // Same export path as the ship-quantity sheet, but with the discount template.
            var fs = new FileStream(excelhelper.ExportTemplate(fileName, dt, "PabOrder", "PabOrder_DiscountOff.xlsx"), FileMode.Open);
            var result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(fs);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result;
        }

        [System.Web.Mvc.HttpPost]
        [System.Web.Mvc.AllowAnonymous]
        public string Post_Upload_DiscountOff(string formid = "")
        {
            try
            {
                HttpFileCollection files = HttpContext.Current.Request.Files;
                if (files.Count <= 0)
                {
                    message = Enum_Message.noFileUp;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                foreach (string key in files.AllKeys)
                {
                    HttpPostedFile file = files[key];
                    if (!string.IsNullOrEmpty(file.FileName))
                    {
                        ExcelHelper excelHelper = new ExcelHelper();
                        string strFilePath = "";
                        DataTable dtExcelList = excelHelper.GetExcelData(file, 0, ref strFilePath);//读取excel文件的第一页
                        // The names follow the discount export layout plus a remark column.
                        excelHelper.RenameTable(dtExcelList, "Sort_No,Mlfb,Confirm_Delivery_Date,Discount_Factor,remark");
                        try
                        {
                            StringBuilder sbInsert = new StringBuilder();
                            string tableID = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                            string sbDrop = string.Format(" if object_id('TMP_Pab_Order_DiscountOff_" + tableID + "') is not null Begin drop table TMP_Pab_Order_DiscountOff_" + tableID + " End;");
                            /***创建临时表**/
                            sbInsert.Append(" CREATE  TABLE TMP_Pab_Order_DiscountOff_" + tableID + "\r\n                    (\r\n                      [ID] [int] IDENTITY(1,1) NOT NULL,\r\n                        Sort_No  INT,\r\n                        Mlfb  NVARCHAR(100),\r\n                        Confirm_Delivery_Date  NVARCHAR(100),\r\n                        Discount_Factor NVARCHAR(100)\r\n                    );");
                            #region 根据多条
                            if (dtExcelList.Rows.Count > 0)
                            {
                                for (int i = 0; i < dtExcelList.Rows.Count; i++)
                                {
                                    // All four cells are required; any blank one aborts the upload
                                    // with paboderdiscountisnull.
                                    if (dtExcelList.Rows[i]["Sort_No"].ToString().Trim() == "" || dtExcelList.Rows[i]["Mlfb"].ToString().Trim() == ""
                                        || dtExcelList.Rows[i]["Confirm_Delivery_Date"].ToString().Trim() == "" || dtExcelList.Rows[i]["Discount_Factor"].ToString().Trim() == "")
                                    {
                                        message = Enum_Message.paboderdiscountisnull;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }
									int Sort_No;
									// TryParse leaves 0 when parsing fails: "12" gives 12, but
									// "A3" gives 0, so a bad sort number is stored as 0 rather
									// than failing the batch.
									int.TryParse(dtExcelList.Rows[i]["Sort_No"].ToString(),out Sort_No);
                                    // Sort_No is the parsed int, so it needs no quote doubling;
                                    // the other three cells go through SqlEscape.
                                    sbInsert.Append(string.Format(@" insert into TMP_Pab_Order_DiscountOff_" + tableID + @" (Sort_No,Mlfb,Confirm_Delivery_Date,Discount_Factor) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}' ); "
                                        , Sort_No, SqlEscape(dtExcelList.Rows[i]["MLFB"].ToString()), SqlEscape(dtExcelList.Rows[i]["Confirm_Delivery_Date"]), SqlEscape(dtExcelList.Rows[i]["Discount_Factor"])));
                                }
                            }
                            string sbSelect = string.Format(@" select Sort_No,Mlfb,Confirm_Delivery_Date,Discount_Factor
				                                from {0}  order by Sort_No", "TMP_Pab_Order_DiscountOff_" + tableID);
                            // Same single batch as the ship-quantity upload: create, inserts,
                            // select ordered by Sort_No, drop.
                            DataTable discountinfo = pc.ExecuteDataTable(sbInsert?.ToString() + sbSelect + sbDrop);
                            discountinfo.AcceptChanges();
                            #endregion
                            datenew = new { dtOutput = discountinfo };
                        }
                        catch (Exception ex)
                        {
                            // Logs the error and continues with the next file, leaving message as
                            // dbError.
                            message = Enum_Message.dbError;
                            LogHelper.WriteLog("Post_Upload_DiscountOff:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                message = Enum_Message.dbError;
                LogHelper.WriteLog("Post_Upload_DiscountOff:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }
            // Reached after all files, or after an exception; datenew holds the rows of the last
            // file that succeeded.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
