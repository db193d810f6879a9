using Microsoft.Owin;
using Owin;
using System.Net.NetworkInformation;
using System.Web.Http;

namespace SymeVo.Plugin.Talbetia.Server
{
    /*
     * OWIN - Web Server interface
     */
    public class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host. 
            var config = new HttpConfiguration();
            // Actions are chosen by the ActionName in the path, e.g. "order/close" or
            // "order/bindOrderToCounterparty".
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "{controller}/{action}/{id}/{name}",
                defaults: new { id = RouteParameter.Optional, name = RouteParameter.Optional }
            );

            // Enable CORS meddleware
            appBuilder.Use((context, next) =>
            {
                //context - incoming request context
                //next - function to call next middleware
                context.Response.Headers["Access-Control-Allow-Origin"] = "*";
                // The CORS header is set before the rest of the pipeline runs, so every response,
                // including 401, carries it.
                return next.Invoke();
            });
            appBuilder.UseWebApi(config);
        }
    }
}
