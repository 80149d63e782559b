/*
 * Lists, fetches, saves, deletes and bulk-imports sold-to/ship-to mapping records, and every
 * action returns its result as a JSON string built by APIResult.ResponseJson. Search builds a
 * parameterized query on the V_Base_Sold_To_Ship_To_Mapping view from optional filters, and
 * accepts a sort column only if it is a property of the mapping entity. Saving with Is_Extend set
 * to 1 also copies the ship-to name, address and contact fields onto the record with the same
 * Ship_To_Address_Code under the paired Org2 code, and inserts that record when it is missing.
 * Upload reads each posted spreadsheet into a DataTable, adds audit and org columns, validates the
 * rows against existing data, and inserts them inside a transaction. The actions set the inherited
 * message, status and datenew members before they respond.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Transactions;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// Services are assigned through public properties, and each one must be set before any action
    /// that calls it runs.
    /// </summary>
    public class BaseSoldToShipToMappingController : BaseApiController
    {
        #region service
        /// <summary>
        /// Does every read and write of mapping rows, including the paired-record copy in save and
        /// the bulk insert in upload.
        /// </summary>
        public IBase_Sold_To_Ship_To_MappingService BaseSoldToShipToMappingService { get; set; }
        /// <summary>
        /// Used to check uploaded customer numbers against valid distributors and to look up
        /// company names by customer number.
        /// </summary>
        public IBase_Sold_ToService BaseSoldToService { get; set; }
        /// <summary>
        /// Used to check uploaded PAB_NO values and to look up PAB names.
        /// </summary>
        public IBase_PAB_Basic_InfoService Base_PAB_Basic_InfoService { get; set; }
        #endregion

        #region Action

        /// <summary>
        /// 根据查询条件 查询 BaseSoldToShipToMapping
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseSoldToShipToMappingManagementList(dynamic obj)
        {
            // PageParam is turned back into JSON text and deserialized as PageInfo. The same page
            // object goes to the paged query and is returned with the rows.
            PageInfo page = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());
            // Filter values come from ItemParam. A null or empty value adds no condition.
            string Cusomer_NO = obj.ItemParam.Cusomer_NO;
            string PAB_NO = obj.ItemParam.PAB_NO;
            string Ship_To_Address_Code = obj.ItemParam.Ship_To_Address_Code;
            string Ship_To_Name_CN = obj.ItemParam.Ship_To_Name_CN;
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            // The "1=1" condition lets every optional filter below be appended with a leading "
            // and ", whichever filters are present.
            string ssql = " select * from V_Base_Sold_To_Ship_To_Mapping where 1=1 ";

            StringBuilder sb = new StringBuilder();
            string sqlorderby = "";
            List<SqlParameter> listPara = new List<SqlParameter>();
            if (!string.IsNullOrEmpty(Cusomer_NO))
            {
                // The text filters are substring matches: the value is wrapped in % on both sides,
                // so Cusomer_NO "123" becomes the parameter "%123%". Values are bound as
                // parameters and never joined into the SQL text.
                sb.Append(" and (Cusomer_NO like @Cusomer_NO)");
                listPara.Add(new SqlParameter("@Cusomer_NO", "%" + Cusomer_NO + "%"));
            }
            if (!string.IsNullOrEmpty(PAB_NO))
            {
                sb.Append(" and (PAB_NO like @PAB_NO)");
                listPara.Add(new SqlParameter("@PAB_NO", "%" + PAB_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Ship_To_Address_Code))
            {
                sb.Append(" and (Ship_To_Address_Code like @Ship_To_Address_Code)");
                listPara.Add(new SqlParameter("@Ship_To_Address_Code", "%" + Ship_To_Address_Code + "%"));
            }
            if (!string.IsNullOrEmpty(Ship_To_Name_CN))
            {
                sb.Append(" and (Ship_To_Name_CN like @Ship_To_Name_CN)");
                listPara.Add(new SqlParameter("@Ship_To_Name_CN", "%" + Ship_To_Name_CN + "%"));
            }
            if (!string.IsNullOrEmpty(org1))
            {
                // Org1 and Org2 are exact matches, not LIKE patterns.
                sb.Append(" and Org1 = @org1");
                listPara.Add(new SqlParameter("@org1", org1));
            }
            if (!string.IsNullOrEmpty(org2))
            {
                sb.Append(" and Org2 = @org2");
                listPara.Add(new SqlParameter("@org2", org2));
            }

            if (string.IsNullOrEmpty(page.sortItem))
            {
                // With no sort item, the newest ids come first.
                sqlorderby = " order by id desc ";
            }
            else
            {
                Base_Sold_To_Ship_To_Mapping customer = new Base_Sold_To_Ship_To_Mapping();
                // The sort item is placed into ORDER BY only when it names a public instance
                // property of the mapping entity, ignoring case. Any other name leaves sqlorderby
                // empty.
                if (customer.GetType().GetProperty(page.sortItem, BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance) != null)
                {
                    // Only "asc", in any case, sorts ascending. For example, "ASC" sorts
                    // ascending, while "desc" or any other value sorts descending.
                    if (page.sortType.ToLower() == "asc")
                    {
                        sqlorderby = " order by " + page.sortItem + " ";
                    }
                    else
                    {
                        sqlorderby = " order by " + page.sortItem + " desc ";
                    }
                }
            }

            // The filter SQL and the order clause are passed separately, together with the page
            // and the bound parameters.
            DataTable dt = pc.ExecuteSkipDataTable(ssql + sb, sqlorderby.ToString(), page, "", listPara.ToArray());
            datenew = new NewDataObj<DataTable, PageInfo>(dt, page);

            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 删除 BaseSoldToShipToMapping
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseSoldToShipToMapping_Del(string Ids)
        {
            // Ids is a comma-separated list such as "3,7,12". Each part goes through
            // Convert.ToInt32, so an empty or non-numeric part, such as one left by a trailing
            // comma, throws FormatException. The Select is deferred and runs when the delete
            // predicate is evaluated.
            var idlist = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            int result = BaseSoldToShipToMappingService.Delete(u => idlist.Contains(u.ID));
            // Only a negative count sets Delete_Fail. Zero rows deleted keeps the current message,
            // and the response is still sent with true.
            if (result < 0)
            {
                message = Enum_Message.Delete_Fail;
            }
            datenew = new ValObj<int>(result);
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存 BaseSoldToShipToMapping
        /// </summary>
        /// <param name="SoldToShipToMapping"></param>
        /// <param name="Is_Extend"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseSoldToShipToMappingSave([FromBody]Base_Sold_To_Ship_To_Mapping SoldToShipToMapping, int Is_Extend)
        {
            // The current user's ID is stamped into Create_By and Update_By below.
            Auth_User user = currentUserInfo.GetAuthUser();
            int result = 0;
            if (SoldToShipToMapping != null)
            {
                // Is_Extend equal to 1 turns on copying to the paired Org2 record. Any other value
                // does a plain insert or update.
                if (Is_Extend == 1)
                {
                    // ID 0 marks a new record, which gets both creation and update stamps before
                    // it is inserted.
                    if (SoldToShipToMapping.ID == 0)
                    {
                        SoldToShipToMapping.Create_On = DateTime.Now;
                        SoldToShipToMapping.Create_By = user.ID;
                        SoldToShipToMapping.Update_On = DateTime.Now;
                        SoldToShipToMapping.Update_By = user.ID;
                        result = BaseSoldToShipToMappingService.Insert(SoldToShipToMapping);
                        // After the insert, a record with Org2 "00010003" has its six ship-to
                        // fields copied onto the "00010001" record with the same
                        // Ship_To_Address_Code. The lookup does not compare customer or PAB
                        // numbers.
                        if (SoldToShipToMapping.Org2 == "00010003")
                        {
                            var listsold = BaseSoldToShipToMappingService.FindEntityByNoTracking(u => u.Org2 == "00010001" && u.Ship_To_Address_Code == SoldToShipToMapping.Ship_To_Address_Code);
                            if (listsold != null)
                            {
                                listsold.Ship_To_Address_CN = SoldToShipToMapping.Ship_To_Address_CN;
                                listsold.Ship_To_Address_EN = SoldToShipToMapping.Ship_To_Address_EN;
                                listsold.Ship_To_Contact_Person = SoldToShipToMapping.Ship_To_Contact_Person;
                                listsold.Ship_To_Tel = SoldToShipToMapping.Ship_To_Tel;
                                listsold.Ship_To_Name_CN = SoldToShipToMapping.Ship_To_Name_CN;
                                listsold.Ship_To_Name_EN = SoldToShipToMapping.Ship_To_Name_EN;
                                BaseSoldToShipToMappingService.Update(listsold);
                            }
                            else
                            {
                                // With no counterpart, the same object has its Org2 switched and
                                // is inserted again. This insert's return value is not stored in
                                // result. Because Org2 is now "00010001", the check below also
                                // runs for this object and looks up the "00010003" record with the
                                // same address code.
                                SoldToShipToMapping.Org2 = "00010001";
                                BaseSoldToShipToMappingService.Insert(SoldToShipToMapping);
                            }

                        }
                        // Copies in the other direction, onto the "00010003" record. This check
                        // comes second, so an object that starts as "00010001" only takes this
                        // branch, even after its Org2 is switched at the insert below.
                        if (SoldToShipToMapping.Org2 == "00010001")
                        {
                            var listship = BaseSoldToShipToMappingService.FindEntityByNoTracking(u => u.Org2 == "00010003" && u.Ship_To_Address_Code == SoldToShipToMapping.Ship_To_Address_Code);
                            if (listship != null)
                            {
                                listship.Ship_To_Address_CN = SoldToShipToMapping.Ship_To_Address_CN;
                                listship.Ship_To_Address_EN = SoldToShipToMapping.Ship_To_Address_EN;
                                listship.Ship_To_Contact_Person = SoldToShipToMapping.Ship_To_Contact_Person;
                                listship.Ship_To_Tel = SoldToShipToMapping.Ship_To_Tel;
                                listship.Ship_To_Name_CN = SoldToShipToMapping.Ship_To_Name_CN;
                                listship.Ship_To_Name_EN = SoldToShipToMapping.Ship_To_Name_EN;
                                BaseSoldToShipToMappingService.Update(listship);
                            }
                            else
                            {
                                SoldToShipToMapping.Org2 = "00010003";
                                BaseSoldToShipToMappingService.Insert(SoldToShipToMapping);
                            }

                        }
                    }
                    else
                    {
                        // On update, a Create_On sent by the client is kept, and a missing one
                        // (the default value) is filled with the current time. Create_By is not
                        // touched.
                        if (SoldToShipToMapping.Create_On == default(DateTime))
                        {
                            SoldToShipToMapping.Create_On = DateTime.Now;
                        }
                        SoldToShipToMapping.Update_On = DateTime.Now;
                        SoldToShipToMapping.Update_By = user.ID;
                        // result holds only this primary update. The writes to the counterpart
                        // below do not change the message.
                        result = BaseSoldToShipToMappingService.Update(SoldToShipToMapping);
                        if (SoldToShipToMapping.Org2 == "00010003")
                        {
                            var listsold = BaseSoldToShipToMappingService.FindEntityByNoTracking(u => u.Org2 == "00010001" && u.Ship_To_Address_Code == SoldToShipToMapping.Ship_To_Address_Code);
                            if (listsold != null)
                            {
                                listsold.Ship_To_Address_CN = SoldToShipToMapping.Ship_To_Address_CN;
                                listsold.Ship_To_Address_EN = SoldToShipToMapping.Ship_To_Address_EN;
                                listsold.Ship_To_Contact_Person = SoldToShipToMapping.Ship_To_Contact_Person;
                                listsold.Ship_To_Tel = SoldToShipToMapping.Ship_To_Tel;
                                listsold.Ship_To_Name_CN = SoldToShipToMapping.Ship_To_Name_CN;
                                listsold.Ship_To_Name_EN = SoldToShipToMapping.Ship_To_Name_EN;
                                BaseSoldToShipToMappingService.Update(listsold);
                            }
                            else
                            {
                                SoldToShipToMapping.Org2 = "00010001";
                                BaseSoldToShipToMappingService.Insert(SoldToShipToMapping);
                            }

                        }
                        if (SoldToShipToMapping.Org2 == "00010001")
                        {
                            var listship = BaseSoldToShipToMappingService.FindEntityByNoTracking(u => u.Org2 == "00010003" && u.Ship_To_Address_Code == SoldToShipToMapping.Ship_To_Address_Code);
                            if (listship != null)
                            {
                                listship.Ship_To_Address_CN = SoldToShipToMapping.Ship_To_Address_CN;
                                listship.Ship_To_Address_EN = SoldToShipToMapping.Ship_To_Address_EN;
                                listship.Ship_To_Contact_Person = SoldToShipToMapping.Ship_To_Contact_Person;
                                listship.Ship_To_Tel = SoldToShipToMapping.Ship_To_Tel;
                                listship.Ship_To_Name_CN = SoldToShipToMapping.Ship_To_Name_CN;
                                listship.Ship_To_Name_EN = SoldToShipToMapping.Ship_To_Name_EN;
                                BaseSoldToShipToMappingService.Update(listship);
                            }
                            else
                            {
                                SoldToShipToMapping.Org2 = "00010003";
                                BaseSoldToShipToMappingService.Insert(SoldToShipToMapping);
                            }

                        }
                    }
                }
                else
                {
                    // Without Is_Extend, a record is inserted or updated on its own, with the same
                    // audit stamping.
                    if (SoldToShipToMapping.ID == 0)
                    {
                        SoldToShipToMapping.Create_On = DateTime.Now;
                        SoldToShipToMapping.Create_By = user.ID;
                        SoldToShipToMapping.Update_On = DateTime.Now;
                        SoldToShipToMapping.Update_By = user.ID;
                        result = BaseSoldToShipToMappingService.Insert(SoldToShipToMapping);
                    }
                    else
                    {
                        if (SoldToShipToMapping.Create_On == default(DateTime))
                        {
                            SoldToShipToMapping.Create_On = DateTime.Now;
                        }
                        SoldToShipToMapping.Update_On = DateTime.Now;
                        SoldToShipToMapping.Update_By = user.ID;
                        result = BaseSoldToShipToMappingService.Update(SoldToShipToMapping);
                    }
                }
                #region 返回信息拼接
                // The message reports Save_Success only when the primary insert or update returned
                // a positive count.
                if (result > 0)
                {
                    message = Enum_Message.Save_Success;
                }
                else
                {
                    message = Enum_Message.Save_Fail;
                }
                #endregion
            }
            else
            {
                message = Enum_Message.Param_Error;
            }


            // The response is always sent with true, and the outcome is carried in message. A null
            // body gives Param_Error.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 根据客户平安保代码的ID获得客户信息
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseSoldToShipToMapping_Info(int ID)
        {
            // Returns a list, which is empty when no row has this ID.
            var list = BaseSoldToShipToMappingService.IQueryable(u => u.ID == ID);
            datenew = new ModelObj<List<Base_Sold_To_Ship_To_Mapping>>(list.ToList());
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 客户平安保代码的批量上传
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseSoldToShipToMapping_Upload()
        {

            // 功能代码开始处
            HttpFileCollection files = HttpContext.Current.Request.Files;
            // Collects the spreadsheet reader's error text after a successful insert.
            string message1 = "";
            // Both form fields are required. A missing field makes the indexer return null, and
            // the ToString call then throws.
            string Org1 = HttpContext.Current.Request.Form["Org1"].ToString();
            string Org2 = HttpContext.Current.Request.Form["Org2"].ToString();

            // Files are handled one after another, each in its own transaction. A validation
            // failure returns at once, so later files are skipped while the inserts of earlier
            // files stay committed.
            foreach (string files_name in files.AllKeys)
            {

                HttpPostedFile file = files[files_name];
                // Parts with an empty file name are skipped.
                if (!string.IsNullOrEmpty(file.FileName))
                {
                    #region
                    ExcelHelper e = new ExcelHelper();
                    string errmessage = "";
                    // The first sheet, index 0, is read, and any reader error text comes back in
                    // errmessage.
                    DataTable dt = e.GetExcelDataShiptoUpload(file, 0, out errmessage);
                    // Columns are named by position, and later code reads them by these names. The
                    // last column, "re", holds a per-row marker that is turned into flag and then
                    // removed.
                    e.RenameTable(dt, "Cusomer_NO,PAB_NO,Ship_To_Name_CN,Ship_To_Name_EN,Ship_To_Address_Code,Ship_To_Address_CN,Ship_To_Address_EN,Ship_To_Contact_Person,Ship_To_Tel,re");
                    DataColumn dc = new DataColumn();

                    // When a column with a DefaultValue is added, the existing rows get that
                    // value. Every row therefore shares the upload time for Create_On and
                    // Update_On, and -1 for Create_By and Update_By.
                    dc = new DataColumn();
                    dc.ColumnName = "Create_On";
                    dc.DefaultValue = DateTime.Now;
                    dt.Columns.Add(dc);

                    dc = new DataColumn();
                    dc.ColumnName = "Create_By";
                    dc.DefaultValue = -1;
                    dt.Columns.Add(dc);

                    dc = new DataColumn();
                    dc.ColumnName = "Update_On";
                    dc.DefaultValue = DateTime.Now;
                    dt.Columns.Add(dc);

                    dc = new DataColumn();
                    dc.ColumnName = "Update_By";
                    dc.DefaultValue = -1;
                    dt.Columns.Add(dc);

                    // The default value of flag is overwritten row by row in the loop below.
                    dc = new DataColumn();
                    dc.ColumnName = "flag";
                    dc.DefaultValue = true;
                    dt.Columns.Add(dc);

                    // Org1 and Org2 have no default value. The loop fills them from the form
                    // fields.
                    dc = new DataColumn();
                    dc.ColumnName = "Org1";
                    dt.Columns.Add(dc);

                    dc = new DataColumn();
                    dc.ColumnName = "Org2";
                    dt.Columns.Add(dc);
                    // The "re" value "是" gives flag "true" and "否" gives "false". Any other value,
                    // including an empty one, gives "true". Every row also gets the form's Org1
                    // and Org2.
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        if (dt.Rows[i]["re"].ToString() == "是")
                        {
                            dt.Rows[i]["flag"] = "true";
                        }
                        else if (dt.Rows[i]["re"].ToString() == "否")
                        {
                            dt.Rows[i]["flag"] = "false";
                        }
                        else
                        {
                            dt.Rows[i]["flag"] = "true";
                        }
                        dt.Rows[i]["Org1"] = Org1;
                        dt.Rows[i]["Org2"] = Org2;
                    }
                    // "re" is removed after its value has been moved into flag, so it is not
                    // mapped to an entity.
                    dt.Columns.Remove("re");

                    //检查已有客户主数据明细
                    var maps = BaseSoldToShipToMappingService.IQueryable(u => u.Org2 == Org2 && (string.IsNullOrEmpty(u.flag) || u.flag.ToLower().Equals("true"))).ToList();
                    //检查主数据客戶信息
                    var basepabinfos = Base_PAB_Basic_InfoService.IQueryable().ToList();
                    // Only distributors marked Is_Valid count when customer numbers are checked.
                    var baseTordoinfos = BaseSoldToService.IQueryable(u => u.Is_Distributor && u.Is_Valid == true).ToList();

                    //导入时同客户平安保基本资料中ship_to地址重复
                    var listnew = (from o in dt.AsEnumerable()
                                   select new
                                   {
                                       // Convert.ToString turns DBNull into "", so the comparisons
                                       // with "" below also match blank cells.
                                       PAB_NO = Convert.ToString(o["PAB_NO"]),
                                       Cusomer_NO = Convert.ToString(o["Cusomer_NO"]),
                                       Ship_To_Address_Code = Convert.ToString(o["Ship_To_Address_Code"])
                                   }).ToList();
                    // A row with neither a PAB_NO nor a Cusomer_NO rejects the whole file with
                    // ODA_SCODE2.
                    var count = listnew.Where(o => o.PAB_NO == "" && o.Cusomer_NO == "").Count();
                    if (count > 0)
                    {
                        return APIResult.ResponseJson(false, message = Enum_Message.ODA_SCODE2, status, datenew = null);
                    }
                    // Each non-empty PAB_NO must exactly equal a PAB_NO in the PAB basic info, or
                    // the file is rejected with ODA_SCODE3.
                    var count1 = listnew.Where(o => o.PAB_NO != "" && !basepabinfos.Any(a => a.PAB_NO == o.PAB_NO)).Count();
                    if (count1 > 0)
                    {
                        return APIResult.ResponseJson(false, message = Enum_Message.ODA_SCODE3, status, datenew = null);
                    }

                    // Each non-empty Cusomer_NO must belong to a valid distributor, or the file is
                    // rejected with ODA_SCODE4.
                    var count2 = listnew.Where(o => o.Cusomer_NO != "" && !baseTordoinfos.Any(a => a.Cusomer_NO == o.Cusomer_NO)).Count();
                    if (count2 > 0)
                    {
                        return APIResult.ResponseJson(false, message = Enum_Message.ODA_SCODE4, status, datenew = null);
                    }
                    // Counts pairs of an active existing mapping under the same Org2 and an
                    // uploaded row with an equal Ship_To_Address_Code. For example, an existing
                    // "S01" and an uploaded "S01" count 1, and any count above zero gives
                    // ODA_SCODE5. Repeats within the file are not compared here.
                    var count3 = maps.Join(listnew, a => a.Ship_To_Address_Code, b => b.Ship_To_Address_Code, (a, b) => a).Count();
                    if (count3 > 0)
                    {
                        return APIResult.ResponseJson(false, message = Enum_Message.ODA_SCODE5, status, datenew = null);
                    }
                    // A row fails when both identifiers are empty or when any ship-to field is
                    // empty.
                    var list = from row in dt.AsEnumerable()
                               where (string.IsNullOrEmpty(Convert.ToString(row["Cusomer_NO"])) && string.IsNullOrEmpty(Convert.ToString(row["PAB_NO"])))
                               || string.IsNullOrEmpty(Convert.ToString(row["Ship_To_Address_Code"]))
                               || string.IsNullOrEmpty(Convert.ToString(row["Ship_To_Address_CN"]))
                               || string.IsNullOrEmpty(Convert.ToString(row["Ship_To_Address_EN"]))
                               || string.IsNullOrEmpty(Convert.ToString(row["Ship_To_Contact_Person"]))
                               || string.IsNullOrEmpty(Convert.ToString(row["Ship_To_Tel"]))
                               || string.IsNullOrEmpty(Convert.ToString(row["Ship_To_Name_CN"]))
                               || string.IsNullOrEmpty(Convert.ToString(row["Ship_To_Name_EN"]))
                               select row;
                    // The failing rows themselves are returned as the payload together with
                    // Save_Fail.
                    if (list.Count() > 0)
                    {
                        return APIResult.ResponseJson(false, message = Enum_Message.Save_Fail, status, datenew = list);
                    }
                    //NO  PAB_NO  Ship_To_Name_CN   Ship_To_Name_EN   Ship_To_Address_Code    Ship_To_Address_CN  Ship_To_Address_EN  
                    //Ship_To_Contact_Person  Ship_To_Tel flag
                    // 功能代码开始处，通过将数据表传入，批量写入数据库，
                    // 如果出现写入异常，则返回异常解释

                    TransactionOptions TransOption = new TransactionOptions();
                    // Read-committed isolation and a one-minute timeout apply to the lookup and
                    // the insert below.
                    TransOption.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
                    TransOption.Timeout = new TimeSpan(0, 1, 0);

                    // Required joins an ambient transaction if one exists. The insert is committed
                    // only when Complete is reached, so an early return or an exception rolls it
                    // back.
                    using (TransactionScope ts = new TransactionScope(TransactionScopeOption.Required, TransOption))
                    {
                        #region
                        try
                        {
                            var models = dt.GetEntities<Base_Sold_To_Ship_To_Mapping>();
                            // Builds a key for each row as customer + "a" + PAB_NO + "b" + address
                            // code, for example "C1aP1bS01". The same expression is evaluated on
                            // the stored rows.
                            var dataList = models.Select(x => x.Cusomer_NO + "a" + x.PAB_NO + "b" + x.Ship_To_Address_Code).ToList();
                            var result = BaseSoldToShipToMappingService.FindEntityByNoTracking(u => dataList.Contains(u.Cusomer_NO + "a" + u.PAB_NO + "b" + u.Ship_To_Address_Code));
                            // Only the first matching row found is checked. The file is rejected
                            // with Upload_No2 only when that row's Org2 equals the uploaded Org2,
                            // and the response is sent with true and an empty string payload.
                            if (result != null && result.Org2 == Org2)
                            {
                                message = Enum_Message.Upload_No2;
                                datenew = new ModelObj<string>("");
                                return APIResult.ResponseJson(true, message, status, datenew);
                            }

                            // All rows of the file are inserted in one call.
                            BaseSoldToShipToMappingService.Insert(models);

                            ts.Complete();
                            message1 += errmessage;
                        }
                        catch (Exception ex)
                        {
                            // Logs the time, the exception text, its source and the stack, then
                            // returns Save_Fail with no payload.
                            LogHelper.WriteLog("MLFBUpload:" + DateTime.Now.ToString() + "上传错误" + ex.ToString() + "错误源：" + ex.Source + "堆栈信息：" + ex.StackTrace);
                            return APIResult.ResponseJson(false, message = Enum_Message.Save_Fail, status, datenew = null);
                        }
                        finally
                        {
                            ts.Dispose();
                        }
                        #endregion
                    }
                    #endregion
                }
            }
            // Reached after every file has passed. With no files, the inherited message and
            // datenew are sent as they are.
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 抓取客户名称和客户代码
        /// </summary>
        /// <param name="NO"></param>
        /// <param name="Type"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseSoldToInfo(string NO,string Type)
        {
            // Type "1" looks up a sold-to by customer number and returns its Chinese and English
            // company names. Type "2" looks up a PAB by PAB_NO. Any other type, or no match,
            // leaves datenew unchanged.
            if (Type == "1")
            {
                var info = BaseSoldToService.FindEntityByNoTracking(u=>u.Cusomer_NO==NO);
                if (info != null)
                {
                    datenew = new DataObj<string, string>(info.Company_Name_CN, info.Company_Name_EN);
                }
            }
            else if (Type == "2")
            {
                var info = Base_PAB_Basic_InfoService.FindEntityByNoTracking(u => u.PAB_NO == NO);
                if (info!=null)
                {
                    datenew = datenew = new DataObj<string, string>(info.PAB_Name_CN, info.PAB_Name_EN);

                }
            }
            
            return APIResult.ResponseJson(true, message, status, datenew);
        }
         /// <summary>
        /// 根据ShipTo代码查询 V_Base_Shipto_From_Hana
        /// </summary>
        /// <param name="shiptocode"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_SearchHanaShipToInfoByCode(string shiptocode)
        {
            // The code is placed into the SQL text with each single quote doubled, and null
            // becomes empty, so O'Neil is sent as O''Neil.
            DataTable dt = pc.ExecuteDataTable(string.Format("select * from V_Base_Shipto_From_Hana where ShipToAddressCode='{0}'", (shiptocode ?? "").Replace("'", "''")));
            datenew = new NewDataObj<DataTable>(dt);

            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #endregion
    }
}
