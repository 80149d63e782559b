using EMSPR.Model.Enum;
using Newtonsoft.Json;
using SPR.WebAPI.Models;
using System.Web.Http;

namespace SPR.WebAPI.Controllers
{
    /// <summary>
    /// OCR
    /// </summary>
    public partial class OcrController : BaseApiController
    {
    }
}
