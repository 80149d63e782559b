/*
 * Exports and imports order-line spreadsheets for one order form. The detail export writes the
 * client's posted line data into a scratch table named by timestamp, left joins it to
 * V_PabOrder_DT for the form, picks a column set by order status and user type, and streams the
 * Excel file back. The quantity export reads the view alone and adds a zero column for the user to
 * fill in. The upload reads each posted workbook, checks its key cells, and sends the rows through
 * a second scratch table to return them sorted by Sort_No. Embedded text values are either passed
 * through QuoteSqlText or, for Mlfb in the export, stripped of quotes and other characters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Web.Http;
using SPR.WebAPI.Models;
using EMSPR.Model;
using EMSPR.Model.Enum;
using EMSPR.IBLL;
using EMSPR.Common;
using System.Data;
using System.Data.SqlClient;
using System.Net.Http;
using System.Net;
using System.IO;
using System.Web;
using System.Net.Http.Headers;
using Newtonsoft.Json;
namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        /// <summary>
        /// Turns any value into text for inside an N'...' literal: null becomes empty and each
        /// single quote is doubled, so it's becomes it''s and the literal still ends where
        /// intended.
        /// </summary>
        private static string QuoteSqlText(object value)
        {
            return (Convert.ToString(value) ?? "").Replace("'", "''");
        }

        #region 导出
        [System.Web.Mvc.HttpPost]
        public HttpResponseMessage Post_PabOrderDTOutput(dynamic obj)
        {
            string formid = obj.formid;
            string status = obj.status;
            string Req_NO = obj.Req_NO;

            string tmp_column = string.Empty; string tmp_column_name = string.Empty;

            // ExternalType decides the column set once the order is at status 3 to 7.
            string userType = currentUserInfo.GetUserInfo().ExternalType;

            // Statuses 3 through 7 are replaced by a role key, so the switch below picks columns
            // by user type, not by stage. "1" gives distributor, "2" gives pab, and any other
            // value, null included, gives admin. Statuses 0, 1, 2 and 9 keep their code.
            if (status == "3" || status == "4" || status == "5" || status == "6" ||status=="7")
            {
                if (userType == "1")
                {
                    status = "distributor";
                }
                else if (userType == "2")
                {
                    status = "pab";
                }
                else
                {
                    status = "admin";
                }
            }

            // The discount, net price and shipping text in the export come from this posted list,
            // not from the view.
            List<PabOrderDtInfo> list = JsonConvert.DeserializeObject<List<PabOrderDtInfo>>(obj.dtInfo.ToString());

            StringBuilder sql = new StringBuilder();

            // A millisecond timestamp in the table name means requests made at different
            // milliseconds use different scratch tables.
            string tableID = DateTime.Now.ToString("yyyyMMddhhmmssfff");
            // The drop text goes at the end of the batch, after the select, so the table is
            // removed once its rows have been read.
            var dropsql = string.Format(" if object_id('TMP_PabOrder_Export_"+ tableID + "') is not null Begin drop table TMP_PabOrder_Export_"+ tableID + " End;");

            sql.Append(" CREATE  TABLE TMP_PabOrder_Export_"+ tableID + @"
                    (
                      [ID] [int],
                       MLFB  NVARCHAR(100),
                       Pre_Discount_Off NVARCHAR(100),
                       Total_Net_Price DECIMAL(18,2),
                       Sort_No INT,
                        SprOrders NVARCHAR(4000),
                        SprSoNos NVARCHAR(4000),
                        ShipQty NVARCHAR(4000),
                        TrackNos NVARCHAR(4000),
                        Ship_Date NVARCHAR(50)
                    );");
            // Null or empty shipping fields become "" before quoting, so no literal holds the text
            // of a null.
            list.ForEach(o =>
            {
                var o_SprOrders = string.IsNullOrEmpty(o.SprOrders)?"": o.SprOrders;
                var o_SprSoNos = string.IsNullOrEmpty(o.SprSoNos) ? "" : o.SprSoNos;

                var o_ShipQty = string.IsNullOrEmpty(o.ShipQty) ? "" : o.ShipQty;

                var o_TrackNos = string.IsNullOrEmpty(o.TrackNos) ? "" : o.TrackNos;
                var o_Ship_Date = string.IsNullOrEmpty(o.Ship_Date) ? "" : o.Ship_Date;
                
                // Mlfb has backslashes, slashes, double and single quotes, hyphens, equals signs,
                // spaces, tabs and line breaks removed instead of being quoted. For example, "AB
                // 12-3" is stored as "AB123".
                sql.Append(string.Format(" insert into TMP_PabOrder_Export_"+tableID+ @" (ID, MLFB, Pre_Discount_Off, Total_Net_Price,Sort_No,SprOrders,SprSoNos,ShipQty,TrackNos,Ship_Date) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', N'{5}', N'{6}', N'{7}', N'{8}', N'{9}' ); ",
                                              o.Id,
                                              o.Mlfb.Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("=", "").Replace(" ","").Replace("\n","").Replace("\t","").Replace("\r","").TrimEnd(),
                                              QuoteSqlText(o.Pre_Discount_Off), o.Total_Net_Price, o.Sort_No,QuoteSqlText(o_SprOrders),QuoteSqlText(o_SprSoNos),QuoteSqlText(o_ShipQty),QuoteSqlText(o_TrackNos),QuoteSqlText(o_Ship_Date)));
            });


            #region //分销商角色导出的列区分
            // Each case sets a SQL column list and a header list in the same order, one header per
            // column. For example, case "0" has 16 of each, and Total_List_Price appears twice in
            // both lists.
            switch (status)
            {
                case "0":
                    #region 已提交
                    tmp_column = "State ,Description_CN, Mlfb, Feedback_Qty,Mlfb_Type,List_Price, Total_List_Price,Pdt_Grt,Requested_Elivery_Date,PG0,PG1,PG2,PG3,Total_List_Price,Pre_Discount_Off,Total_Net_Price";
                    tmp_column_name = "状态,产品描述,订货号,数量,物料类型,列表价(含税),总金额 (含税列表价).,标准交货日期(天),盘厂要求交货日期,PG0,PG1,PG2,PG3,总金额 (含税列表价),预估折扣,最终净价(含税)";

                    break;
                #endregion
                case "1":
                    #region 已反馈
                    tmp_column = "State ,Description_CN, Mlfb, Feedback_Qty,Mlfb_Type,List_Price, Total_List_Price,Pdt_Grt,Requested_Elivery_Date,Confirm_Delivery_Date,PG0,PG1,PG2,PG3,Total_List_Price,Pre_Discount_Off,Total_Net_Price";
                    tmp_column_name = "状态,产品描述,订货号,数量,物料类型,列表价(含税),总金额 (含税列表价).,标准交货日期(天),盘厂要求交货日期,分销商确认交货日期,PG0,PG1,PG2,PG3,总金额 (含税列表价),反馈折扣,最终净价(含税)";

                    break;
                #endregion
                // "2" has no statements of its own and falls through to "9", so both statuses
                // share one layout.
                case "2":
                    #region  封账
                case "9":
                    tmp_column = "State ,Description_CN, Mlfb, Feedback_Qty,Mlfb_Type,Pdt_Grt,Requested_Elivery_Date,Confirm_Delivery_Date,PG0,PG1,PG2,PG3,Total_List_Price,Pre_Discount_Off,Total_Net_Price";
                    tmp_column_name = "状态,产品描述,订货号,数量,物料类型,标准交货日期(天),盘厂要求交货日期,分销商确认交货日期,PG0,PG1,PG2,PG3,总金额 (含税列表价),预估折扣,最终净价(含税)";
                    break;
                    #endregion

                // Distributors see order and SO numbers and the ordered and shipped quantities.
                // PAB users see received and still-to-receive quantities instead. Admin sees all
                // of these.
                case "distributor":
                    #region 分销商
                    tmp_column = "State,Description_CN, Mlfb, Mlfb_Type,SprOrders,SprSoNos,Feedback_Qty,Siemens_Has_Qty,Siemens_Can_Qty,ShipQty,Has_Ship_Qty,Can_Ship_Qty,TrackNos,Pdt_Grt,Requested_Elivery_Date,Confirm_Delivery_Date,Ship_Date,PG0,PG1,PG2,PG3,Total_List_Price";
                    tmp_column_name = "状态,产品描述,订货号,物料类型,SPR Order编号,SO编号,数量,西门子已下单数量,西门子可下单数量,发货数量,已发货数量,可发货数量,快递单号,标准交货日期(天),盘厂要求交货日期,分销商确认交货日期,发货时间,PG0,PG1,PG2,PG3,总金额 (含税列表价)";
                    break;
                #endregion
                case "pab":
                    #region 授权PAB用户
                    tmp_column = "State,Description_CN, Mlfb, Mlfb_Type,Feedback_Qty,ShipQty,Has_Receive_Qty,HasNo_Receive_Qty,TrackNos,Pdt_Grt,Requested_Elivery_Date,Confirm_Delivery_Date,Ship_Date,PG0,PG1,PG2,PG3,Total_List_Price";
                    tmp_column_name = "状态,产品描述,订货号,物料类型,数量,发货数量,已收货数量,待收货数量,快递单号,标准交货日期(天),盘厂要求交货日期,分销商确认交货日期,发货时间,PG0,PG1,PG2,PG3,总金额 (含税列表价)";
                    break;
                #endregion
                case "admin":
                    tmp_column = "State,Description_CN, Mlfb, Mlfb_Type,SprOrders,SprSoNos,Feedback_Qty,Siemens_Has_Qty,Siemens_Can_Qty,ShipQty,Has_Ship_Qty,Can_Ship_Qty,Has_Receive_Qty,HasNo_Receive_Qty,TrackNos,Pdt_Grt,Requested_Elivery_Date,Confirm_Delivery_Date,Ship_Date,PG0,PG1,PG2,PG3,Total_List_Price";
                    tmp_column_name = "状态,产品描述,订货号,物料类型,SPR Order编号,SO编号,数量,西门子已下单数量,西门子可下单数量,发货数量,已发货数量,可发货数量,已收货数量,待收货数量,快递单号,标准交货日期(天),盘厂要求交货日期,分销商确认交货日期,发货时间,PG0,PG1,PG2,PG3,总金额 (含税列表价)";
                    break;


            }
            #endregion

            // The left join keeps every view row of the form. Rows whose id is missing from dtInfo
            // get null discount, net price and shipping fields. {1} limits the output to the
            // chosen columns, sorted by Sort_No.
            string commandText = string.Format(@" select {1} from (select a.*,b.Pre_Discount_Off,b.Total_Net_Price,SprOrders,SprSoNos,ShipQty,TrackNos,Ship_Date 
				                                from V_PabOrder_DT a
				                                left join {0} b on a.id=b.id 
				                                where a.formid='{2}') t ORDER BY t.Sort_No", "TMP_PabOrder_Export_"+tableID+"", tmp_column, QuoteSqlText(formid));


            // The batch runs in order: create, inserts, select, drop. The inserted rows exist for
            // the join, and the table is gone afterwards.
            DataTable dt = pc.ExecuteDataTable(sql?.ToString()+commandText+dropsql);

            string fileName = "";
            string reqStatus = "";
            // The sheet gets a name only when Req_NO matches an order and that order's numeric
            // status has a PABORDER_STATUS dictionary entry. Otherwise sheetName stays empty.
            if (!string.IsNullOrEmpty(Req_NO))
            {
                var entity = PabOrderService.FindEntityByNoTracking(u => u.Req_NO == Req_NO);
                if (entity != null)
                {
                    string statusCode = entity.Status.ToString();
                    var dt2 = DictionaryService.FindEntityByNoTracking(u => u.Code == statusCode && u.Type == "PABORDER_STATUS");
                    if (dt2 != null)
                    {
                        reqStatus = dt2.Name;
                    }
                }
            }
            // Seconds precision is used here. The same name serves as the export file name and the
            // download name.
            fileName = Req_NO + "物料清单" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excel = new ExcelHelper();
            // Swaps the SQL column names for the header list chosen above.
            excel.RenameTable(dt, tmp_column_name);

            string sheetName = string.Empty;
            if (!string.IsNullOrEmpty(reqStatus))
            {
                sheetName = Req_NO + " (" + reqStatus + ")";
            }
            // The status passed on is the mapped role key or the original code. ExportByStatus
            // returns a path, which is reopened for streaming.
            FileStream fileStream = new FileStream(excel.ExportByStatus(fileName, dt, "PabOrder", status, sheetName), FileMode.Open);

            var response = new HttpResponseMessage(HttpStatusCode.OK);
            // The workbook is sent as an octet-stream attachment under fileName.
            response.Content = new StreamContent(fileStream);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };

            return response;

        }

        #endregion

        #region 导出确认数量
        [System.Web.Mvc.HttpPost]
        public HttpResponseMessage Post_PabSiemensQtyOutput(dynamic obj)
        {
            string formid = obj.formid;
            string Req_NO = obj.Req_NO;
            string tmp_column = string.Empty; string tmp_column_name = string.Empty;
            // Five view columns plus the constant Siemens_Qty of 0 make six columns, which match
            // the six headers. The zero column is the one filled in before upload.
            tmp_column = "Sort_No,Mlfb,Feedback_Qty,Siemens_Has_Qty,Siemens_Can_Qty";
            tmp_column_name = "序号,订货号,确认数量,已下单数量,可下单数量,西门子下单数量";

            // No scratch table is needed here: the rows come straight from the view, filtered by
            // the quoted formid.
            DataTable dt = pc.ExecuteDataTable(" select  " + tmp_column + ",0 as Siemens_Qty from V_PabOrder_DT where formid='" + QuoteSqlText(formid) + "' ORDER BY Sort_No");

            string fileName = "";
            fileName = Req_NO + "物料清单" + System.DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excel = new ExcelHelper();
            excel.RenameTable(dt, tmp_column_name);

            // The rows are written into the PabOrder_SiemensQty.xlsx template.
            FileStream fileStream = new FileStream(excel.ExportTemplate(fileName, dt, "PabOrder", "PabOrder_SiemensQty.xlsx"), FileMode.Open);

            var response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new StreamContent(fileStream);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };

            return response;

        }
        #endregion

        #region 导入确认数量
        [System.Web.Mvc.HttpPost]
        [System.Web.Mvc.AllowAnonymous]
        public string Post_Upload_SiemensQty(string formid = "")
        {
            try
            {
                HttpFileCollection files = HttpContext.Current.Request.Files;

                if (files.Count <= 0)
                {
                    // message, status and datenew are controller members. Every return path,
                    // including the final one, sends their current values.
                    message = Enum_Message.Message_UploadFileNull;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                // datenew is overwritten for each file that succeeds, so with several files the
                // last successful one is returned.
                foreach (string name in files.AllKeys)
                {

                    HttpPostedFile hfile = files[name] as HttpPostedFile;

                    if (!string.IsNullOrEmpty(hfile.FileName))
                    {
                        ExcelHelper excel = new ExcelHelper();
                        string error = "";
                        var excelDt = excel.GetExcelData(hfile, 0, ref error);

                        // Columns are renamed in order to the seven names used below. The sheet
                        // must keep the layout the quantity export produced, with a remark column
                        // seventh.
                        excel.RenameTable(excelDt, "Sort_No,Mlfb,Feedback_Qty,Siemnes_Has_Qty,Siemens_Can_Qty,Siemens_Qty,remark");
                        try
                        {
                            #region 进行数据验证
                            StringBuilder sql = new StringBuilder();
                            string tableID = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                            var dropsql = string.Format(" if object_id('TMP_Pab_Order_SiemensQty_"+ tableID + "') is not null Begin drop table TMP_Pab_Order_SiemensQty_"+tableID+" End;");

                            sql.Append(" CREATE  TABLE TMP_Pab_Order_SiemensQty_"+tableID+ @"
                    (
                      [ID] [int] IDENTITY(1,1) NOT NULL,
                        Sort_No  int,
                        Mlfb  NVARCHAR(100),
                        Feedback_Qty  NVARCHAR(100),
                        Siemens_Qty  NVARCHAR(100)
                    );");

                            #region 需要导入的字段,对必填字段进行判断
                            // A blank Sort_No, Mlfb or Siemens_Qty in any row stops the whole
                            // upload with DataVerifyFail before any SQL runs. Feedback_Qty may be
                            // blank.
                            if (excelDt.Rows.Count > 0)
                            {
                                for (int i = 0; i < excelDt.Rows.Count; i++)
                                {

                                    if (excelDt.Rows[i]["Sort_No"].ToString().Trim() == ""
                                        || excelDt.Rows[i]["Mlfb"].ToString().Trim() == ""
                                        || excelDt.Rows[i]["Siemens_Qty"].ToString().Trim() == "")
                                    {
                                        message = Enum_Message.DataVerifyFail;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }
                                    // Looking up "MLFB" finds the Mlfb column, because DataTable
                                    // column lookup ignores case when no exact match exists.
                                    sql.Append(string.Format(" insert into TMP_Pab_Order_SiemensQty_"+ tableID + @" (Sort_No,Mlfb,Feedback_Qty,Siemens_Qty) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}'); ", QuoteSqlText(excelDt.Rows[i]["Sort_No"]), QuoteSqlText(excelDt.Rows[i]["MLFB"].ToString()), QuoteSqlText(excelDt.Rows[i]["Feedback_Qty"]), QuoteSqlText(excelDt.Rows[i]["Siemens_Qty"])));


                                }
                            }
                            #endregion


                            string commandText = string.Format(@" select Sort_No,Mlfb,Feedback_Qty,Siemens_Qty
				                                from {0}  order by Sort_No", "TMP_Pab_Order_SiemensQty_"+ tableID);

                            // The result holds only the four inserted fields, sorted by Sort_No.
                            // The IDENTITY ID of the scratch table is not returned.
                            DataTable dtResult = pc.ExecuteDataTable(sql?.ToString() + commandText+ dropsql);

                            // Marks every row unchanged before the table is wrapped for the
                            // response.
                            dtResult.AcceptChanges();

                            datenew = new j<DataTable>(dtResult);


                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // A failure while building or running the SQL for one file sets
                            // SaveError, logs it and moves on to the next file. datenew keeps its
                            // earlier value.
                            message = Enum_Message.SaveError;
                            LogHelper.WriteLog("Post_Upload_SiemensQty:" + System.DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source +
                               "堆栈信息：" + ex.StackTrace);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-file SQL block, such as reading Request.Files
                // or parsing the workbook, which end the loop.
                message = Enum_Message.SaveError;
                LogHelper.WriteLog("Post_Upload_SiemensQty:" + System.DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source +
                   "堆栈信息：" + ex.StackTrace);
            }


            // On success, message keeps whatever value it had before. Only the empty-upload,
            // validation and error paths set it here.
            return APIResult.ResponseJson(true, message, status, datenew);

        }
        #endregion
    }
}
