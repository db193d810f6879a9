using System.Web.Http;
using Microsoft.Owin;
using Owin;

namespace SymeVo.QualityMark.WaiterApi
{
    /// <summary>
    /// OWIN startup for the self-hosted Web API that QMController serves.
    /// </summary>
    internal class IikoWaiterWebServer
    {
        // This code configures Web API. The Startup class is specified as a type
        // parameter in the WebApp.Start method.
        public void Configuration(IAppBuilder appBuilder)
        {
            // Configure Web API for self-host. 
            var config = new HttpConfiguration();

            // For example, qm/orders/{orderId}/checkin reaches QMController with action "orders"
            // and name "checkin".
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "{controller}/{action}/{id}/{name}",
                defaults: new { id = RouteParameter.Optional, name = RouteParameter.Optional }
            );

            appBuilder.Use((context, next) =>
            {
                // Every response allows cross-origin requests from any origin.
                context.Response.Headers["Access-Control-Allow-Origin"] = "*";
                return next();
            });

            appBuilder.UseWebApi(config);
        }
    }
}
