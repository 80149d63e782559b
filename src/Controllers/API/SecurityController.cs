using EMSPR.Model;
using System.Net.Http;
using System.Web.Http;
using SPR.WebAPI.Controllers;
using EMSPR.Model.Enum;
using System.Web.Security;

namespace SPR.WebAPI.Controllers.API
{
}
