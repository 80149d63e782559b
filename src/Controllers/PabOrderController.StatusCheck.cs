/*
 * Reports whether a PAB order, looked up by form id, has a date recorded for one of three named
 * status stages.
 */
using System;
using System.Net.Http;
using System.Transactions;
using System.Web.Http;
using EMSPR.Model;
using EMSPR.IBLL;
using System.Linq.Expressions;
namespace SPR.WebAPI.Controllers
{
    public partial class PabOrderController : BaseApiController
    {

        private bool CheckStatus(Guid formid, string status)
        {
            var query = PabOrderService.FindEntityByNoTracking(u => u.FORMID == formid);
            bool result = false;
            if (query != null && status != null)
            {
                // Only the three exact strings below are matched; any other status, or a missing
                // order or status, returns false.
                switch (status)
                {
                    case "Staus2":
                        // True when the date's text form is non-empty; a null nullable date gives
                        // an empty string, so it counts as not reached.
                        result = !string.IsNullOrEmpty(query.Staus2_Date.ToString());
                        break;
                    case "Staus4":
                        result = !string.IsNullOrEmpty(query.Staus4_Date.ToString());
                        break;
                    case "Staus9":
                        result = !string.IsNullOrEmpty(query.Staus9_Date.ToString());
                        break;
                }
            }
            return result;
        }

    }


}
