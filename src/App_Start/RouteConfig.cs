/*
 * Registers the MVC routes; its one rule keeps requests for .axd handler resources out of routing.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace SPR.WebAPI
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
        }
    }
}
