/*
 * At start-up, maps a path's segments to controller, action and optional id, so the bare site root
 * opens Administrator/Login; .axd handler requests stay unrouted.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace POS
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            RouteTable.Routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            RouteTable.Routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Administrator", action = "Login", id = UrlParameter.Optional }
            );
        }
    }
}
