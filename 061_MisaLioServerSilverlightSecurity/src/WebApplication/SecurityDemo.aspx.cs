/*
 * Lets a visitor pick one of a few simulated accounts for each of three demo areas (live data,
 * alarms, history) and then sends them to that area's page. Each handler either writes a
 * persistent forms-authentication cookie for a fixed account name or signs out to simulate an
 * anonymous visitor, and then redirects. The target page reads the resulting identity on the next
 * request. The same three account names recur in every area, so this code only chooses a name, and
 * what that name may see is decided elsewhere.
 */
namespace MisaLio.Server.SilverlightSecurityDemoWebApplication.WebApplication
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public partial class SecurityDemo : System.Web.UI.Page
    {
        /// <summary>
        /// Nothing is prepared on load; all the work happens in the click handlers.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        #region LiveData

        protected void AllowLiveDataAll_Click(object sender, EventArgs e)
        {
            // The second argument true makes the cookie persistent, so the chosen identity lasts
            // across browser restarts until sign-out or expiry.
            FormsAuthentication.SetAuthCookie("admin@nortatec.com", true); // Allows access to all LiveData sources
            Response.Redirect("default.aspx");
        }

        protected void AllowLiveDataOpcDemo_Click(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie("demooperator@nortatec.com", true); // Allows access to OpcDemo only
            Response.Redirect("default.aspx");
        }

        protected void ProhibitLiveData_Click(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie("userwithnoaccess@nortatec.com", true); // Has password, but has no rights
            Response.Redirect("default.aspx");
        }

        protected void NoAuthLiveData_Click(object sender, EventArgs e)
        {
            // Removing the ticket makes the next request anonymous, so the live-data page shows
            // the user as "UNKNOWN".
            FormsAuthentication.SignOut(); // Unauthenticated user
            Response.Redirect("default.aspx");
        }
        #endregion

        #region Alarm

        protected void AllowAlarmAll_Click(object sender, EventArgs e)
        {
            // This is the same account as the full live-data button; only the destination page
            // differs.
            FormsAuthentication.SetAuthCookie("admin@nortatec.com", true);
            Response.Redirect("AlarmSecurityDemo.aspx");
        }

        protected void AllowAlarmPipes_Click(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie("demooperator@nortatec.com", true);
            Response.Redirect("AlarmSecurityDemo.aspx");
        }

        protected void ProhibitAlarm_Click(object sender, EventArgs e)
        {
            // Unlike the sign-out buttons, this produces an authenticated request, so this case
            // differs from the anonymous one only in the rights tied to the name.
            FormsAuthentication.SetAuthCookie("userwithnoaccess@nortatec.com", true); // Has password, but has no rights
            Response.Redirect("AlarmSecurityDemo.aspx");
        }

        protected void NoAuthAlarm_Click(object sender, EventArgs e)
        {
            FormsAuthentication.SignOut(); // Unauthenticated user
            Response.Redirect("AlarmSecurityDemo.aspx");
        }
        #endregion

        #region History

        protected void AllowHistoryAll_Click(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie("admin@nortatec.com", true); // Allows access to all history pens
            Response.Redirect("SecurityDemoHistory.aspx");
        }

        protected void AllowHistoryTank1_Click(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie("demooperator@nortatec.com", true); // Allows access to Tank1 history pens only
            Response.Redirect("SecurityDemoHistory.aspx");
        }

        protected void ProhibitHistory_Click(object sender, EventArgs e)
        {
            FormsAuthentication.SetAuthCookie("userwithnoaccess@nortatec.com", true); // Has password, but has no rights
            Response.Redirect("SecurityDemoHistory.aspx");
        }

        protected void NoAuthHistory_Click(object sender, EventArgs e)
        {
            FormsAuthentication.SignOut(); // Unauthenticated user
            Response.Redirect("SecurityDemoHistory.aspx");
        } 

        #endregion
    }
}
