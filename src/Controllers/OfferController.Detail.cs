/*
 * Serves the offer detail screens. A GET assembles one offer's header, its line items, the line
 * items of the latest earlier approved round, a count of orders that reference it, and a
 * price-not-change flag. A second GET looks up one MLFB with its gross-margin band; when an offer
 * is being edited, it fills an empty discount from that offer's existing lines. A POST imports
 * MLFB lines from uploaded Excel sheets through a temporary table, splits them into master-data
 * and unknown rows, and applies the same discount fallback. All reads go through pc; results
 * travel in the members message, status and datenew to APIResult.ResponseJson.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using System.Data.SqlClient;
using System.Data;
using EMSPR.Model;
using EMSPR.Common;
using SPR.WebAPI.Models;

using EMSPR.IBLL;
using EMSPR.Model.Enum;

namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {

        /// <summary>
        /// Get_GetOfferDetils
        /// </summary>
        [HttpGet]
        public string Get_GetOfferDetils(string Formid, bool view_only = true)
        {
            // Parsing first means a malformed Formid throws here, before any query runs. The
            // Guid's string form, not the raw argument, is then placed into the SQL text below.
            Guid wf_formid = new Guid(Formid);

            // The left joins keep the offer row even when no applicant user or key account
            // matches; those columns then come back null. Only row 0 of dt_first is read later, so
            // one row per formid is expected.
            DataTable dt_first = pc.ExecuteDataTable(@" select a.*,b.sales_type,ka.[KA_No]
            ,ka.[KA_NameCN]
            ,ka.[KA_NameEN]
	        ,ka.[KA_Type]
            ,ka.[Org1]
            ,ka.[Org2]
            ,ka.[OfferSales]
            ,ka.[OrderSales]
            ,ka.[Is_Valid]
            ,ka.[City_Name]
            ,ka.[Province_Name]
            ,ka.[Level_4_CN] from V_Offer_BaseInfo a left join v_user_info b on a.applicant=b.login_id
            left join V_Base_KeyAccount ka on a.Key_Account_Name=ka.KA_No where a.formid='" + wf_formid + "' ");

            // The win record is fetched by the same id and returned unchanged in the payload as
            // offerWin.
            Proc_Offer_Win offerWin = OfferWinService.FindEntity(wf_formid);
            
            
            
            // When view_only is true (the default), this result is replaced by the ViewOnly view
            // just below, so in view mode both queries run and only the second is kept.
            DataTable dt = pc.ExecuteDataTable(@" select * from V_Offer_DT where formid='" + wf_formid + "' order by sort_no ");
            if (view_only)//只供查看
            {
                dt = pc.ExecuteDataTable(@" select * from V_Offer_DT_ViewOnly where formid='" + wf_formid + "' order by sort_no ");
            }
            // dt_last stays null when there is no header row, when Round is 1, or when no earlier
            // round has status '2'. The client then receives null for it.
            DataTable dt_last = null;
            if (dt_first.Rows.Count > 0)
            {
                string OfferNo = dt_first.Rows[0]["Offer_NO"].ToString();
                // Round is read as text and converted, so a null or non-numeric Round throws and
                // fails the whole request.
                int offerRound = Convert.ToInt32(dt_first.Rows[0]["Round"].ToString());
                //查找上一轮的dt
                //当round=1时为初次询价，不需要计算上一轮的
                if (Convert.ToInt32(offerRound) > 1)
                {
                    // These parameters select the highest earlier round with status '2' for the
                    // same Offer_NO. For example, with rounds 1 and 3 approved and the current
                    // round 4, the query picks round 3, since it takes the top row by Round
                    // descending.
                    SqlParameter[] roundParameters = {
                        new SqlParameter("@Offer_NO", OfferNo),
                        new SqlParameter("@Round", offerRound.ToString())
                    };
                    DataTable dt_tmp = pc.ExecuteDataTable("select  top 1 formid from V_Offer_BaseInfo where  status='2' and Offer_NO=@Offer_NO and Round<@Round   order by Round desc ", roundParameters);
                    if (dt_tmp.Rows.Count > 0)
                    {
                        // The previous round's items use the same view choice as the current
                        // items, so dt_second and dt_last share one column layout.
                        dt_last = pc.ExecuteDataTable(" select * from V_Offer_DT where formid='" + dt_tmp.Rows[0]["formid"] + "'  order by sort_no ");

                        if (view_only)//只供查看
                        {
                            dt_last = pc.ExecuteDataTable(" select * from V_Offer_DT_ViewOnly where formid='" + dt_tmp.Rows[0]["formid"] + "'  order by sort_no ");
                        }
                    }

                }



            }
            
            //传入当前询价单formid，判断该询价单是否被订单引用，不允许修改询价单
            string FormCount = pc.ExecuteScalar(@" select count(1) from (select Order_NO,Offer_No from proc_order  where Offer_Form_ID ='" + wf_formid + "'and status!='4' group by Order_NO,Offer_No) a");
            // This local message is what the payload carries. The response's own message argument
            // below is the member this.message.
            string message = "";
            // The current form is checked first. If it has no price-not-change records, the form
            // of round minus one is checked instead. That lookup has no status filter, unlike the
            // dt_last lookup. In round 1 it searches round 0, which normally matches nothing.
            DataTable dtOfferPriceNotChangeRecord = pc.ExecuteDataTable(string.Format("select * from v_OfferPriceNotChangeList where formid='{0}'", Formid));
            if (dtOfferPriceNotChangeRecord.Rows.Count == 0)
            {
                
                DataTable dtchangeround = pc.ExecuteDataTable(string.Format("select round-1 as round,offer_no from proc_offer where formid='{0}'", Formid));
                if (dtchangeround.Rows.Count > 0)
                {
                    SqlParameter[] offerParameters = {
                        new SqlParameter("@offer_no", dtchangeround.Rows[0]["offer_no"].ToString()),
                        new SqlParameter("@round", dtchangeround.Rows[0]["round"].ToString())
                    };
                    // Only the first matching formid of the earlier round is used.
                    DataTable dtformid = pc.ExecuteDataTable("select formid from proc_offer where offer_no=@offer_no and round=@round", offerParameters);                   
                    if (dtformid.Rows.Count > 0)
                    {
                        dtOfferPriceNotChangeRecord = pc.ExecuteDataTable(string.Format("select * from v_OfferPriceNotChangeList where formid='{0}'", dtformid.Rows[0]["formid"].ToString()));
                    }
                }
            }
            // A record found on either the current or the previous form sets the message to the
            // ToString() text of message_107.
            if (dtOfferPriceNotChangeRecord.Rows.Count > 0)
            {
                message = EMSPR.Model.Enum.Enum_Message.message_107.ToString();
            }
            // dt_second holds the current line items; the client reads all six values under
            // datenew.dt.
            datenew = new
            {
                dt = new
                {
                    dt_first = dt_first,
                    dt_second = dt,
                    dt_last = dt_last,
                    message = message,
                    FormCount = FormCount,
                    offerWin = offerWin
                }
            };
            // The response passes this.message and status, which are members, while the
            // price-not-change text travels inside the payload.
            return APIResult.ResponseJson(true, this.message, status, datenew);
        }



        /// <summary>
        /// Get_MLFB 改版OK7
        /// 加载MLFB信息
        /// </summary>
        [HttpGet]
        public string Get_MLFB_Info(string Mlfb_Sort_Option, string formid = "")
        {

            // The office of the caller comes from the first role only; an empty role list makes
            // this indexer throw ArgumentOutOfRangeException.
            List<Auth_Role> role_userOrg = currentUserInfo.GetAuthRoleOrg();
            string org1 = role_userOrg[0].Org1;
            string org2 = role_userOrg[0].Org2;

            // Any uppercase Z anywhere in the part number triggers SortZOption, the same rule the
            // upload applies to each row.
            if (Mlfb_Sort_Option.Contains("Z"))
            {
                Mlfb_Sort_Option = new API.WebApiClass().SortZOption(Mlfb_Sort_Option);
            }

            string strSql = "";

            // Without a formid, only master data and the gross-margin band are read. With one, the
            // offer's existing line for the same MLFB is also left-joined, adding its quantity,
            // discounts and net price. The literal '1' Standard marks the row as coming from
            // master data.
            if (string.IsNullOrEmpty(formid))
            {
                strSql = @" select d.*,b.Mlfb_Sort_Option,b.Description_CN Description,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,b.Standard_Discount_Off,b.List_Price,b.List_Price_Currency,b.GA_Price,b.GA_Currency,b.Country,'1' Standard,b.Is_Valid,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status,b.Org1,b.Org2 
from V_MLFBInfo_Nocheck b  left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id where Mlfb_Sort_Option=@Mlfb_Sort_Option ";
            }
            else
            {
                // An invalid formid throws here. This sits outside any try, so the exception
                // leaves the method.
                Guid wf_formid = new Guid(formid);
                strSql = @"select e.Offer_Qty,e.Initial_Qty,e.Initial_Special_Discount_Off,e.Offer_Approval_Special_Discount_Off Offer_Special_Discount_Off,
Offer_Net_Price Offer_NetPrice,d.*,b.Mlfb_Sort_Option,b.Description_CN  Description,
b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,b.Standard_Discount_Off,b.List_Price,b.List_Price_Currency,b.GA_Price,b.GA_Currency,b.Country,
'1' Standard,b.Is_Valid,b.Min_Qty ,b.Active_Time,b.Inactive_Time,b.Material_Status,b.Org1,b.Org2
from V_MLFBInfo_Nocheck b  left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id 
left join V_Offer_DT_OneMlfb e on  b.Mlfb_Sort_Option=e.mlfb and e.formid='" + wf_formid + @"'
where Mlfb_Sort_Option=@Mlfb_Sort_Option ";
            }

            // The value bound to the parameter drops backslash, slash, double quote, apostrophe,
            // hyphen and equals, so "AB-12=3" is matched as "AB123". The Mlfb_Sort_Option variable
            // itself keeps those characters and is what gets returned when nothing matches.
            SqlParameter[] parameters = {
                new SqlParameter("@Mlfb_Sort_Option",Mlfb_Sort_Option.Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("=", ""))
                    };

            DataTable dt = pc.ExecuteDataTable(strSql, parameters);
            // The office check looks at the first row only, and only when both of its Org values
            // are non-empty. A mismatch with either of the caller's Org1/Org2 sets message_93, but
            // the data is still returned.
            if (dt.Rows.Count > 0)
            {
                string dt_Org1 = dt.Rows[0]["Org1"].ToString();
                string dt_Org2 = dt.Rows[0]["Org2"].ToString();
                //mlfb office权限判断
                if (!string.IsNullOrEmpty(dt_Org1) && !string.IsNullOrEmpty(dt_Org2))
                {
                    if (dt_Org1 != org1 || dt_Org2 != org2)
                    {
                        message = EMSPR.Model.Enum.Enum_Message.message_93;
                    }
                }


            }




            //编辑询价单，如果offer-mlfb信息不为空，使用记录修改前使用的折扣
            //run在上传拿不到formid，放在get_mlfb_info里直接传入formid
            if (formid.Length > 0)
            {
                // rows_dt is true only when a row exists and its offer discount is empty. That is
                // the case when the left join found no line for this MLFB on the offer. Only then
                // is a discount borrowed from similar lines.
                bool rows_dt = dt.Rows.Count > 0 ? string.IsNullOrEmpty(dt.Rows[0]["Offer_Special_Discount_Off"].ToString()) : false;
                if (dt.Rows.Count > 0 & rows_dt)
                {
                    try
                    {
                        // itemdisc starts empty, and each later query replaces it only when it
                        // returns rows. The PG0–PG2 match is therefore overridden by the narrower
                        // PG3 match, and both are overridden by the MVC prefix match. Every query
                        // orders by approved discount ascending, and only row 0 is used.
                        var itemdisc = new DataTable();
                        string sql1 = @"select a.* from V_Offer_DT_OneMlfb a left join base_mlfb_md b on a.mlfb=b.mlfb_sort_option
                                                              where a.formid=@formid and b.pg2=@pg2 and b.pg1=@pg1 and b.pg0=@pg0
                                                              order by Offer_Approval_Special_Discount_Off asc";
                        DataTable dt_item = pc.ExecuteDataTable(sql1, new SqlParameter[] {
                            new SqlParameter("@formid", formid),
                            new SqlParameter("@pg2", dt.Rows[0]["PG2"].ToString()),
                            new SqlParameter("@pg1", dt.Rows[0]["PG1"].ToString()),
                            new SqlParameter("@pg0", dt.Rows[0]["PG0"].ToString())
                        });
                        if (dt_item.Rows.Count > 0)
                        {
                            itemdisc = dt_item;
                        }

                        // The PG3 narrowing runs only when the looked-up row has a PG3 value.
                        if (!string.IsNullOrEmpty(dt.Rows[0]["PG3"].ToString()))
                        {
                            string sql2 = @"select a.* from V_Offer_DT_OneMlfb a left join base_mlfb_md b on a.mlfb=b.mlfb_sort_option
                                                              where a.formid=@formid and b.pg2=@pg2 and b.pg1=@pg1 and b.pg0=@pg0 and b.pg3=@pg3
                                                              order by Offer_Approval_Special_Discount_Off asc";
                            DataTable dt_item2 = pc.ExecuteDataTable(sql2, new SqlParameter[] {
                                new SqlParameter("@formid", formid),
                                new SqlParameter("@pg2", dt.Rows[0]["PG2"].ToString()),
                                new SqlParameter("@pg1", dt.Rows[0]["PG1"].ToString()),
                                new SqlParameter("@pg0", dt.Rows[0]["PG0"].ToString()),
                                new SqlParameter("@pg3", dt.Rows[0]["PG3"].ToString())
                            });
                            if (dt_item2.Rows.Count > 0)
                            {
                                itemdisc = dt_item2;
                            }
                        }
                        // The PG0 comparison is case-insensitive through ToLower.
                        if (dt.Rows[0]["PG0"].ToString().ToLower().Equals("mvc"))
                        {
                            string mlfbtemp = Mlfb_Sort_Option.Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("=", "");
                            //截取前8位
                            string mlfbNoInSetting = mlfbtemp.Length > 8 && mlfbtemp.Contains("(") ? mlfbtemp.Substring(0, 8) : mlfbtemp;
                            //只能用%mlfb(%，不然会别的mlfb匹配到
                            sql1 = @"select * from V_Offer_DT_OneMlfb 
                                                       where formid=@formid and mlfb like '%' + @mlfb + '(%'
                                                       order by Offer_Approval_Special_Discount_Off asc";
                            DataTable dt_item3 = pc.ExecuteDataTable(sql1, new SqlParameter[] {
                                new SqlParameter("@formid", formid),
                                new SqlParameter("@mlfb", mlfbNoInSetting)
                            });
                            if (dt_item3.Rows.Count > 0)
                            {
                                itemdisc = dt_item3;
                            }
                        }

                        if (itemdisc.Rows.Count > 0)
                        {
                            // The borrowed initial and approved discounts are written into the
                            // returned row as text. AcceptChanges leaves that row in the Unchanged
                            // state.
                            DataRow dr = itemdisc.Rows[0];
                            DataRow dr_currect = dt.Rows[0];
                            dr_currect["Initial_Special_Discount_Off"] = dr["Initial_Special_Discount_Off"].ToString();
                            dr_currect["Offer_Special_Discount_Off"] = dr["Offer_Approval_Special_Discount_Off"].ToString();
                            dt.AcceptChanges();
                            LogHelper.WriteLog("offer discount:" + dr["Initial_Special_Discount_Off"].ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure while borrowing discounts sets message_0 and is logged. dt
                        // is still returned, just without the borrowed discount.
                        message = Enum_Message.message_0;
                        LogHelper.WriteLog("Get_MLFB_Info:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                    }
                }
            }



            
            // A found part is returned as datenew.dt.dt.
            datenew = new
            {
                dt = new
                {
                    dt = dt
                }
            };

            // When nothing matched, datenew.dt is the part number string instead of a table. That
            // value is Z-converted but not character-stripped, and the client has to tell the two
            // shapes apart.
            if (dt.Rows.Count == 0)
            {
                datenew = new
                {
                    dt = Mlfb_Sort_Option
                };
            }
            // Success is reported as true even when message carries an office or error code.
            return APIResult.ResponseJson(true, message, status, datenew);
        }


        /// <summary>
        /// Post_Upload_MLFB_Data 改版OK7
        /// 上传MLFB行项目
        /// </summary>
        [HttpPost]
        public string Post_Upload_MLFB_Data(string formid = "")
        {
            //采用TempTable暂存数据，再根据条件查找出数据一次性返回
            try
            {
                // This reads the same first-role Org1/Org2 as the single lookup; an empty role
                // list is caught by the outer catch and reported as message_0.
                List<Auth_Role> role_userOrg = currentUserInfo.GetAuthRoleOrg();
                string org1 = role_userOrg[0].Org1;
                string org2 = role_userOrg[0].Org2;
                // category comes from the multipart form; the value "0005" skips the
                // required-field check below.
                string category = System.Web.HttpContext.Current.Request.Form["category"];

                
                // Each uploaded file is processed on its own, and datenew is replaced per file, so
                // with several files only the last successfully processed one is returned.
                System.Web.HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                if (files.Count > 0)
                {
                    //数据验证，有效性等验证.
                    foreach (string fileName in files.AllKeys)
                    {
                        var file = files[fileName];
                        // A file part whose FileName is empty is skipped.
                        if (!string.IsNullOrEmpty(file.FileName))
                        {
                            ExcelHelper excelHelper = new ExcelHelper();
                            string errormessage = "";
                            // Sheet index 0 is read. The columns are then renamed in order to the
                            // twelve names that the checks and the insert statements below refer
                            // to.
                            DataTable source = excelHelper.GetExcelData(file, 0, ref errormessage);
                            excelHelper.RenameTable(source, "MLFB,Briefdescription,PG0,PG1,PG2,PG3,Catalog,LPrice,Qty,StandardDiscount,SpecialDiscount,NetpriceASD");
                            // SortNo records each row's position in the file. The final sort uses
                            // it to restore file order after the union splits known and unknown
                            // rows.
                            source.Columns.Add(new DataColumn("SortNo"));
                            for (int i = 0; i < source.Rows.Count; i++)
                            {
                                //需求：0004 MVC Z开头的Mlfb自动转换为无z的Mlfb
                                if (source.Rows[i]["MLFB"].ToString().Contains("Z"))
                                {
                                    source.Rows[i]["MLFB"] = new API.WebApiClass().SortZOption(source.Rows[i]["MLFB"].ToString());
                                }
                                source.Rows[i]["SortNo"] = i;
                            }


                            try
                            {
                                //暂存表数据,上传时把Excle的原数据先保存至临时表
                                StringBuilder sqlbuilder = new StringBuilder();
                                // The temporary table is named from the current time down to
                                // milliseconds. sql_drop removes any existing table of that name
                                // before the CREATE runs in the same batch.
                                string guid = DateTime.Now.ToString("yyyyMMddhhmmssfff");
                                string sql_drop = string.Format(" if object_id('TMP_Offer_" + guid + "') is not null Begin drop table TMP_Offer_" + guid + " End;");
                                // Every text column is NVARCHAR(100). A longer cell makes SQL
                                // Server reject the insert, which lands in the catch below as
                                // message_0.
                                sqlbuilder.Append(@" CREATE  TABLE TMP_Offer_" + guid + @"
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

                                // Each row's insert is only appended to the batch here. Nothing
                                // touches the database until the combined batch executes further
                                // down.
                                if (source.Rows.Count > 0)
                                {
                                    for (int i = 0; i < source.Rows.Count; i++)
                                    {
                                        // A row needs an MLFB, a Qty, and at least one of
                                        // SpecialDiscount or NetpriceASD. The first row that fails
                                        // returns message_36 at once, before the temporary table
                                        // has been created. Category "0005" lets such rows
                                        // through.
                                        if ((source.Rows[i]["MLFB"].ToString().Trim() == "") || source.Rows[i]["Qty"].ToString().Trim() == "" || (source.Rows[i]["SpecialDiscount"].ToString().Trim() == ""
                                            && source.Rows[i]["NetpriceASD"].ToString().Trim() == ""))
                                        {
                                            //ErrorMessage对应emspr的category，当为毛利表有特殊情况category为0005可跳过验证
                                            if (category != "0005")
                                            {
                                                LogHelper.WriteLog("category:" + category);
                                                message = Enum_Message.message_36;
                                                return APIResult.ResponseJson(true, message, status, datenew);
                                            }
                                            
                                        }

                                        string Mlfb_Old = source.Rows[i]["MLFB"].ToString();
                                        // The MLFB is stripped of the same characters as in the
                                        // single lookup, plus spaces, tabs and line breaks, so its
                                        // key matches Mlfb_Sort_Option. The other text cells pass
                                        // through EscapeSqlText. Empty LPrice or discount cells
                                        // become "0", and "%" is removed from discounts, so "15%"
                                        // is stored as "15". SortNo is inserted unquoted as an
                                        // integer.
                                        string Mlfb_New = Mlfb_Old.Replace("=", "");

                                        sqlbuilder.Append(string.Format(@" insert into TMP_Offer_" + guid + @" (MLFB, Briefdescription, PG0, PG1, PG2, PG3, Catalog, LPrice, Qty, StandardDiscount, SpecialDiscount, NetpriceASD,SortNo) 
                                        values(N'{0}', N'{1}', N'{2}', N'{3}', N'{4}', N'{5}', N'{6}', N'{7}', N'{8}', N'{9}', N'{10}', N'{11}',{12} ); ",
                                        Mlfb_New.Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("=", "").Replace(" ", "").Replace("\n", "").Replace("\t", "").Replace("\r", "").TrimEnd(),
                                        EscapeSqlText(source.Rows[i]["Briefdescription"]), EscapeSqlText(source.Rows[i]["PG0"]), EscapeSqlText(source.Rows[i]["PG1"]),
                                        EscapeSqlText(source.Rows[i]["PG2"]), EscapeSqlText(source.Rows[i]["PG3"]),
                                        EscapeSqlText(source.Rows[i]["Catalog"]), source.Rows[i]["LPrice"].ToString() == "" ? "0" : EscapeSqlText(source.Rows[i]["LPrice"]),
                                        EscapeSqlText(source.Rows[i]["Qty"]),
                                        source.Rows[i]["StandardDiscount"].ToString() == "" ? "0" : EscapeSqlText(source.Rows[i]["StandardDiscount"]).Replace("%", ""),
                                        source.Rows[i]["SpecialDiscount"].ToString() == "" ? "0" : EscapeSqlText(source.Rows[i]["SpecialDiscount"]).Replace("%", ""), EscapeSqlText(source.Rows[i]["NetpriceASD"]),
                                        source.Rows[i]["SortNo"]));
                                    }
                                }
                                //如果为编辑询价单，判断编辑前的询价单中是否有相同MLFB，如果有，则使用编辑前的折扣（要求返回加载件号时做处理）
                                if (!string.IsNullOrEmpty(formid))
                                {
                                    // An invalid formid throws here and is reported through the
                                    // inner catch as message_0.
                                    Guid wf_formid = new Guid(formid);

                                    // Rows whose MLFB exists in master data take master values and
                                    // Standard '1'. Unknown rows keep the file's values with
                                    // Standard '0'. Their b and gross-margin columns come back
                                    // null, because the margin join needs b.country. The five
                                    // leading '0' literals keep the union's column count equal and
                                    // make unknown rows' offer discount non-empty.
                                    sqlbuilder.Append(string.Format(@" select e.Offer_Qty,e.Initial_Qty,e.Initial_Special_Discount_Off,e.Offer_Approval_Special_Discount_Off Offer_Special_Discount_Off,Offer_Net_Price Offer_NetPrice,d.*,b.Mlfb_Sort_Option,b.Description_CN Description,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,cast(b.Standard_Discount_Off as nvarchar(100)) Standard_Discount_Off,
			a.Qty Initial_Qty,a.SpecialDiscount Initial_Special_Discount_Off,a.SortNo,
			b.List_Price,b.List_Price_Currency,b.GA_Price,b.GA_Currency,b.Country,'1' Standard,b.Is_Valid,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status,a.NetpriceASD Net_Price,b.Org1,b.Org2
			from {0} a
			left join V_MLFBInfo_Nocheck b on a.mlfb=b.Mlfb_Sort_Option 
                left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
                left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
                left join V_Offer_DT_OneMlfb e on  b.Mlfb_Sort_Option=e.mlfb and e.formid='{1}'
			where b.Mlfb_Sort_Option is not null 
			union all
			select '0','0','0','0','0',d.*,a.mlfb,a.Briefdescription,a.PG0,a.PG1,a.PG2,a.PG3,PG6,PG7,a.StandardDiscount,
			a.Qty Initial_Qty,a.SpecialDiscount,a.SortNo,
			a.LPrice,N'' List_Price_Currency,0 GA_Price,N'' GA_Currency,b.Country,'0' Standard,b.Is_Valid,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status,a.NetpriceASD Net_Price,b.Org1,b.Org2
			from {0} a
			left join V_MLFBInfo_Nocheck b on a.mlfb=b.Mlfb_Sort_Option 
                 left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
                left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
			where b.Mlfb_Sort_Option is   null ;", "TMP_Offer_" + guid, wf_formid));

                                }
                                else
                                {

                                    // Without a formid, the five offer columns are absent, and the
                                    // description comes from b.Description rather than
                                    // Description_CN.
                                    sqlbuilder.Append(string.Format(@" select d.*,b.Mlfb_Sort_Option,b.Description,b.PG0,b.PG1,b.PG2,b.PG3,PG6,PG7,cast(b.Standard_Discount_Off as nvarchar(100)) Standard_Discount_Off,
			a.Qty Initial_Qty,a.SpecialDiscount Initial_Special_Discount_Off,a.SortNo,
			b.List_Price,b.List_Price_Currency,b.GA_Price,b.GA_Currency,b.Country,'1' Standard,b.Is_Valid,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status,a.NetpriceASD Net_Price,b.Org1,b.Org2
			from {0} a
			left join V_MLFBInfo_Nocheck b on a.mlfb=b.Mlfb_Sort_Option 
                left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
                left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
			where b.Mlfb_Sort_Option is not null
			union all
			select d.*,a.mlfb,a.Briefdescription,a.PG0,a.PG1,a.PG2,a.PG3,PG6,PG7,a.StandardDiscount,
			a.Qty Initial_Qty,a.SpecialDiscount,a.SortNo,
			a.LPrice,N'' List_Price_Currency,0 GA_Price,N'' GA_Currency,b.Country,'0' Standard,b.Is_Valid,b.Min_Qty,b.Active_Time,b.Inactive_Time,b.Material_Status,a.NetpriceASD Net_Price,b.Org1,b.Org2
			from {0} a
			left join V_MLFBInfo_Nocheck b on a.mlfb=b.Mlfb_Sort_Option 
                 left join Base_PG3_Gross_Margin c on isnull(b.pg3,'')=isnull(c.pg3,'') and c.Product_Source=b.country
                left join Base_Gross_Margin d on c.Gross_Margin_ID=d.id
			where b.Mlfb_Sort_Option is   null ;", "TMP_Offer_" + guid));

                                }


                                // Drop, create, inserts and select run as one batch, and the only
                                // statement returning rows is the final select. The second call
                                // then drops the temporary table.
                                DataTable dt = pc.ExecuteDataTable(sql_drop + sqlbuilder?.ToString());
                                pc.ExecuteDataTable(sql_drop);

                                //编辑询价单，如果初次询价折扣信息为空，如有上一轮折扣使用上一轮折扣

                                if (!string.IsNullOrEmpty(formid))
                                {
                                    // Only rows whose offer discount is empty are filled, that is,
                                    // master-data MLFBs not already on this offer. Unknown rows
                                    // carry '0' there and are skipped. The chain is the same as in
                                    // Get_MLFB_Info, using each row's own PG values.
                                    foreach (DataRow dr in dt.Rows)
                                    {
                                        string mlfbinfile = dr["Mlfb_Sort_Option"].ToString();
                                        if(string.IsNullOrEmpty(dr["Offer_Special_Discount_Off"].ToString())){
                                            try
                                            {
                                                var itemdisc = new DataTable();
                                                string sql1 = @"select a.* from V_Offer_DT_OneMlfb a left join base_mlfb_md b on a.mlfb=b.mlfb_sort_option
                                                              where a.formid=@formid and b.pg2=@pg2 and b.pg1=@pg1 and b.pg0=@pg0
                                                              order by Offer_Approval_Special_Discount_Off asc";
                                                DataTable dt_item = pc.ExecuteDataTable(sql1, new SqlParameter[] {
                                                    new SqlParameter("@formid", formid),
                                                    new SqlParameter("@pg2", dr["PG2"].ToString()),
                                                    new SqlParameter("@pg1", dr["PG1"].ToString()),
                                                    new SqlParameter("@pg0", dr["PG0"].ToString())
                                                });
                                                if (dt_item.Rows.Count > 0)
                                                {
                                                    itemdisc = dt_item;
                                                }
                                                
                                                if (!string.IsNullOrEmpty(dr["PG3"].ToString()))
                                                {
                                                    string sql2 = @"select a.* from V_Offer_DT_OneMlfb a left join base_mlfb_md b on a.mlfb=b.mlfb_sort_option
                                                              where a.formid=@formid and b.pg2=@pg2 and b.pg1=@pg1 and b.pg0=@pg0 and b.pg3=@pg3
                                                              order by Offer_Approval_Special_Discount_Off asc";
                                                    DataTable dt_item2 = pc.ExecuteDataTable(sql2, new SqlParameter[] {
                                                        new SqlParameter("@formid", formid),
                                                        new SqlParameter("@pg2", dr["PG2"].ToString()),
                                                        new SqlParameter("@pg1", dr["PG1"].ToString()),
                                                        new SqlParameter("@pg0", dr["PG0"].ToString()),
                                                        new SqlParameter("@pg3", dr["PG3"].ToString())
                                                    });
                                                    if (dt_item2.Rows.Count > 0)
                                                    {
                                                        itemdisc = dt_item2;
                                                    }
                                                }
                                                //20170708 case 9
                                                if (dr["PG0"].ToString().ToLower().Equals("mvc"))
                                                {
                                                    // mlfbinfile is this row's Mlfb_Sort_Option, already
                                                    // cleaned at insert, and is trimmed to 8 characters
                                                    // under the same rule as the single lookup.
                                                    string mlfbtemp=mlfbinfile.Replace("\\", "").Replace("/", "").Replace("\"", "").Replace("'", "").Replace("-", "").Replace("=", "");
                                                    //截取前8位
                                                    string mlfbNoInSetting =mlfbtemp.Length>8&&mlfbtemp.Contains("(")? mlfbtemp.Substring(0, 8) : mlfbtemp;
                                                    //只能用%mlfb(%，不然会别的mlfb匹配到
                                                    sql1 = @"select * from V_Offer_DT_OneMlfb 
                                                       where formid=@formid and mlfb like '%' + @mlfb + '(%'
                                                       order by Offer_Approval_Special_Discount_Off asc";
                                                    DataTable dt_item3 = pc.ExecuteDataTable(sql1, new SqlParameter[] {
                                                        new SqlParameter("@formid", formid),
                                                        new SqlParameter("@mlfb", mlfbNoInSetting)
                                                    });
                                                    if (dt_item3.Rows.Count > 0)
                                                    {
                                                        itemdisc = dt_item3;
                                                    }
                                                }
                                                
                                                if (itemdisc.Rows.Count > 0)
                                                {
                                                    DataRow dr_item = itemdisc.Rows[0];
                                                    dr["Initial_Special_Discount_Off"] = dr_item["Initial_Special_Discount_Off"].ToString();
                                                    dr["Offer_Special_Discount_Off"] = dr_item["Offer_Approval_Special_Discount_Off"].ToString();
                                                    // AcceptChanges only resets row states; changing
                                                    // column values during the foreach does not alter
                                                    // the Rows collection.
                                                    dt.AcceptChanges();
                                                    LogHelper.WriteLog("offer discount:" + dr_item["Initial_Special_Discount_Off"].ToString());
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // A failure for one row sets message_0 and the loop
                                                // continues with the next row.
                                                message = Enum_Message.message_0;
                                                LogHelper.WriteLog("Get_MLFB_Info:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                                            }
                                        }
                                    }
                                }


                                // Every row is checked, and any mismatch sets message_92. Unlike
                                // the single lookup, this also requires the caller's own Org1 and
                                // Org2 to be non-empty.
                                if (dt.Rows.Count > 0)
                                {
                                    for (int i = 0; i < dt.Rows.Count; i++)
                                    {

                                        string dt_Org1 = dt.Rows[i]["Org1"].ToString();
                                        string dt_Org2 = dt.Rows[i]["Org2"].ToString();
                                        //mlfb office权限判断
                                        if (!string.IsNullOrEmpty(dt_Org1) && !string.IsNullOrEmpty(dt_Org2)&& !string.IsNullOrEmpty(org1) && !string.IsNullOrEmpty(org2))
                                        {
                                            if (dt_Org1 != org1 || dt_Org2 != org2)
                                            {
                                                message = EMSPR.Model.Enum.Enum_Message.message_92;
                                            }
                                        }
                                    }
                                }
                                dt.AcceptChanges();
                                // Sorting on SortNo restores file order, since the union returns
                                // all known rows before all unknown ones. For example, file rows 0
                                // unknown and 1 known come out as 0, 1 again.
                                dt.DefaultView.Sort = "SortNo ASC";
                                dt = dt.DefaultView.ToTable();
                                // Each processed file overwrites datenew with its sorted table.
                                datenew = new { dt = dt };
                            }
                            catch (Exception ex)
                            {
                                message = Enum_Message.message_0;
                                LogHelper.WriteLog("Post_Upload_MLFB_Data:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                            }

                        }

                    }

                }
                else
                {
                    // With no uploaded files, message_35 is set and datenew is left as it was.
                    message = Enum_Message.message_35;
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures outside the per-file try, such as reading roles
                // or files.
                message = Enum_Message.message_0;
                LogHelper.WriteLog("Post_Upload_MLFB_Data1:" + DateTime.Now.ToString() + "保存错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
            }
            // Every path passes true as the success flag, so callers must read message to detect
            // validation or processing errors.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// A null value gives "". Otherwise apostrophes are doubled so the text stays inside an
        /// N'...' literal: "it's" becomes "it''s". A DBNull cell also yields "", because DBNull's
        /// ToString is empty.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }



    }
}
