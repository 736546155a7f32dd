/*
 * Tells the visitor which simulated account the embedded client runs under for the history and
 * live-data demo. A button ends the simulation and returns the browser to the account selection
 * page.
 */
namespace MisaLio.Server.SilverlightSecurityDemoWebApplication.WebApplication
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class SecurityDemoHistory : System.Web.UI.Page
    {
        /// <summary>
        /// The name comes from the forms ticket written by the selection page before its redirect
        /// here; a missing identity or an empty name is shown as "UNKNOWN".
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Sets user info for the Silverlight application
            this.SessionDescription.Text = string.Format("Simulating a user {0} with correspondent History/LiveData access, the Silverlight application below is trying to access MisaLio History Reader and LiveData web services. See Pens->Configure Historical Pens to see what data points are available to this user. See Pens->Configure Live Pens to see what LiveData sources are available to this user.",
                User.Identity == null || string.IsNullOrEmpty(User.Identity.Name) ? "UNKNOWN" : User.Identity.Name);
        }

        protected void EndSession_Click(object sender, EventArgs e)
        {
            // Clearing the ticket first means the selection page opens anonymously until another
            // account is chosen.
            FormsAuthentication.SignOut();
            Response.Redirect("SecurityDemo.aspx");
        }
   }
}
