/*
 * Handles the order-entry lookups for MLFB material numbers and returns every result through
 * APIResult.ResponseJson, using the shared message, status and datenew values. The upload path
 * reads each posted spreadsheet into a DataTable and normalizes Z options through an external web
 * API. It then loads the rows into a per-request SQL table in one batch and joins them against the
 * material master view. Rows whose owning Org1/Org2 differs from the caller's first role abort the
 * request. A single-number lookup applies the same org rule, and a third endpoint fetches LP
 * description data from a configured external service by JSON POST with retries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Mvc;
using EMSPR.Common;
using EMSPR.Model.Enum;
using EMSPR.Model;


namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {
        #region 上传MLFB数据
        /// <summary>
        /// Each posted file replaces datenew, so with several files only the last one that finished
        /// its SQL step is returned. An exception inside one file sets Save_Error and logs it, but
        /// the loop still goes on to the next file.
        /// </summary>
        [HttpPost]
        [AllowAnonymous]
        public string Post_Upload_MLFB_Data(string formid = "")
        {
            try
            {
                // Only the first role's organization is compared. An empty role list throws here,
                // and the outer catch turns that into a Save_Error response.
                List<Auth_Role> currentOrganization = currentUserInfo.GetAuthRoleOrg();
                string Org1 = currentOrganization[0].Org1;
                string Org2 = currentOrganization[0].Org2;
                HttpFileCollection files = HttpContext.Current.Request.Files;

                if (files.Count <= 0)
                {
                    message = (Enum_Message)(int)Enum_Message.Upload_File_Null;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }

                // Enumerating an HttpFileCollection yields the form keys, so each key is used to
                // index back to its file. Entries with an empty file name are skipped.
                foreach (string f in files)
                {
                    HttpPostedFile file = files[f];
                    if (!string.IsNullOrEmpty(file.FileName))
                    {
                        ExcelHelper eh = new ExcelHelper();//从excel中获取数据
                        string sheetName = "";//sheet名
                        DataTable dt = eh.GetExcelData(file, 0, ref sheetName);//根据excel取数据填充到表中
                        // These five names are the column names that the later row loops and the
                        // INSERT statements read by name.
                        eh.RenameTable(dt, "MLFB,Qty,Requested_Elivery_Date,Confirm_Delivery_Date,Discount_Factor");
                        // Sort_No records each row's position in the sheet, because the UNION
                        // query below returns matched rows before unmatched ones.
                        dt.Columns.Add(new DataColumn("Sort_No"));

                        // The first data row gets Sort_No 0, the second 1, and so on.
                        for (int q = 0; q < dt.Rows.Count; q++)  //是否含有“Z”，调用WEBAPI去除Z选项
                        {
                            // The check is case-sensitive, so only an uppercase Z triggers the web
                            // API call.
                            if (dt.Rows[q]["MLFB"].ToString().Contains("Z"))
                            {
                                dt.Rows[q]["MLFB"] = new API.WebApiClass().SortZOption(dt.Rows[q]["MLFB"].ToString());
                            }
                            dt.Rows[q]["Sort_No"] = q;
                        }

                        try
                        {
                            StringBuilder strSql = new StringBuilder();
                            // The millisecond timestamp suffix gives each upload its own table
                            // name.
                            string strDatetime = System.DateTime.Now.ToString("yyyyMMddhhmmssfff");

                            // This drop is appended after the SELECT, so the temporary table is
                            // removed within the same batch that creates, fills and reads it.
                            string donxtmpTableCreate = String.Format(" if object_id('TMP_Pab_Order_{0}') is not null Begin drop table TMP_Pab_Order_{0} End;", strDatetime);
                            strSql.Append(" CREATE  TABLE TMP_Pab_Order_" + strDatetime + @"
                    (
                      [ID] [int] IDENTITY(1,1) NOT NULL,
                      MLFB  NVARCHAR(100),
                        Qty NVARCHAR(100),
                        Requested_Elivery_Date NVARCHAR(100),
                        Confirm_Delivery_Date NVARCHAR(100),
                        Discount_Factor NVARCHAR(100),
                        Sort_No INT
                    
                    );");
                            if (dt.Rows.Count > 0)
                            {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    // A single blank MLFB rejects the whole file with serial_001
                                    // before any SQL is run, so no table is created.
                                    if (dt.Rows[i]["MLFB"].ToString().Trim() == "")
                                    {
                                        message = (Enum_Message)(int)Enum_Message.serial_001;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }
                                    // The MLFB has slashes, quotes, hyphens, equals signs and
                                    // whitespace removed, so "6ES7 214-1AG40" is stored as
                                    // "6ES72141AG40". The other values only have single quotes
                                    // doubled. Sort_No is written as a quoted value into the INT
                                    // column.
                                    strSql.Append(string.Format(" insert into TMP_Pab_Order_" + strDatetime + @" (MLFB, Qty, Requested_Elivery_Date, Confirm_Delivery_Date,Discount_Factor,Sort_No) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', N'{5}' ); "
                                        , dt.Rows[i]["MLFB"].ToString().Replace("\\", "").Replace("/", "").Replace("\"", "")
                                        .Replace("'", "").Replace("-", "").Replace("=", "").Replace(" ", "")
                                        .Replace("\n", "").Replace("\t", "").Replace("\r", "").TrimEnd()
                                        , dt.Rows[i]["Qty"].ToString().Replace("'", "''"), dt.Rows[i]["Requested_Elivery_Date"].ToString().Replace("'", "''"), dt.Rows[i]["Confirm_Delivery_Date"].ToString().Replace("'", "''")
                                        , dt.Rows[i]["Discount_Factor"].ToString().Replace("'", "''"), dt.Rows[i]["Sort_No"]));

                                }
                            }
                            // The first half returns uploaded rows found in V_MLFBInfo_Nocheck
                            // with master data and Standard '1'. The second half returns unmatched
                            // rows with blank descriptions, List_Price 0 and Standard '0'. In the
                            // unmatched rows every b column is null, including Org1 and Org2, so
                            // those rows pass the org check below.
                            string strsql = String.Format(@" select b.Mlfb_Sort_Option Mlfb,b.Description,b.Description_CN,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,b.Mlfb_Type,b.Pdt_Grt,
		                                        a.Qty Feedback_Qty, b.List_Price,a.Requested_Elivery_Date,a.Confirm_Delivery_Date,a.Discount_Factor,
	                                            '1' Standard,b.Org1,b.Org2,a.Sort_No,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status
				                                from {0} a
				                                left join V_MLFBInfo_Nocheck b on a.mlfb=b.Mlfb_Sort_Option 
                                                left join Base_PG3_Gross_Margin c on b.pg3=c.pg3 and c.Product_Source=b.country
                                                left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
				                                where b.Mlfb_Sort_Option is not null
                                                union all
				                                select a.mlfb,'' Description,'' Description_CN,'' PG0, '' PG1, '' PG2,'' PG3,PG6,PG7,'' Mlfb_Type,'' Pdt_Grt,
		                                        a.Qty Feedback_Qty, 0 List_Price,a.Requested_Elivery_Date,a.Confirm_Delivery_Date,a.Discount_Factor,
	                                            '0' Standard,b.Org1,b.Org2,a.Sort_No,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status
				                                from {0} a
				                                left join V_MLFBInfo_Nocheck b on a.mlfb=b.Mlfb_Sort_Option 
                                                left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
                                                left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
				                                where b.Mlfb_Sort_Option is  null ;", "TMP_Pab_Order_" + strDatetime);
                            // The batch runs in the order create, inserts, select, drop. The
                            // returned table holds the rows from the SELECT.
                            DataTable dtTbody = pc.ExecuteDataTable(strSql + strsql + donxtmpTableCreate);
                            if (dtTbody.Rows.Count > 0)
                            {
                                for (int i = 0; i < dtTbody.Rows.Count; i++)
                                {
                                    string dbOrg1 = dtTbody.Rows[i]["Org1"].ToString();
                                    string dbOrg2 = dtTbody.Rows[i]["Org2"].ToString();
                                    // The check applies only when both organization values are
                                    // filled. One mismatching row fails the whole upload with
                                    // serial_002.
                                    if (!string.IsNullOrEmpty(dbOrg1) && !string.IsNullOrEmpty(dbOrg2))
                                    {
                                        if (dbOrg1 != Org1 || dbOrg2 != Org2)
                                        {
                                            message = (Enum_Message)(int)Enum_Message.serial_002;
                                            return APIResult.ResponseJson(true, message, status, datenew);
                                        }
                                    }
                                }
                            }
                            dtTbody.AcceptChanges();
                            // Sorting on the integer Sort_No puts the rows back in sheet order,
                            // interleaving the matched and unmatched rows from the UNION.
                            dtTbody.DefaultView.Sort = "Sort_No ASC";
                            dtTbody = dtTbody.DefaultView.ToTable();
                            datenew = new DATANew<DataTable>(dtTbody);
                        }
                        catch (Exception fe)
                        {
                            message = (Enum_Message)(int)Enum_Message.Save_Error;
                            LogHelper.WriteLog("Post_Upload_MLFB_Data:" + System.DateTime.Now.ToString() + "保存错误" + fe.ToString() + "错误源：" + fe.Source + "堆栈信息：" + fe.StackTrace);
                        }
                    }
                }
            }
            catch (Exception fe)
            {
                message = (Enum_Message)(int)Enum_Message.Save_Error;
                LogHelper.WriteLog("Post_Upload_MLFB_Data1:" + System.DateTime.Now.ToString() + "保存错误" + fe.ToString() + "错误源：" + fe.Source + "堆栈信息：" + fe.StackTrace);
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion

        /// <summary>
        /// 根据Mlfb查询物料信息
        /// </summary>
        /// <param name="Mlfb_Sort_Option"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_MLFB_Info(string Mlfb_Sort_Option)
        {
            // The single lookup uses the same Z normalization and org rule as the upload. Its
            // value goes in as a SQL parameter, and only slashes, quotes, hyphens and equals signs
            // are removed, not whitespace.
            List<Auth_Role> currentOrganization = currentUserInfo.GetAuthRoleOrg();
            string Org1 = currentOrganization[0].Org1;
            string Org2 = currentOrganization[0].Org2;
            if (Mlfb_Sort_Option.Contains("Z"))//是否含有“Z”，调用WEBAPI去除Z选项
            {
                Mlfb_Sort_Option = new API.WebApiClass().SortZOption(Mlfb_Sort_Option);
            }
            string strSql = @"select b.Mlfb_Sort_Option Mlfb,b.Description Description,b.Description_CN,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,b.List_Price,'1' Standard,b.Org1,b.Org2,b.Mlfb_Type,b.Pdt_Grt,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status
                from V_MLFBInfo_Nocheck b  left join Base_PG3_Gross_Margin c on b.pg3=c.pg3 and c.Product_Source=b.country
                left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id where Mlfb_Sort_Option=@Mlfb_Sort_Option ";
            SqlParameter[] selectSqlParam = { new SqlParameter("@Mlfb_Sort_Option", Mlfb_Sort_Option.Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("=", "")) };
            DataTable dt = pc.ExecuteDataTable(strSql, selectSqlParam);
            // Only the first returned row's organization is checked.
            if (dt.Rows.Count > 0)
            {
                string dbOrg1 = dt.Rows[0]["Org1"].ToString();
                string dbOrg2 = dt.Rows[0]["Org2"].ToString();
                if (!string.IsNullOrEmpty(dbOrg1) && !string.IsNullOrEmpty(dbOrg2))
                {
                    if (dbOrg1 != Org1 || dbOrg2 != Org2)
                    {
                        message = (Enum_Message)(int)Enum_Message.serial_002;
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                }
            }
            datenew = new DATANew<DATAInfo<DataTable>>(new DATAInfo<DataTable>(dt));
            // When nothing matches, the normalized number itself is returned in place of the empty
            // table, so the caller can see which value was searched.
            if (dt.Rows.Count == 0)
            {
                datenew = new DATANew<string>(Mlfb_Sort_Option);
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #region  根据Mlfb查询LP描述预数据
        /// <summary>
        /// 根据Mlfb查询LP描述预数据
        /// </summary>
        /// <param name="OrderNumber"></param>
        /// <returns></returns>
        [HttpGet]
        [AllowAnonymous]
        public JObject Get_MLFB_LP_Des_Src(string OrderNumber)
        {
            LPMlfb LP = new LPMlfb("renratix", OrderNumber, "<APP_KEY>");
            // The service URL is the LPServiceUrl app setting with Selection/Get_MLFB_LP_Des
            // appended.
            string KeyValue = PostJson(System.Configuration.ConfigurationManager.AppSettings["LPServiceUrl"] + "Selection/Get_MLFB_LP_Des", JsonConvert.SerializeObject(LP));
            // The loop always makes three passes but posts again only while the previous result is
            // null. That gives at most four requests in total, with no delay between them.
            for (int i = 0; i < 3; i++)
            {
                if (KeyValue == null)
                {
                    KeyValue = PostJson(System.Configuration.ConfigurationManager.AppSettings["LPServiceUrl"] + "Selection/Get_MLFB_LP_Des", JsonConvert.SerializeObject(LP));
                }
            }
            if (KeyValue == null)
            {
                return null;
            }
            JObject str_OrderNumber = null;
            // Only a JSON array response is used. An empty array, an object response or a first
            // element that is not an object all produce null.
            if (KeyValue != null && KeyValue.Trim().StartsWith("["))
            {
                JArray jarr = (JArray)JsonConvert.DeserializeObject(KeyValue);
                if (jarr.Count > 0)
                {
                    str_OrderNumber = jarr.First as JObject;
                }
            }
            return str_OrderNumber;
        }

        /// <summary>
        /// The body is sent as UTF-8 JSON with an explicit content length. Any exception, including
        /// the WebException that GetResponse throws on an error HTTP status, is logged and turned
        /// into null, which the retry loop above depends on.
        /// </summary>
        private string PostJson(string url, string reqParams)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            byte[] postData;
            postData = Encoding.UTF8.GetBytes(reqParams);
            request.ContentLength = postData.Length;
            try
            {
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(postData, 0, postData.Length);
                requestStream.Close();
                // The whole response body is read as text, and no content type or status check is
                // made before it is returned.
                var response = (HttpWebResponse)request.GetResponse();
                var reader = new StreamReader(response.GetResponseStream());
                var responseString = reader.ReadToEnd();
                reader.Close();
                return responseString;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(ex.ToString());
                return null;
            }
        }
        #endregion

    }
}
