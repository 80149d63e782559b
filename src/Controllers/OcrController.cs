using EMSPR.Common.Http;
using EMSPR.Model.Enum;
using EMSPR.Model.ForOcr;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// OCR
    /// </summary>
    public class OcrController : ApiController
    {
    }
}
