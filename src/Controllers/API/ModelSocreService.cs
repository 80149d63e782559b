using EMSPR.Model;
using EMSPR.Share.Code;
using Newtonsoft.Json;
using SPR.WebAPI.Code;
using System.Net.Http;
using System.Web;
using System.Web.Http;

namespace SPR.WebAPI.Controllers.API
{
}
