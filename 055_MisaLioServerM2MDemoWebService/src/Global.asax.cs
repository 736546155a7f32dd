/*
 * Registers both REST services at application start. WebServiceHostFactory hosts DriveInfoService
 * and HostInfoService under route prefixes with the same names, and the next path segment supplies
 * the id.
 */
using System;
using System.Web;
using System.Web.Routing;
using System.Web.Security;
using System.Web.SessionState;
using System.ServiceModel.Activation;

namespace MisaLio.Server.M2MDemoWebService
{
  public class Global : System.Web.HttpApplication
  {
    void Application_Start(object sender, EventArgs e)
    {
      RegisterRoutes();
    }

    void RegisterRoutes()
    {
      RouteTable.Routes.Add(new ServiceRoute("DriveInfoService", new WebServiceHostFactory(), typeof(DriveInfoService)));
      RouteTable.Routes.Add(new ServiceRoute("HostInfoService", new WebServiceHostFactory(), typeof(HostInfoService)));
    }
  }
}
