/*
 * Declares an empty base class that derives from the Web API ApiController and adds no members or
 * behavior of its own.
 */
using EMSPR.DALFactory;
using EMSPR.Model;
using EMSPR.Model.Enum;
using Newtonsoft.Json.Linq;
using SPR.WebAPI.Logic;
using SPR.WebAPI.Models;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace SPR.WebAPI.Controllers.API
{
  public class ApiController : System.Web.Http.ApiController
  {


  }
}
