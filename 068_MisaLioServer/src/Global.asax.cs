/*
 * At application start, routes requests under the LiveData path to a WCF REST service.
 */
namespace MisaLio.Server
{
    public class RestWebServicesRouter : System.Web.HttpApplication
    {
        void Application_Start(object sender, System.EventArgs e)
        {
            RegisterRoutes();
        }

        void RegisterRoutes()
        {
            // WebServiceHostFactory supplies HTTP web endpoints without configuration entries.
            System.Web.Routing.RouteTable.Routes.Add(new System.ServiceModel.Activation.ServiceRoute("LiveData", new System.ServiceModel.Activation.WebServiceHostFactory(), typeof(MisaLio.Server.LiveDataRestWebService.Service)));
        }
    }
}
