namespace Get.Plugins.BravaTec.WaiterApi
{
    using System.Web.Http;
    using Owin;

    /// <summary>
    /// Startup of the waiter web server that BravaTecPlugin starts with WebApp.Start. The code
    /// shows no route of it, so it serves Web API with an empty configuration (every request
    /// answers 404).
    /// </summary>
    public class WebServer
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            appBuilder.UseWebApi(new HttpConfiguration());
        }
    }
}
