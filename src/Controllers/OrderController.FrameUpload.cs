/*
 * Handles agreement lookup and Excel uploads of product lists for orders, with private helpers
 * that write approval history and map product-group codes. Each upload action reads every posted
 * file through ExcelHelper and copies its rows into a table named TMP_Offer_ plus a 17-digit
 * timestamp. It then joins that table to V_MLFBInfo and the gross-margin tables, drops the table
 * in the same batch, and returns the joined rows. The second upload action also totals the list
 * value to pick an agreement discount tier and restores the sheet's row order. The actions report
 * through the shared message, status and datenew members passed to APIResult.ResponseJson, so
 * whichever step writes message last decides what the caller sees.
 */
using Newtonsoft.Json;
using Swashbuckle.Swagger.Annotations;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using EMSPR.Common;
using EMSPR.DALFactory;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using SPR.WebAPI.Models;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using System.Net.Http.Headers;

namespace SPR.WebAPI.Controllers
{
    public partial class OrderController : BaseApiController
    {
        
        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null, which string.Format and + concatenation both write as
        /// empty text.
        /// </summary>
        private static string SqlEscape(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// Sets WF_Tech_Review.Order_DT_Id for one order. Review rows are matched to Proc_Order by
        /// order number and round, then to the order's Proc_Order_DT line whose Mlfb equals the
        /// review's Product_Id, and take that line's Id. Because the joins are inner joins, reviews
        /// with no matching detail line keep their current value.
        /// </summary>
        private void UpdateVCBOrderDetailID(string formid)
        {
            var sql = string.Format(@"update r set r.Order_DT_Id = b.Id
                from WF_Tech_Review r
                inner
                join Proc_Order a on r.Order_NO = a.Order_NO and r.Round = a.Round
                inner join Proc_Order_DT b on a.FORMID = b.FORMID and r.Product_Id = b.Mlfb
                where a.formid='{0}'", SqlEscape(formid));
            pc.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Writes workflow history for the order's current Status and queues an e-mail notice.
        /// Status 1 (submit) records the applicant and sold-to name and adds an audit row naming
        /// the manager as the node-1 approver, notifying the manager. Status 2 (approved) and 4
        /// (rejected) record the manager's decision and notify the applicant; on reject,
        /// rejectComments is both the history comment and the notice text. Any other status,
        /// including null, writes nothing.
        /// </summary>
        private void SaveHistoryAndApproval(Proc_Order order,string rejectComments) {
            string formid = order.FORMID.ToString();
            string creator = order.Applicant;
            string approver = order.ApplicantManager;
            string sold_to_name = order.Sold_To_Name_CN;
            
            int? status = order.Status;

            // Display name of the manager, looked up by login ID; it fills the approver JSON and
            // the name column of the approve and reject history rows.
            string _approver = pc.ExecuteScalar("select user_name_cn from auth_internal_user_profile where login_id='" + SqlEscape(approver) + "'");
            if (status != null)
            {
                switch (status)
                {
                    case 1://submit
                        // Approver list stored in the audit row's node1 column. It is built by
                        // plain concatenation, and SQL quote doubling is applied once to the
                        // finished text in the insert below.
                        string approverJson = "{\"Node_ID\":1,\"User_ID\":1,\"Node_Name\": \"Sales\",\"Users\": [{\"ID\":1,\"Login_ID\": \""+ approver + "\",\"User_Name_CN\": \""+ _approver + "\",\"User_Name_EN\": \""+ _approver + "\"}]}";
                        // No column list is given, so the values must follow wf_approval_his
                        // column order; the creator login and sold-to company name fill the actor
                        // fields.
                        pc.ExecuteNonQuery("insert into wf_approval_his values('" + SqlEscape(formid) + "','ORDER',N'外部客户',0,getdate(),N'提交申请',N'提交申请','" + SqlEscape(creator) + "',N'" + SqlEscape(sold_to_name) + "')");
                        // formid is concatenated into the format string itself, while the approver
                        // JSON fills the {0} placeholder.
                        pc.ExecuteNonQuery(string.Format("insert into wf_instance_audit(incident" +
                            ",wf_definition_id" +
                            ",processname" +
                            ",formid" +
                            ",version" +
                            ",is_manual_changed" +
                            ",node1" +
                            ",org1" +
                            ",org2" +
                            ",create_by" +
                            ",create_on)values(0,0,'ORDER','" + SqlEscape(formid) + "',1,0,N'{0}'" +
                            ",'0001'" +
                            ",'00010001'" +
                            ",-1" +
                            ",getdate())", SqlEscape(approverJson)));
                        //send email
                        emailTemplate.SaveEmailNotice("Order", "0", "Proc_Order", approver, formid, "提交申请", "00030001");
                        break;
                    case 2://approvaed
                        
                        pc.ExecuteNonQuery("insert into wf_approval_his values('" + SqlEscape(formid) + "','ORDER',N'销售',0,getdate(),N'同意',N'同意','" + SqlEscape(approver) + "',N'" + SqlEscape(_approver) + "')");
                        emailTemplate.SaveEmailNotice("Order", "0", "Proc_Order", creator, formid, "审批通过", "00030003");
                        break;
                    case 4://Rejected
                        
                        pc.ExecuteNonQuery("insert into wf_approval_his values('" + SqlEscape(formid) + "','ORDER',N'销售',0,getdate(),N'拒绝',N'"+ SqlEscape(rejectComments) + "','" + SqlEscape(approver) + "',N'" + SqlEscape(_approver) + "')");
                        emailTemplate.SaveEmailNotice("Order", "0", "Proc_Order", creator, formid, rejectComments, "00030004");
                        break;
                }
            }
        }

        /// <summary>
        /// Maps a raw PG0 code to a short group name, e.g. "LocalVCB" and "LocalVI" both give
        /// "LMVC". An unlisted code is returned unchanged and null returns null.
        /// </summary>
        private string ConversionName(string pg0)
        {
            string name = pg0;
            if (pg0 != null)
            {
                switch (pg0)
                {
                    case "5SL": name = "CP"; break;
                    case "PMC": name = "PD"; break;
                    case "LocalVCB": name = "LMVC"; break;
                    case "ImportVCB": name = "IMVC"; break;
                    case "LocalVI": name = "LMVC"; break;
                }
            }
            return name;
        }

        /// <summary>
        /// Maps a group code plus origin to a name. "MVC" gives "IMVC" when country equals "Import"
        /// ignoring case, otherwise "LMVC", including when country is null. "CP", "PD", "DB" and
        /// "SE" pass through; any other code, or a null pg0, yields an empty string, unlike the
        /// one-argument overload.
        /// </summary>
        private string ConversionName(string pg0,string country)
        {
            string name ="";
            if (pg0 != null)
            {
                switch (pg0)
                {
                    case "MVC":
                        if (country != null && country.Equals("Import",StringComparison.CurrentCultureIgnoreCase))
                        {
                            name="IMVC";
                            // This break leaves the switch, so the LMVC assignment below is
                            // skipped for imports.
                            break;
                        }
                        name="LMVC"; break;
                    case "CP":
                    case "PD":
                    case "DB":
                    case "SE":
                        name = pg0;
                        break;
                }
            }
            return name;
        }
        /// <summary>
        /// 获取AgreeMentNo号
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="padNo">工厂</param>
        /// <param name="venderNo">客户</param>
        /// <returns></returns>
        [HttpGet]
        public string Get_AgreeMentNo(string type = "", string padNo = "", string venderNo = "")
        {
            var _user = currentUserInfo.GetAuthUser();
            var _userRoleOrg = currentUserInfo.GetAuthRoleOrg();
            // Only the first role-org entry is used, so a user with several orgs sees the
            // agreements of the first one. An empty list throws here, and this action has no try
            // block.
            var org1 = _userRoleOrg[0].Org1;
            var org2 = _userRoleOrg[0].Org2;
            // Keeps active agreements only: start_date has passed and end_date is on or after
            // today's date as yyyy-mm-dd text (style 23), so an agreement ending today still
            // counts.
            var sql = @"select b.PAB_Name_CN,b.PAB_Name_EN,c.Company_Name_CN,c.Company_Name_EN,a.* from Base_Agreement a
  left join Base_PAB_Basic_Info b on a.factory_id =b.PAB_NO
  left join Base_Sold_To c on a.dis_no =c.cusomer_no
  where a.start_date<=getdate() and end_date>=CONVERT(varchar(100), GETDATE(), 23) and a.Org1='" + SqlEscape(org1) + "' and a.Org2='" + SqlEscape(org2) + "' ";
            var whereStr = "";
            // Each filter is added only when its parameter is non-empty, e.g. type "A" alone adds
            // just the request_Type_code condition.
            if (!string.IsNullOrEmpty(type))
            {
                whereStr += " and request_Type_code='" + SqlEscape(type) + "' ";
            }
            if (!string.IsNullOrEmpty(padNo))
            {
                // A blank factory_id also matches, so agreements not tied to a factory appear for
                // every factory filter; the dis_no filter below works the same way.
                whereStr += " and (factory_id='" + SqlEscape(padNo) + "' or isnull(factory_id,'')='' )";
            }
            if (!string.IsNullOrEmpty(venderNo))
            {
                whereStr += " and (dis_no='" + SqlEscape(venderNo) + "' or isnull(dis_no,'')='' ) ";
            }

            DataTable _aListData = pc.ExecuteDataTable(sql + whereStr);
            datenew = new j<DataTable>(_aListData);
            
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 新框架上传mlfb excel文件
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_Upload_MLFB_Data_Frame()
        {
            try
            {
                
                // Every file in the request is processed. Each file that succeeds replaces
                // datenew, so when several files are posted only the last one's rows are returned.
                HttpFileCollection files = HttpContext.Current.Request.Files;
                // An empty request returns at once with NO_FILE_UPLOAD as the message.
                if (files.Count <= 0)
                {
                    message = Enum_Message.NO_FILE_UPLOAD;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                foreach (string item in files.AllKeys)
                {
                    var _file = files[item];
                    // Parts with an empty file name are skipped without any message.
                    if (!string.IsNullOrEmpty(_file.FileName))
                    {
                        /* 读取excel,创建临时表 */
                        ExcelHelper eh = new ExcelHelper();
                        string table = "";
                        DataTable dt = eh.GetExcelData(_file, 0, ref table);
                        // All row lookups below go by these twelve names, so the sheet's columns
                        // are expected in this order.
                        eh.RenameTable(dt, "MLFB,Briefdescription,PG0,PG1,PG2,PG3,Catalog,LPrice,Qty,StandardDiscount,SpecialDiscount,NetpriceASD");
                        /* 批量处理excel数据 */
                        try
                        {
                            StringBuilder sb = new StringBuilder();
                            // The millisecond timestamp gives each request its own table name,
                            // TMP_Offer_ plus 17 digits. It is a regular table, so the batch drops
                            // it explicitly after reading.
                            var guid = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                            // Every data column is NVARCHAR(100), so spreadsheet text is stored as
                            // typed; numeric meaning only matters in later joins and calculations.
                            sb.Append(
                                @" CREATE  TABLE TMP_Offer_"+ guid+ @"
                    (
                      [ID] [int] IDENTITY(1,1) NOT NULL,
                      MLFB  NVARCHAR(100),
                        Briefdescription NVARCHAR(100),
                        PG0 NVARCHAR(100),
                        PG1 NVARCHAR(100),
                        PG2 NVARCHAR(100),
                        PG3 NVARCHAR(100),
                        Catalog NVARCHAR(100),
                        LPrice NVARCHAR(100),
                        Qty NVARCHAR(100),
                        StandardDiscount NVARCHAR(100),
                        SpecialDiscount NVARCHAR(100),
                        NetpriceASD NVARCHAR(100)
                    
                    );");
                            
                            #region sb拼接字符串
                            if (dt.Rows.Count > 0)
                            {

                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    
                                    #region 判断信息栏是否完成
                                    // The first row missing MLFB, Qty or SpecialDiscount ends the
                                    // whole request with REQUIRE_INFO_MIS. Nothing has been sent
                                    // to the database yet, because the batch is still being built.
                                    if (dt.Rows[i]["MLFB"].ToString().Trim() == "" || dt.Rows[i]["Qty"].ToString().Trim() == "" || dt.Rows[i]["SpecialDiscount"].ToString().Trim() == "" )
                                    {
                                        message = Enum_Message.REQUIRE_INFO_MIS;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }
                                    #endregion

                                    // MLFB is cleaned rather than quote-escaped so it can match
                                    // Mlfb_Sort_Option: backslashes, slashes, quotes, dashes,
                                    // equals signs, spaces, tabs and line breaks are removed, e.g.
                                    // "AB 12-3" becomes "AB123". Empty LPrice and StandardDiscount
                                    // become 0, and a percent sign is stripped from discounts, so
                                    // "15%" is stored as 15.
                                    sb.Append(string.Format(
                                        @" insert into TMP_Offer_" + guid + @" (MLFB, Briefdescription, PG0, PG1, PG2, PG3, Catalog, LPrice, Qty, StandardDiscount, SpecialDiscount, NetpriceASD) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', N'{5}', N'{6}', N'{7}', N'{8}', N'{9}', N'{10}', N'{11}' ); "
                                        , dt.Rows[i]["MLFB"].ToString().Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("=", "").Replace(" ", "").Replace("\n", "").Replace("\t", "").Replace("\r", "").TrimEnd(),
                                        SqlEscape(dt.Rows[i]["Briefdescription"]),
                                        SqlEscape(dt.Rows[i]["PG0"]),
                                        SqlEscape(dt.Rows[i]["PG1"]),
                                        SqlEscape(dt.Rows[i]["PG2"]),
                                        SqlEscape(dt.Rows[i]["PG3"]),
                                        SqlEscape(dt.Rows[i]["Catalog"]),
                                        dt.Rows[i]["LPrice"].ToString() == "" ? "0" : SqlEscape(dt.Rows[i]["LPrice"]),
                                        SqlEscape(dt.Rows[i]["Qty"]),
                                        dt.Rows[i]["StandardDiscount"].ToString() == "" ? "0" : SqlEscape(dt.Rows[i]["StandardDiscount"].ToString().Replace("%", "")),
                                        dt.Rows[i]["SpecialDiscount"] == "" ? "0" : SqlEscape(dt.Rows[i]["SpecialDiscount"].ToString().Replace("%", "")),
                                        SqlEscape(dt.Rows[i]["NetpriceASD"])
                                        ));
                                    
                                    
                                }
                            }
                            #endregion

                            //最新Offer订购单拼接SQL
                            var sql = string.Format(@" select d.*,b.Mlfb_Sort_Option,b.Description_CN  Description,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,b.Standard_Discount_Off,
			                    a.Qty Initial_Qty,a.SpecialDiscount Initial_Special_Discount_Off,
				                b.List_Price,b.List_Price_Currency,b.GA_Price,b.GA_Currency,b.Country,'1' Standard,b.Is_Valid
				                from {0} a
				                left join V_MLFBInfo b on a.mlfb=b.Mlfb_Sort_Option 
                            left join Base_PG3_Gross_Margin c on b.pg3=c.pg3 and c.Product_Source=b.country
                            left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
				                where b.Mlfb_Sort_Option is not null ", "TMP_Offer_" + guid);

                            // Appended after the select, so the table is removed in the same batch
                            // once the rows have been read.
                            var secondDrop = string.Format(@" if object_id('TMP_Offer_" + guid + "') is not null Begin drop table TMP_Offer_" + guid + " End;");
                            // The whole text (create, inserts, select, drop) is passed to
                            // SelectAndSortOrderNew, and the text it returns is what runs on the
                            // next line.
                            sql = (new API.WebApiClass()).SelectAndSortOrderNew(sb.ToString() + sql + secondDrop);
                            // The final where clause drops rows whose MLFB has no match in
                            // V_MLFBInfo, so the result can have fewer rows than the sheet, with
                            // no message about it.
                            DataTable dtMlfb = pc.ExecuteDataTable(sql);
                            datenew = new j<DataTable>(dtMlfb);
                        }
                        catch (Exception err)
                        {
                            // An error in one file is logged and sets ERROR, then the loop goes on
                            // to the next file. A later file that succeeds replaces datenew but
                            // leaves ERROR in message.
                            message = Enum_Message.ERROR;
                            MethodBase method = MethodBase.GetCurrentMethod();
                            LogHelper.WriteLog(method.Name + ":" + DateTime.Now.ToString() + "错误" + err.ToString() + "错误源：" + err.Source + "堆栈信息：" + err.StackTrace);
                        }
                        
                    }
                    
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-file block, such as reading Request.Files.
                message = Enum_Message.ERROR;
                MethodBase method = MethodBase.GetCurrentMethod();
                LogHelper.WriteLog(method.Name + ":" + DateTime.Now.ToString() + "错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }
            // Reached on success, after a per-file error, or after the outer catch; the response
            // carries whatever datenew and message were last set to.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 新框架上传mlfb excel文件,按协议号取折扣
        /// </summary>
        /// <param name="agreementNo">协议号</param>
        /// <returns></returns>
        [HttpPost]
        public string Post_Upload_MLFB_Data_FrameNew(string agreementNo)
        {
            try
            {
                // org1 and org2 stay empty for external users. Internal users, whose ExternalType
                // is empty, must post Org1 and Org2 form fields; a missing field throws on
                // ToString and is handled by the outer catch.
                string org1 = "";
                string org2 = "";
                string externalType = currentUserInfo.GetUserInfo().ExternalType;
                if (string.IsNullOrEmpty(externalType))
                {
                    org1 = HttpContext.Current.Request.Form["Org1"].ToString();
                    org2 = HttpContext.Current.Request.Form["Org2"].ToString();
                }
                HttpFileCollection files = HttpContext.Current.Request.Files;
                if (files.Count <= 0)
                {
                    message = Enum_Message.NO_FILE_UPLOAD;
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                foreach (string item in files.AllKeys)
                {
                    var _file = files[item];
                    if (!string.IsNullOrEmpty(_file.FileName))
                    {
                        /* 读取excel,创建临时表 */
                        ExcelHelper eh = new ExcelHelper();
                        string table = "";
                        DataTable dt = eh.GetExcelData(_file, 0, ref table);
                        eh.RenameTable(dt, "MLFB,Briefdescription,PG0,PG1,PG2,PG3,Catalog,LPrice,Qty,StandardDiscount,SpecialDiscount,NetpriceASD");
                        // SortNo records each row's position in the sheet (0, 1, 2, …) so the
                        // result can be put back in upload order after the joins.
                        dt.Columns.Add(new DataColumn("SortNo"));
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // MLFB values containing Z are rewritten by SortZOption before the
                            // cleaning and matching below.
                            if (dt.Rows[i]["MLFB"].ToString().Contains("Z"))
                            {
                                dt.Rows[i]["MLFB"] = new API.WebApiClass().SortZOption(dt.Rows[i]["MLFB"].ToString());
                            }
                            dt.Rows[i]["SortNo"] = i;
                        }
                        /* 批量处理excel数据 */
                        try
                        {
                            StringBuilder sb = new StringBuilder();
                            var guid = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                            // Built here but appended only to the final select, so the table is
                            // dropped in the batch that reads it.
                            var dropSql = string.Format(@" if object_id('TMP_Offer_" + guid + "') is not null Begin drop table TMP_Offer_" + guid + " End;");
                            sb.Append(
                                @" CREATE  TABLE TMP_Offer_" + guid + @"
                    (
                      [ID] [int] IDENTITY(1,1) NOT NULL,
                      MLFB  NVARCHAR(100),
                        Briefdescription NVARCHAR(100),
                        PG0 NVARCHAR(100),
                        PG1 NVARCHAR(100),
                        PG2 NVARCHAR(100),
                        PG3 NVARCHAR(100),
                        Catalog NVARCHAR(100),
                        LPrice NVARCHAR(100),
                        Qty NVARCHAR(100),
                        StandardDiscount NVARCHAR(100),
                        SpecialDiscount NVARCHAR(100),
                        NetpriceASD NVARCHAR(100),
                        SortNo INT
                    
                    );");

                            #region sb拼接字符串
                            if (dt.Rows.Count > 0)
                            {
                                for (int i = 0; i < dt.Rows.Count; i++)
                                {
                                    #region 判断信息栏是否完成
                                    // Unlike the first upload action, SpecialDiscount is not
                                    // required, because the discount comes from the agreement.
                                    if (dt.Rows[i]["MLFB"].ToString().Trim() == "" || dt.Rows[i]["Qty"].ToString().Trim() == "")
                                    {
                                        message = Enum_Message.REQUIRE_INFO_MIS;
                                        return APIResult.ResponseJson(true, message, status, datenew);
                                    }
                                    #endregion

                                    // Uses the same cleaning and zero defaults as the first upload
                                    // action; SortNo is written unquoted into the INT column.
                                    sb.Append(string.Format(
                                        @" insert into TMP_Offer_" + guid + @" (MLFB, Briefdescription, PG0, PG1, PG2, PG3, Catalog, LPrice, Qty, StandardDiscount, SpecialDiscount, NetpriceASD,SortNo) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', N'{5}', N'{6}', N'{7}', N'{8}', N'{9}', N'{10}', N'{11}',{12} ); "
                                        , dt.Rows[i]["MLFB"].ToString().Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("=", "").Replace(" ", "").Replace("\n", "").Replace("\t", "").Replace("\r", "").TrimEnd(),
                                        SqlEscape(dt.Rows[i]["Briefdescription"]),
                                        SqlEscape(dt.Rows[i]["PG0"]),
                                        SqlEscape(dt.Rows[i]["PG1"]),
                                        SqlEscape(dt.Rows[i]["PG2"]),
                                        SqlEscape(dt.Rows[i]["PG3"]),
                                        SqlEscape(dt.Rows[i]["Catalog"]),
                                        dt.Rows[i]["LPrice"].ToString() == "" ? "0" : SqlEscape(dt.Rows[i]["LPrice"]),
                                        SqlEscape(dt.Rows[i]["Qty"]),
                                        dt.Rows[i]["StandardDiscount"].ToString() == "" ? "0" : SqlEscape(dt.Rows[i]["StandardDiscount"].ToString().Replace("%", "")),
                                        dt.Rows[i]["SpecialDiscount"] == "" ? "0" : SqlEscape(dt.Rows[i]["SpecialDiscount"].ToString().Replace("%", "")),
                                        SqlEscape(dt.Rows[i]["NetpriceASD"]),
                                        dt.Rows[i]["SortNo"]
                                        ));
                                }
                            }
                            #endregion

                            // The create and inserts run first as their own batch, because the
                            // total below must be read from the filled table before the discount
                            // query is built.
                            pc.ExecuteNonQuery(sb.ToString());
                            // Total list value of the matched rows, the sum of qty × list_price;
                            // e.g. rows of 2 × 100 and 3 × 50 give 350. Rows without a V_MLFBInfo
                            // match add nothing.
                            var totalAmount = pc.ExecuteScalar("select  sum(a.qty*b.list_price)  from TMP_Offer_" + guid + " a  inner  join V_MLFBInfo b on a.mlfb=b.Mlfb_Sort_Option");

                            //按协议阶梯取折扣
                            var sql = string.Format(@" select d.*,b.Mlfb_Sort_Option,b.Description,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,b.Standard_Discount_Off,
				                a.Qty Initial_Qty,case when '{1}'>= isnull(step1,0) and ( '{1}' <= isnull(step2,0) or isnull(step2,0)=0) then bt.step1_discount  
                                       when '{1}'>= isnull(step2,0) and ( '{1}' <= isnull(step3,0) or isnull(step3,0)=0) then bt.step2_discount  
                                       when '{1}'>isnull(step3,0) then bt.step3_discount end Initial_Special_Discount_Off,
				                b.List_Price,b.List_Price_Currency,b.GA_Price,b.GA_Currency,b.Country,'1' Standard,b.Is_Valid,b.Org1,b.Org2,a.SortNo,Exclude_Rule
				                from {0} a
				                left join V_MLFBInfo b on a.mlfb=b.Mlfb_Sort_Option 
                            left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
                            left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
                             left join (select distinct agreement_no,step1_discount,step2_discount,step3_discount,step1,step2,step3
				                 ,pg0,pg1,pg2,pg3,pg4,exclude_rule from base_agreement_detail) bt on b.PG0=bt.PG0 and (b.PG1=bt.PG1 or isnull(bt.PG1,'')='')   and (b.PG2=bt.PG2 or isnull(bt.PG2,'')='')  and (b.PG3=bt.PG3 or isnull(bt.PG3,'')='')  and (b.PG4=bt.PG4 or isnull(bt.PG4,'')='') and a.mlfb not like isnull(bt.exclude_rule,'')  and agreement_no=N'{2}'
				                where b.Mlfb_Sort_Option is not null ", "TMP_Offer_" + guid, totalAmount, SqlEscape(agreementNo));

                            // The discount comes from the agreementNo rows of
                            // base_agreement_detail matching on PG0, and on PG1–PG4 wherever the
                            // detail row fills them in. The total picks the tier: with steps 0,
                            // 10000 and 50000, a total of 20000 fails the first branch and takes
                            // step2_discount. A blank step2 or step3 leaves that tier open-ended.
                            // With no matching detail, Initial_Special_Discount_Off is null.
                            DataTable dtMlfb = pc.ExecuteDataTable(sql + dropSql);
                            // Exclude_Rule is a comma list of fragments; percent signs are removed
                            // from each. A row whose Mlfb_Sort_Option contains any non-blank
                            // fragment loses its discount and sets SPECIAL_DISCOUNT_MIS, e.g. rule
                            // "AB%,CD%" blanks the discount for "XAB1".
                            foreach (DataRow drMlfb in dtMlfb.Rows)
                            {
                                if (drMlfb["Exclude_Rule"].ToString().Length > 0 && drMlfb["Exclude_Rule"].ToString().Split(',').ToList().Where(u => drMlfb["Mlfb_Sort_Option"].ToString().Contains(u.Replace("%", "")) && !string.IsNullOrEmpty(u.Trim())).Count() > 0)
                                {
                                    message = Enum_Message.SPECIAL_DISCOUNT_MIS;
                                    drMlfb["Initial_Special_Discount_Off"] = DBNull.Value;
                                }
                            }
                            // Any row still without a discount, from no agreement match or an
                            // exclusion, sets SPECIAL_DISCOUNT_MIS, and all rows are still
                            // returned.
                            if (dtMlfb.Select("Initial_Special_Discount_Off is null ").Length != 0)
                            {
                                message = Enum_Message.SPECIAL_DISCOUNT_MIS;
                            }
                            // For internal users, only the first result row's Org1 and Org2 are
                            // compared with the posted values, and only when both are non-blank. A
                            // mismatch sets ORG_NOT_MATCH, replacing any discount message set
                            // above; the rows are still returned.
                            if (string.IsNullOrEmpty(externalType) && dtMlfb.Rows.Count > 0)
                            {
                                string mlfbOrg1 = dtMlfb.Rows[0]["Org1"].ToString();
                                string mlfbOrg2 = dtMlfb.Rows[0]["Org2"].ToString();
                                if (!string.IsNullOrEmpty(mlfbOrg1) && !string.IsNullOrEmpty(mlfbOrg2))
                                {
                                    if (mlfbOrg1 != org1 || mlfbOrg2 != org2)
                                    {
                                        message = Enum_Message.ORG_NOT_MATCH;
                                    }
                                }
                            }
                            // Marks the DBNull edits as accepted before the view copy. Sorting on
                            // the INT SortNo then restores the sheet order, which the joins do not
                            // keep.
                            dtMlfb.AcceptChanges();
                            dtMlfb.DefaultView.Sort = "SortNo ASC";
                            dtMlfb = dtMlfb.DefaultView.ToTable();
                            datenew = new j<DataTable>(dtMlfb);
                        }
                        catch (Exception err)
                        {
                            // As in the first upload action, the error is logged, message becomes
                            // ERROR, and the loop continues with the next file.
                            message = Enum_Message.ERROR;
                            MethodBase method = MethodBase.GetCurrentMethod();
                            LogHelper.WriteLog(method.Name + ":" + DateTime.Now.ToString() + "错误" + err.ToString() + "错误源：" + err.Source + "堆栈信息：" + err.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-file block, including a missing Org1 or Org2
                // form field.
                message = Enum_Message.ERROR;
                MethodBase method = MethodBase.GetCurrentMethod();
                LogHelper.WriteLog(method.Name + ":" + DateTime.Now.ToString() + "错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }
            // Returns the last datenew and message, whichever path was taken.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
    }
}
