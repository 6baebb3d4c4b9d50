using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Mvc_HowTo
{
    public class MvcApplication : HttpApplication
    {
        protected void Application_Start()
        {
            // The start command may point the database at another folder (HOWTO_DATA); App_Data otherwise.
            string data = Environment.GetEnvironmentVariable("HOWTO_DATA");
            if (data != null)
                AppDomain.CurrentDomain.SetData("DataDirectory", data);
            RouteTable.Routes.MapRoute("Default", "{controller}/{action}/{id}",
                new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
