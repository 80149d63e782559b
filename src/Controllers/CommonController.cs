using EMSPR.DALFactory;
using EMSPR.Model;
using EMSPR.Model.Auth;
using EMSPR.Model.Enum;
using EMSPR.Model.PMR;
using EMSPR.Model.ResultModel;
using EMSPR.Share.Code;
using System.Web.Http;
using SPR.WebAPI.Models;
using EMSPR.Model.PFC;
using EMSPR.Model.V_Entity;
using EMSPR.Common.HTTP;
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
