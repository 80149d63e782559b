using EMSPR.Model;
using Newtonsoft.Json;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers.API
{
}
