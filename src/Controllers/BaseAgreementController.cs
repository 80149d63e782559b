/*
 * Serves agreement records over Web API: a paged, filtered search over the V_Base_Agreement view,
 * deletion of agreements with their detail rows, saving (new, copy or update) of an agreement with
 * its detail list in a transaction, reading one agreement with its details, and listing agreement
 * types still in force for a customer. Detail rows are tied to their header by Agreement_NO, not
 * by ID, so delete, save and read all reach details through that number. Each action fills the
 * inherited message and datenew fields and returns them, with status, through
 * APIResult.ResponseJson.
 */
using EMSPR.Common;
using EMSPR.IBLL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Web.Http;
using System.Web.UI;


namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// The three service properties are public and settable and are never assigned in this class,
    /// so they must be set before any action runs.
    /// </summary>
    public class BaseAgreementController : BaseApiController
    {
        public IBase_AgreementService BaseAgreementService { get; set; } 
      
        public IBase_Agreement_DetailService BaseAgreementDetailService { get; set; }
        public IV_Base_AgreementService VBaseAgreementService { get; set; }


        /// <summary>
        /// 查询协议列表
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_SearchBaseAgreementManagementList(dynamic obj)
        {
            // The same PageInfo object that carries sort and paging input is returned beside the
            // rows in the response.
            PageInfo page = JsonConvert.DeserializeObject<PageInfo>(obj.PageParam.ToString());

            StringBuilder sqlstr = new StringBuilder();
            string endsqlcolumns = "";
            string Agreement_NO = obj.ItemParam.Agreement_NO;//合同号
            string Factory_ID = obj.ItemParam.Factory_ID;//客戶工厂编号
            string Dis_NO = obj.ItemParam.Dis_NO;  //经销商编号
            string Request_Type_Code = obj.ItemParam.Request_Type_Code;//协议类型编码
            string Sales_ID = obj.ItemParam.Sales_ID; //销售工号
            string FYear_Code = obj.ItemParam.FYear_Code;  //财年编码
            string Start_Date_Sart = obj.ItemParam.Start_Date_Sart;  //开始日期
            string Start_Date_End = obj.ItemParam.Start_Date_End;  //开始日期
            string End_Date_Sart = obj.ItemParam.End_Date_Sart;  //结束日期
            string End_Date_End = obj.ItemParam.End_Date_End;  //结束日期
            string org1 = obj.ItemParam.Org1;
            string org2 = obj.ItemParam.Org2;
            // The "where 1=1" base lets every optional filter below be appended the same way, each
            // starting with " and ".
            string sqlView = " select * from V_Base_Agreement where 1=1 ";

            List<SqlParameter> lstpara = new List<SqlParameter>();
            // Text filters are wrapped in % so they match anywhere in the column; for example
            // Dis_NO "D01" becomes the parameter "%D01%". Values always travel as SqlParameters,
            // never inside the SQL text.
            if (!string.IsNullOrEmpty((string)Agreement_NO))
            {
                sqlstr.Append(" and (Agreement_NO like @Agreement_NO)");
                lstpara.Add(new SqlParameter("@Agreement_NO", "%" + Agreement_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Factory_ID))
            {
                sqlstr.Append(" and (Factory_ID like @Factory_ID)");
                lstpara.Add(new SqlParameter("@Factory_ID", "%" + Factory_ID + "%"));
            }
            if (!string.IsNullOrEmpty(Dis_NO))
            {
                sqlstr.Append(" and (Dis_NO like @Dis_NO)");
                lstpara.Add(new SqlParameter("@Dis_NO", "%" + Dis_NO + "%"));
            }
            if (!string.IsNullOrEmpty(Request_Type_Code))
            {
                sqlstr.Append(" and (Request_Type_Code like @Request_Type_Code)");
                lstpara.Add(new SqlParameter("@Request_Type_Code", "%" + Request_Type_Code + "%"));
            }
            if (!string.IsNullOrEmpty(Sales_ID))
            {
                sqlstr.Append(" and (Sales_ID like @Sales_ID)");
                lstpara.Add(new SqlParameter("@Sales_ID", "%" + Sales_ID + "%"));
            }
            if (!string.IsNullOrEmpty(FYear_Code))
            {
                sqlstr.Append(" and (FYear_Code like @FYear_Code)");
                lstpara.Add(new SqlParameter("@FYear_Code", "%" + FYear_Code + "%"));
            }
            // Date bounds are passed as the raw strings received, and each bound is inclusive, so
            // Start_Date_Sart and Start_Date_End together form a closed range.
            if (!string.IsNullOrEmpty(Start_Date_Sart))
            {
                sqlstr.Append(" and (Start_Date >= @Start_Date_Sart)");
                lstpara.Add(new SqlParameter("@Start_Date_Sart", Start_Date_Sart));
            }
            if (!string.IsNullOrEmpty(Start_Date_End))
            {
                sqlstr.Append(" and (Start_Date <= @Start_Date_End)");
                lstpara.Add(new SqlParameter("@Start_Date_End", Start_Date_End));
            }
            if (!string.IsNullOrEmpty(End_Date_Sart))
            {
                sqlstr.Append(" and (End_Date >= @End_Date_Sart)");
                lstpara.Add(new SqlParameter("@End_Date_Sart", End_Date_Sart));
            }
            if (!string.IsNullOrEmpty(End_Date_End))
            {
                sqlstr.Append(" and (End_Date <= @End_Date_End)");
                lstpara.Add(new SqlParameter("@End_Date_End", End_Date_End));
            }
            // Org1 and Org2 must match exactly, unlike the substring filters above.
            if (!string.IsNullOrEmpty(org1))
            {
                sqlstr.Append(" and Org1 = @org1");
                lstpara.Add(new SqlParameter("@org1", org1));
            }
            if (!string.IsNullOrEmpty(org2))
            {
                sqlstr.Append(" and Org2 = @org2");
                lstpara.Add(new SqlParameter("@org2", org2));
            }

            // With no sort item the newest rows come first by id.
            if (string.IsNullOrEmpty(page.sortItem))
            {
                endsqlcolumns = " order by id desc ";
            }
            else
            {
                Base_Agreement tt = new Base_Agreement();
                // sortItem is concatenated into the SQL, so it is used only when it names a public
                // instance property of Base_Agreement, ignoring case. Otherwise endsqlcolumns
                // stays empty. Any sortType other than "asc" sorts descending.
                if (tt.GetType().GetProperty(page.sortItem, System.Reflection.BindingFlags.IgnoreCase | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance) != null)
                {
                    if (page.sortType.ToLower() == "asc")
                    {
                        endsqlcolumns = " order by " + page.sortItem + " ";
                    }
                    else
                    {
                        endsqlcolumns = " order by " + page.sortItem + " desc ";
                    }
                }
            }
            // The filtered query and the order clause go to the paging helper as separate
            // arguments, together with the collected parameters.
            DataTable dt = pc.ExecuteSkipDataTable(sqlView + sqlstr, endsqlcolumns.ToString(), page, "", lstpara.ToArray());
            datenew = new { rows = dt, page = page };
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseAgreement_Del(string Ids)
        {
            // Ids is a comma-separated list, for example "3,7" gives 3 and 7. An empty or
            // non-numeric entry makes Convert.ToInt32 throw. The Select is lazy and runs when the
            // query below evaluates it.
            IEnumerable<int> idsNum = Ids.Split(',').ToList().Select(u => Convert.ToInt32(u));
            //删除关联数据 协议详细
            List<string> noList= BaseAgreementService.IQueryable(u=>idsNum.Contains(u.ID)).Select(u=>u.Agreement_NO).ToList();
            if (noList.Count > 0)
            {
                // Details are deleted before the headers with the same numbers.
                BaseAgreementDetailService.Delete(u => noList.Contains(u.Agreement_NO));

                int result = BaseAgreementService.Delete(u => noList.Contains(u.Agreement_NO));
                // Only a negative count is reported as an error; a count of zero keeps the default
                // message.
                if (result<0)
                {
                    message = Enum_Message.ERROR_Msg;
                }
                datenew = new { success = result };
            }
            // When none of the IDs exist, nothing is deleted and the inherited message and datenew
            // are returned unchanged.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        /// <param name="data">协议主数据：BaseAgreementInfo，协议明细：BaseAgreementDetailInfo，类型：Type</param>
        /// <returns></returns>
        [HttpPost]
        public string Post_BaseAgreementSave(dynamic data)
        {
            // The current user's ID is stamped into the Create_By and Update_By audit fields
            // below.
            Auth_User userInfo = currentUserInfo.GetAuthUser();

            int result = 0;
            if (data != null)//保存主数据
            {
                Base_Agreement baseData = JsonConvert.DeserializeObject<Base_Agreement>(data.BaseAgreementInfo.ToString());

                List<Base_Agreement_Detail> lstDetail = JsonConvert.DeserializeObject<List<Base_Agreement_Detail>>(data.BaseAgreementDetailInfo.ToString());
                // A copy has its ID set to 0, so it takes the insert branch and becomes a new row.
                if (data.Type == "Copy")
                {
                    baseData.ID = 0;
                }
                // Agreement_NO must be unique across rows with other IDs. For a copy the ID is 0,
                // so any existing row with the same number blocks it, and a copy therefore needs a
                // new number.
                if (BaseAgreementService.FindEntityByNoTracking(u => u.Agreement_NO == baseData.Agreement_NO && u.ID != baseData.ID) != null)
                {
                    message = Enum_Message.existence_Msg;
                    datenew = new { success = "" };
                    return APIResult.ResponseJson(true, message, status, datenew);
                }
                // Every detail row is given the header's number, overriding any number sent by the
                // client.
                lstDetail.ForEach(u => u.Agreement_NO = baseData.Agreement_NO);

                // The transaction uses ReadCommitted isolation and times out after 60 seconds.
                TransactionOptions options = new TransactionOptions();
                options.IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted;
                options.Timeout = new TimeSpan(0, 0, 60);
                using (System.Transactions.TransactionScope scope = new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Required, options))
                {
                    try
                    {
                        // ID 0 marks a new agreement: both header and details get fresh create and
                        // update stamps.
                        if (baseData.ID == 0)
                        {
                            baseData.Create_On = DateTime.Now;
                            baseData.Create_By = userInfo.ID;
                            baseData.Update_On = DateTime.Now;
                            baseData.Update_By = userInfo.ID;
                            lstDetail.ForEach(u => u.Create_On = DateTime.Now);
                            lstDetail.ForEach(u => u.Create_By = userInfo.ID);
                            lstDetail.ForEach(u => u.Update_On = DateTime.Now);
                            lstDetail.ForEach(u => u.Update_By = userInfo.ID);

                            result += BaseAgreementService.Insert(baseData);
                            result += BaseAgreementDetailService.Insert(lstDetail);
                        }
                        else
                        {
                            // On update a client-sent Create_On is kept, and default(DateTime) is
                            // treated as missing and replaced with now. Details follow the same
                            // rule.
                            baseData.Create_On = baseData.Create_On == default(DateTime) ? DateTime.Now : baseData.Create_On;
                            baseData.Update_On = DateTime.Now;
                            baseData.Update_By = userInfo.ID;
                            lstDetail.ForEach(u => u.Create_On = u.Create_On == default(DateTime) ? DateTime.Now : u.Create_On);
                            lstDetail.ForEach(u => u.Update_On = DateTime.Now);
                            lstDetail.ForEach(u => u.Update_By = userInfo.ID);
                            result += BaseAgreementService.UpdateAll(baseData);
                            // Details are replaced wholesale: every row with this number is
                            // deleted, then the posted list is inserted. Each call's count is
                            // added to result.
                            result += BaseAgreementDetailService.Delete(u => u.Agreement_NO == baseData.Agreement_NO);
                            result += BaseAgreementDetailService.Insert(lstDetail);
                        }
                        // The transaction commits only when the summed count is positive.
                        // Otherwise the scope is disposed without Complete and its work is rolled
                        // back.
                        if (result > 0)
                        {
                            scope.Complete();
                            message = Enum_Message.save_Msg;
                        }
                        else
                        {
                            message = Enum_Message.savefaile_Msg;
                        }

                    }
                    catch (Exception err)
                    {
                        // Exceptions are logged and not rethrown. Since Complete was not reached,
                        // the transaction rolls back and the caller gets the error message.
                        LogHelper.WriteLog("AgreementSave:" + DateTime.Now.ToString() + "保存错误" + err.ToString() + "错误源：" + err.Source + "堆栈信息：" + err.StackTrace);
                        message = Enum_Message.ERROR_Msg;
                    }

                    finally
                    {
                        scope.Dispose();
                    }

                }
            }
            else
            {
                message = Enum_Message.dataempty_Msg;
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        #region app

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        [HttpGet]
        public string Get_BaseAgreement_Info(int ID)
        {
            // Existence is checked on the table, then the row is read from the view by the same ID
            // and its details are read by its Agreement_NO.
            if (BaseAgreementService.FindEntityByNoTracking(u => u.ID == ID) != null)
            {
                V_Base_Agreement Agreement = VBaseAgreementService.IQueryable(u => u.ID == ID).FirstOrDefault();
                var lstDetail = BaseAgreementDetailService.IQueryable(u => u.Agreement_NO == Agreement.Agreement_NO).ToList();
                datenew = new { success = new { detail = Agreement, detail_list = lstDetail } };
            }
            return APIResult.ResponseJson(true, message, status, datenew);
        }
        /// <summary>
        /// 查询可用的协议类型
        /// </summary>
        /// <param name="CustomerNO">客户编号：CustomerNO</param>
        /// <returns></returns>
        [HttpGet]
        public string GetCustomerSpecialAgreementType(string CustomerNO)
        {
            // Single quotes in CustomerNO are doubled before it is formatted into the SQL, and
            // null is treated as empty. The query lists distinct type codes and names of
            // agreements that belong to this customer or have no Dis_NO and whose end_date is
            // still in the future. Because of the left join, Code and Name are null when no
            // 'agree_type' dictionary entry matches.
            String sql = String.Format(@"select distinct b.Code,b.Name from base_agreement a left join base_dictionary b on a.request_type_code=b.code and b.type='agree_type' where (a.dis_no='{0}' or isnull(a.dis_no,'')='') and end_date>getdate()", (CustomerNO ?? "").Replace("'", "''"));
            DataTable dt = pc.ExecuteDataTable(sql);
            datenew = new { success = dt };
            return APIResult.ResponseJson(true, message, status, datenew);
        }

        #endregion app

    }
}
