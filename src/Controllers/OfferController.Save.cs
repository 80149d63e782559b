/*
 * Serves HTTP endpoints that look up one OEM with its business detail rows, list OEMs by name for
 * the current sales user, delete an offer with its detail lines, and create or update an offer
 * with its detail lines. Each endpoint sets the shared message and datenew values and returns them
 * through APIResult.ResponseJson, passing true as the first argument. Saving checks key-account
 * permission through CheckKeyAccountOffer, gives an offer number to offers that arrive without
 * one, and then passes the header and detail list together to OfferService.SaveData.
 */
using EMSPR.Common;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    public partial class OfferController : BaseApiController
    {

        [HttpGet]
        public string Get_OEMInfo(string OEMName = "", string OEMCode = "")
        {
            // When neither key is given, it returns msg18 with whatever datenew already holds and
            // runs no query.
            if (string.IsNullOrEmpty(OEMName) && string.IsNullOrEmpty(OEMCode))
            {
                message = Enum_Message.msg18;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            // OEMCode takes precedence, so if both values are supplied the name is ignored.
            if (!string.IsNullOrEmpty(OEMCode))
            {
                string sqlstr = @"  select OEM_Type,City_Name,Province_Name,a.oem_name_CN Name,a.oem_name_EN EnName,a.OEM_NO Code,a.Level_4_Code,a.Sales_Login_ID
  ,d.Level_4_EN,d.Level_4_CN
  from base_oem_list a 
  left join  [Base_City] b on a.OEM_city=b.city_code
  left join  [Base_Province] c on a.OEM_province=c.province_code 
  left join Base_Branch d on a.level_4_code=d.level_4_code where oem_no=@Name";
                SqlParameter[] para = { new SqlParameter("@Name", OEMCode) };
                DataTable dataTable = pc.ExecuteDataTable(sqlstr, para);

                DataTable dtBiz = null;
                // Detail rows are fetched only when the OEM exists; otherwise bizdetail is
                // serialized as null rather than as an empty table.
                if (dataTable.Rows.Count > 0)
                {
                    string sqlBiz = " select * from Base_OEM_Biz_Detail where oem_no=@Code ";
                    SqlParameter[] paraBiz = { new SqlParameter("@Code", OEMCode) };
                    dtBiz = pc.ExecuteDataTable(sqlBiz, paraBiz);
                }

                datenew = new { data = new { oem = dataTable, bizdetail = dtBiz } };
            }
            else if (!string.IsNullOrEmpty(OEMName))
            {
                // The name must equal oem_name_CN exactly, so more than one OEM can come back.
                string sqlstr = @"  select OEM_Type,City_Name,Province_Name,a.oem_name_CN Name,a.oem_name_EN EnName,a.OEM_NO Code,a.Level_4_Code,a.Sales_Login_ID
  ,d.Level_4_EN,d.Level_4_CN
  from base_oem_list a 
  left join  [Base_City] b on a.OEM_city=b.city_code
  left join  [Base_Province] c on a.OEM_province=c.province_code 
  left join Base_Branch d on a.level_4_code=d.level_4_code where oem_name_CN=@Name";
                SqlParameter[] para = { new SqlParameter("@Name", OEMName) };
                DataTable dataTable = pc.ExecuteDataTable(sqlstr, para);

                DataTable dtBiz = null;
                if (dataTable.Rows.Count > 0)
                {
                    string sqlBiz = " select * from Base_OEM_Biz_Detail where oem_no=@Code ";
                    // With several matches, only the first row's Code (the OEM_NO alias) drives
                    // the detail lookup, so bizdetail belongs to that row alone.
                    SqlParameter[] paraBiz = { new SqlParameter("@Code", dataTable.Rows[0]["Code"].ToString()) };
                    dtBiz = pc.ExecuteDataTable(sqlBiz, paraBiz);
                }

                datenew = new { data = new { oem = dataTable, bizdetail = dtBiz } };
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpPost]
        public string Get_OEMList(dynamic obj)
        {
            // obj is a dynamic JSON body, and recordNo must convert to int.
            string oemName = obj.OEMName;
            int recordNo = obj.recordNo;

            if (!string.IsNullOrEmpty(oemName))
            {
                // recordNo sets the TOP limit, so a recordNo of 20 returns at most 20 rows; with
                // no ORDER BY, which rows come back is up to the server.
                string sqlstr = @"  select top " + recordNo + @" OEM_Type,City_Name,Province_Name,a.oem_name_CN Name,a.oem_name_EN EnName,a.OEM_NO Code,a.level_4_code,a.Sales_Login_ID
  ,d.Level_4_EN,d.Level_4_CN,a.Status 
  from base_oem_list a 
  left join  [Base_City] b on a.OEM_city=b.city_code
  left join  [Base_Province] c on a.OEM_province=c.province_code 
  left join Base_Branch d on a.level_4_code=d.level_4_code where oem_name_CN like @Name and a.Sales_Login_ID like @Sales";
                // Both filters are substring matches: the name is wrapped in % signs, and a
                // Sales_Login_ID that holds the current user's Login_ID anywhere within a longer
                // value also matches.
                SqlParameter[] para = { new SqlParameter("@Name", "%" + oemName + "%"), new SqlParameter("@Sales", "%" + currentUserInfo.GetAuthUser().Login_ID + "%") };
                DataTable dataTable = pc.ExecuteDataTable(sqlstr, para);

                datenew = new { data = new { oems = dataTable } };
            }
            else
            {
                // An empty name gives msg18 and no query is run.
                message = Enum_Message.msg18;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpGet]
        public string Get_Offer_Delete(string formid)
        {
            // new Guid throws if formid is null or is not in GUID format.
            Guid formGuid = new Guid(formid);
            // Only the header delete's count is kept; the detail rows are deleted next, and their
            // result is not checked.
            int result = OfferService.Delete(u => u.FORMID == formGuid);
            OfferDtService.Delete(u => u.FORMID == formGuid);
            // msg6 is set only for a negative count, so deleting zero rows still returns the
            // default message, with id holding the count.
            if (result < 0)
            {
                message = Enum_Message.msg6;
            }
            datenew = new { id = result };

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        [HttpPost]
        public string Post_SaveOffer(dynamic obj)
        {
            // The body must carry offerInfo and dtInfo; each is turned back into a JSON string and
            // deserialized into the typed models.
            Proc_Offer offer = JsonConvert.DeserializeObject<Proc_Offer>(obj.offerInfo.ToString());
            List<Proc_Offer_DT> offerDts = JsonConvert.DeserializeObject<List<Proc_Offer_DT>>(obj.dtInfo.ToString());
            V_User_Info userInfo = currentUserInfo.GetUserInfo();

            #region 客户KA类型检查
            // This first check uses the client's Applicant; CheckKeyAccountOffer replaces an empty
            // applicant with the current user. New offers are checked again once Applicant has
            // been overwritten.
            if (offer != null && offer.Category == "0005" && !CheckKeyAccountOffer(offer.Applicant, offer.Key_Account_Name))
            {
                message = Enum_Message.msg13;
                return APIResult.ResponseJson(true, message, status, datenew);
            }
            #endregion
            // Reads the region name for the user's main office; it becomes one of the values
            // passed to the number generator.
            string branch_en_name = pc.ExecuteScalar(string.Format(@" select b.name  from [dbo].[Base_Main_Office_Region] a
 left join Base_Dictionary b on a.region_id=b.code and type='REGION'
 where a.main_office_id='{0}'", userInfo.Main_Office_ID));

            SaveDataOperation operation = SaveDataOperation.Add;
            // A number is generated only when Offer_NO is empty, so saving an existing offer again
            // keeps its number.
            if (offer != null && string.IsNullOrEmpty(offer.Offer_NO))
            {
                offer.Offer_NO = snl.Getnumcode("offer", "OFFER", branch_en_name, "年月日", 4);
            }
            if (offer != null)
            {
                offer.Modified_Date = DateTime.Now;
                offer.Modified_By = userInfo.ID;
                // Whether to add or update depends on FORMID, not on Offer_NO.
                Proc_Offer findOffer = OfferService.FindEntityByNoTracking(u => u.FORMID == offer.FORMID);
                // For a new offer the server sets ProcessName, Applicant, Incident, Created_By
                // and, when they are unset, Created_Date and Status.
                if (findOffer == null)
                {
                    offer.ProcessName = "Offer";
                    offer.Applicant = userInfo.Login_ID;
                    if (offer.Category == "0005" && !CheckKeyAccountOffer(offer.Applicant, offer.Key_Account_Name))
                    {
                        message = Enum_Message.msg13;
                        return APIResult.ResponseJson(true, message, status, datenew);
                    }
                    offer.Incident = 0;
                    // A date left at its default value, such as one missing from the JSON, is
                    // replaced with the current time.
                    if (offer.Created_Date == DateTime.MinValue)
                    {
                        offer.Created_Date = DateTime.Now;
                    }
                    offer.Created_By = userInfo.ID;
                    if (offer.Status == null)
                    {
                        offer.Status = 0;
                    }
                    // Detail rows get the header's FORMID, so rows sent with another or an empty
                    // FORMID are linked to this offer.
                    offerDts.ForEach(u => { u.FORMID = offer.FORMID; });
                }
                else
                {
                    // The same stamping is needed on update, so the detail rows match the existing
                    // header.
                    offerDts.ForEach(u => { u.FORMID = offer.FORMID; });
                    operation = SaveDataOperation.Update;
                }
                // SaveData receives both entities in one dictionary, keyed by table name.
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("Proc_Offer", offer);
                param.Add("Proc_Offer_DT", offerDts);
                string returnResult = OfferService.SaveData(operation, param, offer.FORMID.ToString());
                // Only the exact string "ok" counts as success; anything else gives msg13, the
                // same message as a failed permission check.
                if (returnResult == "ok")
                {
                    message = Enum_Message.msg12;
                }
                else
                {
                    message = Enum_Message.msg13;
                }
            }
            else
            {
                //异常数据接收失败 格式可能出错
                message = Enum_Message.msg18;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 检查是否有该ka的创建权限
        /// </summary>
        /// <param name="login_id"></param>
        /// <param name="key_account_no"></param>
        /// <returns></returns>
        private bool CheckKeyAccountOffer(string login_id, string key_account_no)
        {
            // A null or empty login falls back to the current user's login.
            if (string.IsNullOrEmpty(login_id))
            {
                login_id = currentUserInfo.GetUserInfo().Login_ID;
            }
            string sql_c = "select count(*) from base_keyaccount where offersales=@LoginId and ka_no=@KaNo";
            // Null values are sent as empty strings, so every parameter carries a value.
            SqlParameter[] para = { new SqlParameter("@LoginId", login_id ?? ""), new SqlParameter("@KaNo", key_account_no ?? "") };
            DataTable dtCount = pc.ExecuteDataTable(sql_c, para);
            // count(*) yields a single row; any count above zero grants permission.
            int c = dtCount.Rows.Count > 0 ? Convert.ToInt32(dtCount.Rows[0][0]) : 0;
            if (c <= 0)
            {
                return false;
            }
            return true;
        }
    }
}
