using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace MisaLio.Tests
{
    /// <summary>
    /// The security demo pages (061) served by the IIS stand-in, as the README starts them.
    /// </summary>
    public class SecurityDemoTests
    {
        static string Send(string url, CookieContainer cookies, string form = null)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (var body = new StreamWriter(request.GetRequestStream()))
                    body.Write(form);
            }
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadToEnd();
        }

        [Fact]
        public void DemoUserButtonSignsInAndTheDemoPageShowsTheUser()
        {
            using (var app = new ClientDataTests.WebApp("061_MisaLioServerSilverlightSecurity", "SecurityDemo.aspx"))
            {
                var cookies = new CookieContainer();
                var page = Send(app.Url, cookies);
                var form = string.Join("&", Regex.Matches(page, @"name=""(__\w+)"" id=""\w+"" value=""([^""]*)""").Cast<Match>()
                    .Select(m => m.Groups[1].Value + "=" + Uri.EscapeDataString(m.Groups[2].Value)));

                // "Plumbing only" signs demooperator in and goes on to the alarm demo page, which hands the user to 004.
                var alarmPage = Send(app.Url, cookies, form + "&Button2=Plumbing+only");
                Assert.Contains("Simulating a user demooperator@nortatec.com with correspondent Alarm access", alarmPage);
                Assert.Contains(@"<param name=""initParams"" value=""UserName=demooperator@nortatec.com"" />", alarmPage);

                // "Not signed in" signs out and goes on to the live data demo page.
                Assert.Contains("Simulating a user UNKNOWN with correspondent LiveData access", Send(app.Url, cookies, form + "&Button7=Not+signed+in"));
            }
        }
    }
}
