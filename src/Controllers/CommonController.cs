/*
 * Web API controller deriving from ApiController that declares no actions and creates its own
 * DbSession for each controller instance.
 */
using EMSPR.DALFactory;
using EMSPR.Model;
using EMSPR.Model.Enum;
using System.Web.Http;
using SPR.WebAPI.Models;
using Newtonsoft.Json;
using Dapper;
using System.Data.SqlClient;
using EMSPR.IBLL;

namespace SPR.WebAPI.Controllers
{
    public class CommonController : ApiController
    {
        private DbSession db = new DbSession();
        
    }
}
