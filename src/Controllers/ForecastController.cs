/*
 * Serves a form's forecast data over HTTP. Two GET actions read the quantity and volume forecast
 * views, filtered by offer number, form id and the current fiscal year. One POST action saves
 * edited forecast rows, and two GET actions export a form's quantity or volume forecast as an
 * Excel download. Every action treats October as the start of the fiscal year: calendar month 10
 * is period 1, month 9 is period 12, and from October on the fiscal year is the calendar year plus
 * one. Saving runs in one transaction that writes Proc_Forecast rows, in September also seeds next
 * year's rows, and while the monthly submission window is open snapshots the current and next two
 * periods into the frozen table.
 */
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Http;
using EMSPR.Common;
using Newtonsoft.Json;

namespace SPR.WebAPI.Controllers
{
    public class ForecastController : BaseApiController
    {
        /// <summary>
        /// Inserts or updates Proc_Forecast rows in Post_SaveForecast, and seeds next year's rows
        /// in September.
        /// </summary>
        public IProc_ForecastService ForecastService { get; set; }
        /// <summary>
        /// Holds the monthly snapshots; Post_SaveForecast deletes and reinserts a form's rows for
        /// the fiscal year and month.
        /// </summary>
        public IProc_Forecast_FrozenService ForecastFrozenService { get; set; }
        

        /// <summary>
        /// Source of the detail and total rows for Get_ForecastQtyExcelOutput.
        /// </summary>
        public IV_Proc_Forecast_QtyService VProcForecastQtyService { get; set; }
        /// <summary>
        /// Source of the detail and total rows for Get_ForecastVolExcelOutput.
        /// </summary>
        public IV_Proc_Forecast_VolService VProcForecastVolService { get; set; }
        /// <summary>
        /// Looked up by Post_SaveForecast to push the freeze cut-off past holidays.
        /// </summary>
        public IBase_HolidayService BaseHolidayService { get; set; }

        [HttpGet]
        public string Post_ShowQty(string Offer_NO, string formid)
        {

            // Returns every V_Proc_Forecast_Qty row whose Offer_NO and FORMID contain the given
            // text and whose Fiscal_Year contains the current fiscal year. A null or empty
            // argument skips its filter. Values go in as SqlParameters wrapped in %, so they match
            // as substrings and are never read as SQL text.
            StringBuilder strSql = new StringBuilder();
            string whereSql = "";

            // From October on the fiscal year is the next calendar year: October of year N gives
            // N+1, September gives N. This string is never empty, so the Fiscal_Year filter below
            // is always added.
            string Fiscal_Year = (DateTime.Now.Month >= 10 ? DateTime.Now.Year+1 : DateTime.Now.Year).ToString();
            string Offer_NO1 = Offer_NO;
            // The where 1=1 lets each optional filter begin with and.
            string strSql1 = " select * from V_Proc_Forecast_Qty  where 1=1 ";
            List<SqlParameter> pars = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(Offer_NO1))
                {
                    strSql.Append(" and Offer_NO like @Offer_NO ");
                    pars.Add(new SqlParameter("@Offer_NO", "%" + Offer_NO1 + "%"));
                }
            if (!string.IsNullOrEmpty(formid))
            {
                strSql.Append(" and FORMID like @FORMID ");
                pars.Add(new SqlParameter("@FORMID", "%" + formid + "%"));
            }
            if (!string.IsNullOrEmpty(Fiscal_Year))
            {
                strSql.Append(" and Fiscal_Year like @Fiscal_Year ");
                pars.Add(new SqlParameter("@Fiscal_Year", "%" + Fiscal_Year + "%"));
            }

            // whereSql stays empty, so the query is the base select plus the filters appended
            // above.
            DataTable dt = pc.ExecuteDataTable(strSql1 + strSql + whereSql, pars.ToArray());
            datenew = new jsonData<DataTable>(dt);
            return APIResult.ResponseJson(true, message, status, datenew);
         }


        [HttpGet]
        public string Post_ShowVol(string Offer_NO, string formid)
        {

            // Builds the same filters as Post_ShowQty, run against V_Proc_Forecast_Vol instead.
            StringBuilder strSql = new StringBuilder();

            string Fiscal_Year = (DateTime.Now.Month >= 10 ? DateTime.Now.Year + 1 : DateTime.Now.Year).ToString();
            string Offer_NO1 = Offer_NO;
            string strSql1 = " select * from V_Proc_Forecast_Vol  where 1=1 ";
            List<SqlParameter> pars = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(Offer_NO1))
            {
                strSql.Append(" and Offer_NO like @Offer_NO ");
                pars.Add(new SqlParameter("@Offer_NO", "%" + Offer_NO1 + "%"));
            }
            if (!string.IsNullOrEmpty(formid))
            {
                strSql.Append(" and FORMID like @FORMID ");
                pars.Add(new SqlParameter("@FORMID", "%" + formid + "%"));
            }
            if (!string.IsNullOrEmpty(Fiscal_Year))
            {
                strSql.Append(" and Fiscal_Year like @Fiscal_Year ");
                pars.Add(new SqlParameter("@Fiscal_Year", "%" + Fiscal_Year + "%"));
            }

            DataTable dt = pc.ExecuteDataTable(strSql1 + strSql, pars.ToArray());
            datenew = new jsonData<DataTable>(dt);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpPost]
        public string Post_SaveForecast(Object obj)
        {
            // Expects a body whose Forecast property holds a JSON array of Proc_Forecast rows. The
            // reply is saved when the write counts add up above zero, nothing-saved when the list
            // is null or nothing counted, and failed when any step throws.
            int retVal = 0;
            // The same Forecast JSON text is read again for the frozen snapshot, so the snapshot
            // gets the posted values, not the September edits made to these objects.
            List<Proc_Forecast> forecast = JsonConvert.DeserializeObject<List<Proc_Forecast>>(((dynamic)obj).Forecast.ToString());
            DateTime today = DateTime.Now;
            int month = today.Month;
            Auth_User userInfo = currentUserInfo.GetAuthUser();
            if (forecast != null)
            {
                

                // ReadCommitted with a one-minute timeout; every write below commits together only
                // if Complete is reached.
                TransactionOptions scopeOption = new TransactionOptions();
                scopeOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
                scopeOption.Timeout = new TimeSpan(0, 01, 0);
                using (TransactionScope txs = new TransactionScope(System.Transactions.TransactionScopeOption.Required, scopeOption))
                {
                    try
                    {
                        // First() throws on an empty array, and the catch turns that into a failed
                        // save. The first row's ID alone decides insert or update for the whole
                        // batch, and its Fiscal_Year and FORMID are used for every row.
                        int ID = forecast.First().ID;
                        string Offer_NO = forecast.First().Offer_NO;
                        string FiscalYear = forecast.First().Fiscal_Year;
                        // ID 0 marks new rows: each gets creation and update audit fields and all
                        // go in with one Insert call.
                        if (ID == 0)
                        {
                            forecast.ForEach(u =>
                            {
                                u.Created_On = DateTime.Now;
                                u.Created_By = userInfo.ID;
                                u.Update_On = DateTime.Now;
                                u.Update_By = userInfo.ID;
                            });
                            retVal = ForecastService.Insert(forecast);
                        }
                        else
                        {
                            foreach (var item in forecast)
                            {
                                // A row whose creation time did not come back in the request gets
                                // the current time, so the update does not write DateTime's
                                // default value.
                                if (item.Created_On == default(DateTime))
                                {
                                    item.Created_On = DateTime.Now;
                                }
                                item.Update_On = DateTime.Now;
                                item.Update_By = userInfo.ID;
                                // retVal takes each Update's return in turn, so after the loop it
                                // holds the last row's result.
                                retVal = ForecastService.Update(item);
                            }
                        }

                        //九月份要保存下年度数据
                        if (month == 9)
                        {
                             // forecast2 refers to the same list and the same objects, so these
                             // edits also change forecast; FiscalYear was read earlier and still
                             // holds the posted year. Posted P13–P15 become P1–P3 of the next
                             // fiscal year, e.g. "2024" becomes "2025", and the other periods are
                             // zeroed before the rows are inserted. A non-numeric Fiscal_Year
                             // throws and fails the save.
                             List<Proc_Forecast> forecast2 = forecast;
                            forecast2.ForEach(u =>
                            {
                                u.Fiscal_Year = (Convert.ToInt32(FiscalYear) + 1).ToString();
                                u.P1 = u.P13;
                                u.P2 = u.P14;
                                u.P3 = u.P15;
                                u.P4 = 0;
                                u.P5 = 0;
                                u.P6 = 0;
                                u.P7 = 0;
                                u.P8 = 0;
                                u.P9 = 0;
                                u.P10 = 0;
                                u.P11 = 0;
                                u.P12 = 0;
                                u.P13 = 0;
                                u.P14 = 0;
                                u.P15 = 0;
                                u.Created_On = DateTime.Now;
                                u.Created_By = userInfo.ID;
                                u.Update_On = DateTime.Now;
                                u.Update_By = userInfo.ID;
                            });
                            retVal +=ForecastService.Insert(forecast2);
                        }


                        //截取之前月份数据添加到Forecast_Frozen表
                        //提交截止天数


                        int zmFeast = 0;                                             
                        // Reads the cut-off day of the month from the system parameter
                        // Forecast_Forzen_Day. An empty value means day 10, and any other
                        // non-numeric value throws and fails the save.
                        SPRClass class1 = new SPRClass();
                   
                        string day = class1.GetSysParameterValue("Forecast_Forzen_Day");
                        int zhifeastday = day == "" ? 10 : Convert.ToInt32(day);
                        // Builds the cut-off date in the current month from text. A day past the
                        // month's length cannot convert, so the save fails.
                        string strtime = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + zhifeastday.ToString();
                        DateTime bzday = Convert.ToDateTime(strtime);
                        DateTime today2 = DateTime.Now.Date;

                        // The cut-off is only extended once today is past it. If the cut-off day
                        // is itself a type 1 holiday, each type 1 holiday after it up to today
                        // adds a day. Otherwise a Saturday cut-off adds two days and a Sunday one,
                        // reaching the following Monday. Example: day 10 falls on a Saturday, so
                        // zmFeast is 2 and saves up to day 12 still freeze.
                        if (today2 > bzday)
                        {
                            if (BaseHolidayService.FindEntityByNoTracking(u => u.Holiday_Date == bzday && u.Holiday_Type == 1) != null)
                            {
                                List<Base_Holiday> dates = this.BaseHolidayService.IQueryable(u => u.Holiday_Date > bzday && u.Holiday_Date <= today2 && u.Holiday_Type == 1).AsEnumerable().ToList();
                                if (dates != null) zmFeast = dates.Count;
                            }
                            else//如果是周末的 也加上去
                            {
                                // DayOfWeek.Sunday converts to 0 and Saturday to 6.
                                switch (Convert.ToInt32(bzday.DayOfWeek))
                                {
                                    case 0:
                                        zmFeast = 1;
                                        break;
                                    case 6:
                                        zmFeast = 2;
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }

                        
                        // The first test is covered by the second because zmFeast is never
                        // negative. A save after the extended cut-off skips the snapshot but still
                        // commits the forecast rows.
                        if (today2.Day <= zhifeastday || today2.Day <= (zhifeastday + zmFeast)) {

                            int p = 0;
                            string jsionstr = ((dynamic)obj).Forecast.ToString();
                            // p is the fiscal period of the current month: October gives 1,
                            // January 4, September 12. Example: in November p is 2, so P2, P3 and
                            // P4 are frozen as current, next and after-next month.
                            if (month >= 10)
                                p = month - 9;
                            else
                                p = month + 3; ;

                            // Renames the JSON keys "P{p}", "P{p+1}" and "P{p+2}" to the
                            // frozen-table property names before deserializing. The closing quote
                            // in each search string stops "P1" from matching "P13". The new names
                            // are written without quotes, so this relies on Json.NET accepting
                            // unquoted property names.
                            List<Proc_Forecast_Frozen> forecastfzn = JsonConvert.DeserializeObject<List<Proc_Forecast_Frozen>>(jsionstr.Replace("\"P" + p.ToString() + "\"", "Forecast_CM_Qty").Replace("\"P" + (p + 1).ToString() + "\"", "Forecast_NM_Qty").Replace("\"P" + (p + 2).ToString() + "\"", "Forecast_ANM_Qty"));

                            forecastfzn.ForEach(u =>
                            {
                                u.Fiscal_Year = FiscalYear.ToString();
                                u.Month = month;
                            });
                            // Existing snapshot rows for this form, fiscal year and month are
                            // deleted first. Saving again inside the window therefore replaces the
                            // snapshot instead of adding to it.
                            Guid FORMID = forecast.First().FORMID;
                            FiscalYear = FiscalYear.ToString();
                            ForecastFrozenService.Delete(u => u.FORMID == FORMID && u.Fiscal_Year == FiscalYear && u.Month == month);
                            foreach (var item in forecastfzn)
                            {
                                item.Created_On = DateTime.Now;
                                item.Created_By = userInfo.ID;
                                item.Update_On = DateTime.Now;
                                item.Update_By = userInfo.ID;
                                retVal += ForecastFrozenService.Insert(item);
                            }
                        }
                        // Only a positive count completes the scope; otherwise disposing it rolls
                        // every write back, including the forecast rows.
                        if (retVal > 0)
                        {
                            txs.Complete();
                            message = Enum_Message.保存成功;
                        }
                        else
                        {
                            message = Enum_Message.没有数据被保存;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and reported as a failed save. The scope is never
                        // completed, so nothing commits.
                        LogHelper.WriteLog("ForecastSave:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                        message = Enum_Message.保存失败;
                    }
                    finally
                    {
                        txs.Dispose();
                    }
                }
            }
            else
            {
                message = Enum_Message.没有数据被保存;
            }

            // datenew goes back as it stands, because this action assigns no data of its own.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        //导出Excel
        [HttpGet]
        public HttpResponseMessage Get_ForecastQtyExcelOutput(string Formid)
        {
            // Exports the quantity forecast of one form as an .xlsx attachment. Formid must parse
            // as a GUID; anything else throws before any query runs.
            Guid guid = new Guid(Formid);
            int Fiscalmonth, Fiscalyear;
            string Fiscal_Year, Order_Qty;
            DateTime today = DateTime.Now;
            Fiscalmonth = today.Month;
            Fiscalyear = today.Year;
            Fiscal_Year = Fiscalyear.ToString();
            Order_Qty = Fiscalmonth.ToString();
            // Converts to fiscal terms like the other actions: month 11 of year N becomes period 2
            // of fiscal year N+1, and month 3 becomes period 6 of year N.
            if (Fiscalmonth >= 10)
            {
                Fiscalyear = Fiscalyear + 1;
                Fiscalmonth = Fiscalmonth - 9;
            }
            else
            {
                Fiscalmonth = Fiscalmonth + 3;
            }
            // Joins the last two digits of the fiscal year and the year after it: fiscal year 2024
            // gives "FY24/25", so the first period column becomes "FY24/25 P1".
            Fiscal_Year = "FY" + Fiscalyear.ToString().Substring(Fiscalyear.ToString().Length - 2) + "/" + (Fiscalyear + 1).ToString().Substring((Fiscalyear + 1).ToString().Length - 2);
            Order_Qty = "Order Qty By P" + Fiscalmonth.ToString();

            // Detail rows: one per view row of the form, limited to the columns the sheet shows.
            var ivqq = VProcForecastQtyService.IQueryable(u => u.FORMID == guid).Select(u => new
            {
                u.Offer_NO,
                u.MLFB,
                u.Qty,
                u.OrderQtyBy,
                u.P1,
                u.P2,
                u.P3,
                u.P4,
                u.P5,
                u.P6,
                u.P7,
                u.P8,
                u.P9,
                u.P10,
                u.P11,
                u.P12,
                u.P13,
                u.P14,
                u.P15,

            });
            DataTable dtqq = ivqq.ConvertToDataTable();

            // One total row per Offer_NO, labelled "Qty Grand Total" in the MLFB column, summing
            // the quantity, order quantity and every period column.
            var ivq = VProcForecastQtyService.IQueryable(u => u.FORMID == guid).GroupBy(u => new
            {
                u.Offer_NO
            })
            .Select(u => new
            {
                u.Key.Offer_NO,
                MLFB = "Qty Grand Total",
                Qty = u.Sum(n => n.Qty),
                OrderQtyBy = u.Sum(n => n.OrderQtyBy),
                P1 = u.Sum(n => n.P1),
                P2 = u.Sum(n => n.P2),
                P3 = u.Sum(n => n.P3),
                P4 = u.Sum(n => n.P4),
                P5 = u.Sum(n => n.P5),
                P6 = u.Sum(n => n.P6),
                P7 = u.Sum(n => n.P7),
                P8 = u.Sum(n => n.P8),
                P9 = u.Sum(n => n.P9),
                P10 = u.Sum(n => n.P10),
                P11 = u.Sum(n => n.P11),
                P12 = u.Sum(n => n.P12),
                P13 = u.Sum(n => n.P13),
                P14 = u.Sum(n => n.P14),
                P15 = u.Sum(n => n.P15),

            });

            DataTable dtq = ivq.ConvertToDataTable();

            // Adds the detail rows to the totals table so both land in one sheet. AddWithKey adds
            // any column the totals table lacks instead of dropping it.
            dtq.Merge(dtqq, false, MissingSchemaAction.AddWithKey);

            // Renames columns to sheet headers. This has to come after the merge, because Merge
            // matches columns by name.
            dtq.Columns["Qty"].ColumnName = "Offer Qty";
            dtq.Columns["OrderQtyBy"].ColumnName = Order_Qty;
            dtq.Columns["P1"].ColumnName = Fiscal_Year + " P1";
            dtq.Columns["P2"].ColumnName = Fiscal_Year + " P2";
            dtq.Columns["P3"].ColumnName = Fiscal_Year + " P3";
            dtq.Columns["P4"].ColumnName = Fiscal_Year + " P4";
            dtq.Columns["P5"].ColumnName = Fiscal_Year + " P5";
            dtq.Columns["P6"].ColumnName = Fiscal_Year + " P6";
            dtq.Columns["P7"].ColumnName = Fiscal_Year + " P7";
            dtq.Columns["P8"].ColumnName = Fiscal_Year + " P8";
            dtq.Columns["P9"].ColumnName = Fiscal_Year + " P9";
            dtq.Columns["P10"].ColumnName = Fiscal_Year + " P10";
            dtq.Columns["P11"].ColumnName = Fiscal_Year + " P11";
            dtq.Columns["P12"].ColumnName = Fiscal_Year + " P12";
            dtq.Columns["P13"].ColumnName = Fiscal_Year + " P13";
            dtq.Columns["P14"].ColumnName = Fiscal_Year + " P14";
            dtq.Columns["P15"].ColumnName = Fiscal_Year + " P15";


            // The timestamp separates file names down to the second. ExcelHelper writes the
            // workbook under this name and returns its full path.
            string fileName = "ForecastQty_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excelper = new ExcelHelper();
            string fullfilepath = excelper.ExportExport(fileName, dtq);
            var content = new FileStream(fullfilepath, FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            // StreamContent takes the open file stream and disposes it when the response content
            // is disposed.
            result.Content = new StreamContent(content);
            // octet-stream with an attachment disposition makes the client download the workbook
            // under fileName.
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result;
        }

        //导出Excel
        [HttpGet]
        public HttpResponseMessage Get_ForecastVolExcelOutput(string Formid)
        {
            // Follows the same flow as Get_ForecastQtyExcelOutput, reading the volume view and
            // labelling headers as volumes.
            Guid guid = new Guid(Formid);
            int Fiscalmonth, Fiscalyear;
            string Fiscal_Year, Order_Qty;
            DateTime today = DateTime.Now;
            Fiscalmonth = today.Month;
            Fiscalyear = today.Year;
            Fiscal_Year = Fiscalyear.ToString();
            Order_Qty = Fiscalmonth.ToString();
            if (Fiscalmonth >= 10)
            {
                Fiscalyear = Fiscalyear + 1;
                Fiscalmonth = Fiscalmonth - 9;
            }
            else
            {
                Fiscalmonth = Fiscalmonth + 3;
            }
            Fiscal_Year = "FY" + Fiscalyear.ToString().Substring(Fiscalyear.ToString().Length - 2) + "/" + (Fiscalyear + 1).ToString().Substring((Fiscalyear + 1).ToString().Length - 2);
            Order_Qty = "Order Qty By P" + Fiscalmonth.ToString();


            var ivvv = VProcForecastVolService.IQueryable(u => u.FORMID == guid).Select(u => new
            {
                u.Offer_NO,
                u.MLFB,
                u.Qty,
                u.OrderQtyBy,
                u.P1,
                u.P2,
                u.P3,
                u.P4,
                u.P5,
                u.P6,
                u.P7,
                u.P8,
                u.P9,
                u.P10,
                u.P11,
                u.P12,
                u.P13,
                u.P14,
                u.P15,

            });
            DataTable dtvv = ivvv.ConvertToDataTable();

            // The totals sum QtyP1–QtyP15 but are stored under P1–P15, so they merge into the same
            // columns as the detail rows' P values. The label still reads "Qty Grand Total".
            var ivv = VProcForecastVolService.IQueryable(u => u.FORMID == guid).GroupBy(u => new
            {
                u.Offer_NO
            })
                .Select(u => new
                {
                    u.Key.Offer_NO,
                    MLFB = "Qty Grand Total",
                    Qty = u.Sum(n => n.Qty),
                    OrderQtyBy = u.Sum(n => n.OrderQtyBy),
                    P1 = u.Sum(n => n.QtyP1),
                    P2 = u.Sum(n => n.QtyP2),
                    P3 = u.Sum(n => n.QtyP3),
                    P4 = u.Sum(n => n.QtyP4),
                    P5 = u.Sum(n => n.QtyP5),
                    P6 = u.Sum(n => n.QtyP6),
                    P7 = u.Sum(n => n.QtyP7),
                    P8 = u.Sum(n => n.QtyP8),
                    P9 = u.Sum(n => n.QtyP9),
                    P10 = u.Sum(n => n.QtyP10),
                    P11 = u.Sum(n => n.QtyP11),
                    P12 = u.Sum(n => n.QtyP12),
                    P13 = u.Sum(n => n.QtyP13),
                    P14 = u.Sum(n => n.QtyP14),
                    P15 = u.Sum(n => n.QtyP15),

                });

            DataTable dtv = ivv.ConvertToDataTable();

            dtv.Merge(dtvv, false, MissingSchemaAction.AddWithKey);

            // The Qty column becomes Offer Volume, and each period header gets a Volume suffix
            // after the fiscal-year prefix.
            dtv.Columns["Qty"].ColumnName = "Offer Volume";
            dtv.Columns["OrderQtyBy"].ColumnName = Order_Qty;
            dtv.Columns["P1"].ColumnName = Fiscal_Year + " P1 Volume";
            dtv.Columns["P2"].ColumnName = Fiscal_Year + " P2 Volume";
            dtv.Columns["P3"].ColumnName = Fiscal_Year + " P3 Volume";
            dtv.Columns["P4"].ColumnName = Fiscal_Year + " P4 Volume";
            dtv.Columns["P5"].ColumnName = Fiscal_Year + " P5 Volume";
            dtv.Columns["P6"].ColumnName = Fiscal_Year + " P6 Volume";
            dtv.Columns["P7"].ColumnName = Fiscal_Year + " P7 Volume";
            dtv.Columns["P8"].ColumnName = Fiscal_Year + " P8 Volume";
            dtv.Columns["P9"].ColumnName = Fiscal_Year + " P9 Volume";
            dtv.Columns["P10"].ColumnName = Fiscal_Year + " P10 Volume";
            dtv.Columns["P11"].ColumnName = Fiscal_Year + " P11 Volume";
            dtv.Columns["P12"].ColumnName = Fiscal_Year + " P12 Volume";
            dtv.Columns["P13"].ColumnName = Fiscal_Year + " P13 Volume";
            dtv.Columns["P14"].ColumnName = Fiscal_Year + " P14 Volume";
            dtv.Columns["P15"].ColumnName = Fiscal_Year + " P15 Volume";

            // The file name is prefixed ForecastVol_ so volume and quantity exports made in the
            // same second stay distinct.
            string fileName = "ForecastVol_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".xlsx";
            ExcelHelper excelper = new ExcelHelper();
            string fullfilepath = excelper.ExportExport(fileName, dtv);
            var content = new FileStream(fullfilepath, FileMode.Open);
            HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
            result.Content = new StreamContent(content);
            result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = fileName
            };
            return result;
        }
    }
}
