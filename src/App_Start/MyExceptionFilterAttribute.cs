using System.Net;
using System.Net.Http;
using System.Web.Http.Filters;
using log4net;

namespace SPR.WebAPI
{
    /// <summary>
    /// Logs an exception that an action lets out and answers with status 500 and the error in the
    /// shape of the API's results: {"mate":{"success":false,"message":...,"status":500},"data":null}.
    /// Registered twice at start (Application_Start and WebApiConfig); single use keeps one of them.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method, AllowMultiple = false)]
    public class MyExceptionFilterAttribute : ExceptionFilterAttribute
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MyExceptionFilterAttribute));

        public override void OnException(HttpActionExecutedContext context)
        {
            var action = context.ActionContext.ActionDescriptor;
            log.Error(action.ControllerDescriptor.ControllerName + "/" + action.ActionName, context.Exception);
            context.Response = context.Request.CreateResponse(HttpStatusCode.InternalServerError, new
            {
                mate = new { success = false, message = context.Exception.Message, status = 500 },
                data = (object)null
            });
        }
    }
}
