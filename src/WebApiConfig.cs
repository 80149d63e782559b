/*
 * Sets up the global Web API filters and the single default route.
 */
using System.Web.Http;
using System.Web.Http.Description;
using System.Web.Http.Filters;
using SPR.WebAPI.Models;

namespace SPR.WebAPI
{
   public static class WebApiConfig
    {
        /// <summary>
        /// The route puts the action in the path: "api/Project/List/5" selects controller Project,
        /// action List and id "5", and the id may be left off.
        /// </summary>
        public static void Register(HttpConfiguration config)
        {
            //添加监控埋点
            config.Filters.Add(new MyFilter());

            // Web API 路由
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional}
            );

            config.Filters.Add(new MyExceptionFilterAttribute());
        }
    }
}
