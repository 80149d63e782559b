/*
 * Times each Web API action. OnActionExecuting starts a Stopwatch and stores it in the request's
 * Properties under a private key. OnActionExecuted takes it back, stops it and reads the action
 * and controller names. Requests to actions or controllers marked with NoLogAttribute get no
 * stopwatch.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;
using EMSPR.Model;
using EMSPR.Model.Enum;
using EMSPR.DALFactory;
using System.Web.Http.Description;
using Swashbuckle.Swagger;

namespace SPR.WebAPI.Models
{
    using System.Diagnostics;
    using System.Net.Http;
    using System.Web.Http.Controllers;
    using System.Web.Http.Filters;


/// <summary>
/// 请求记录埋点
/// </summary>
public class MyFilter : ActionFilterAttribute
{
    private const string Key = "__action_duration__";

    public override void OnActionExecuting(HttpActionContext actionContext)
    {
        base.OnActionExecuting(actionContext);
        if (SkipLogging(actionContext))
        {
            return;
        }

        var stopWatch = new Stopwatch();
        actionContext.Request.Properties[Key] = stopWatch;
        stopWatch.Start();
    }

    public override void OnActionExecuted(HttpActionExecutedContext actionExecutedContext)
    {
        base.OnActionExecuted(actionExecutedContext);
        // Skipped requests never stored the key, so they return here.
        if (!actionExecutedContext.Request.Properties.ContainsKey(Key))
        {
            return;
        }

        // The as cast yields null if the entry holds some other type, and then nothing further
        // happens.
        var stopwatch = actionExecutedContext.Request.Properties[Key] as Stopwatch;
        if (stopwatch != null)
        {
            stopwatch.Stop();
            var actionName = actionExecutedContext.ActionContext.ActionDescriptor.ActionName;
            var controllerName = actionExecutedContext.ActionContext.ActionDescriptor.ControllerDescriptor.ControllerName;
        }
    }

    /// <summary>
    /// Checks both the action and its controller, so marking either one turns timing off.
    /// </summary>
    private static bool SkipLogging(HttpActionContext actionContext)
    {
        return actionContext.ActionDescriptor.GetCustomAttributes<NoLogAttribute>().Any() ||
               actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<NoLogAttribute>().Any();
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
    public class NoLogAttribute : Attribute
    {
    }
}
}
