/*
 * Page for the live-data demo, reached from the live-data buttons on the selection page. On load
 * it writes the current user name into the description shown above the embedded client. The
 * end-session button clears the ticket and returns to the selection page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MisaLio.Server.SilverlightSecurityDemoWebApplication
{
    public partial class _Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // Sets user info for the Silverlight application
            this.SessionDescription.Text = string.Format(
                "Simulating a user {0} with correspondent LiveData access, the Silverlight application below is trying to access MisaLio LiveData web service. "+
                "If it succeeds, and MisaLio LiveData Server and MisaLio LiveData Emulator work properly, the value in the text box will be changing (OpcDemo data source) or non-zero (Database01 data source).",
                User.Identity == null || string.IsNullOrEmpty(User.Identity.Name) ? "UNKNOWN" : User.Identity.Name);
        }

        protected void EndSession_Click(object sender, EventArgs e)
        {
            // Sign out before redirecting, because Response.Redirect(url) ends the response and
            // later lines would not run.
            FormsAuthentication.SignOut();
            Response.Redirect("SecurityDemo.aspx");
        }
    }
}
