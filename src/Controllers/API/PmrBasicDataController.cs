using Dapper;
using EMSPR.DALFactory;
using EMSPR.IDAL;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace SPR.WebAPI.Controllers.API
{
}
