/*
 * Base class for Web API controllers that carries the RequestAuthorize attribute and gives each
 * instance its own helper objects and default response values.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using EMSPR.DALFactory;
using Newtonsoft.Json;
using EMSPR.Common;
using EMSPR.Model;
using System.Web;
using EMSPR.IBLL;
using SPR.WebAPI.Models;
using log4net;
using System.Configuration;
using SPR.WebAPI.Logic;
using CsvHelper;

namespace SPR.WebAPI.Controllers
{
    [RequestAuthorize]
    public class BaseApiController : ApiController
    {
        public API.WebApiClass webApiClass = new API.WebApiClass();
        public PublicClass pc = new PublicClass();
        public SerialNoLogic snl = new SerialNoLogic();
        public GetCurrentUserInfo currentUserInfo = new GetCurrentUserInfo();
        /// <summary>
        /// Status starts as OK while message starts as the failure value, so each must be set on
        /// its own.
        /// </summary>
        public Enum_HttpStatus status = Enum_HttpStatus.OK;
        public EMSPR.Model.Enum.Enum_Message message = EMSPR.Model.Enum.Enum_Message.失败;
        public SPR.WebAPI.Logic.EmailTemplate emailTemplate = new SPR.WebAPI.Logic.EmailTemplate();
        public object datenew = new object();
        /// <summary>
        /// Read once on first use of the type and shared by all instances; null if the Domain
        /// setting is missing.
        /// </summary>
        public static string Domain = ConfigurationManager.AppSettings["Domain"];
    }
}
