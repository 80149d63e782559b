/*
 * Application startup registers areas, a global message handler and exception filter, the Web API
 * configuration, MVC filters, routes and bundles, and then log4net. Each request is also given
 * required session state.
 */
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Routing;
using Spring.Web.Mvc;
using SPR.WebAPI;
using SPR.WebAPI.Models;

namespace SPR.WebAPI
{
    // 注意: 有关启用 IIS6 或 IIS7 经典模式的说明，
    // 请访问 http://go.microsoft.com/?LinkId=9394801
    public class  WebApiApplication : SpringMvcApplication
    {
     protected void Application_Start()
    {
      //添加Mvc区域支持
      AreaRegistration.RegisterAllAreas();
      GlobalConfiguration.Configuration.MessageHandlers.Add(new DefaultHandler());
      GlobalConfiguration.Configuration.Filters.Add(new MyExceptionFilterAttribute());
      WebApiConfig.Register(GlobalConfiguration.Configuration);
      FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
      RouteConfig.RegisterRoutes(RouteTable.Routes);
      BundleConfig.RegisterBundles(BundleTable.Bundles);
      log4net.Config.XmlConfigurator.Configure();

      }

    public override void Init()
    {
      // PostAuthenticateRequest runs before session state is acquired, which is the last point
      // where SetSessionStateBehavior takes effect; this makes session available to Web API
      // requests.
      this.PostAuthenticateRequest += (sender, e) => 
        HttpContext.Current.SetSessionStateBehavior(
          System.Web.SessionState.SessionStateBehavior.Required);
      base.Init();
    }
  }

}
