/*
 * Builds a registry form's detail as JSON: for a form ID it reads the main row from the
 * V_DGProject view and four child row sets filtered by that ID, then passes them in datenew, with
 * message and status, to APIResult.ResponseJson.
 */
using System;
using System.Web.Http;
using EMSPR.IBLL;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System.Data;
using System.Linq;
using EMSPR.Model;
using EMSPR.Common;
using EMSPR.Model.Enum;

namespace SPR.WebAPI.Controllers
{
    public partial class DGRegistryController : BaseApiController
    {

        /// <summary>
        /// 获取登记表详情
        /// </summary>
        /// <param name="Formid">表单ID</param>
        /// <returns>api返回json数据</returns>
        [HttpGet]
        public string Get_ProjectDetail(string Formid = "")
        {
            // An empty or null Formid skips every query and sets only the message.
            if (!string.IsNullOrEmpty(Formid))
            {
                // new Guid throws FormatException on a malformed non-empty string, so such input
                // never reaches the message branch.
                Guid mainId = new Guid(Formid);
                DataTable dtInfo = pc.ExecuteDataTable(@" select * from V_DGProject a  where a.formid='" + mainId.ToString() + "' ");
                var list1 = InfoDtService.IQueryable(u => u.FORMID == mainId).OrderBy(u => u.ID);
                var list2 = CpInfoDtService.IQueryable(u => u.FORMID == mainId).OrderBy(u => u.ID);
                var list3 = EpcInfoDtService.IQueryable(u => u.FORMID == mainId).OrderBy(u => u.ID);
                var list4 = PgInfoDtService.IQueryable(u => u.FORMID == mainId).OrderBy(u => u.ID);
                // The keys are shifted by one: list1 holds the view table and each later key holds
                // the query numbered one lower, so list5 holds the PgInfoDtService rows.
                datenew = new
                {
                    data = new
                    {
                        list1 = dtInfo,
                        list2 = list1.ToList(),
                        list3 = list2.ToList(),
                        list4 = list3.ToList(),
                        list5 = list4.ToList(),
                    }
                };
            }
            else
            {
                message = Enum_Message.未取到有效请求参数;
            }
            // The first argument is true on both branches, so the outcome shows only in message.
            return APIResult.ResponseJson(true, message, status, datenew);
        }

    }
}
