/*
 * Stores and returns one host name per id, the same way the drive service handles its list. GET
 * ignores the id and returns the name last posted, from a static field shared by all calls. POST
 * replaces that field and then rewrites the id's database row. The write joins the configured
 * begin, delete, insert and end commands into one text and runs it once. The host name's quotes
 * are doubled and the current UTC time is stamped on the row. Errors are traced with a service
 * prefix and rethrown.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Diagnostics;
using System.Data.Common;
using System.Configuration;
using System.Web;
using System.IO;

namespace MisaLio.Server.M2MDemoWebService
{
  [ServiceContract]
  [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
  [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
  public class HostInfoService
  {
    /// <summary>
    /// GET returns this placeholder until the first POST.
    /// </summary>
    private static HostInfo _hostInfo = new HostInfo { HostName = "SampleHostName" };

    [WebGet(UriTemplate = "{id}")]
    public HostInfo Get(string id)
    {
      return _hostInfo;
    }

    [WebInvoke(UriTemplate = "{id}", Method = "POST")]
    public void Update(string id, HostInfo hostInfo)
    {
      // The field is set before the database write, so a bad GUID or a failed write still leaves
      // the new value in memory.
      _hostInfo = hostInfo;
      try
      {
        // If the MisaLio folder under CommonApplicationData cannot be made current, the parent of
        // the request path is tried instead.
        try
        {
          Directory.SetCurrentDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MisaLio"));
        }
        catch (Exception)
        {
          Directory.SetCurrentDirectory(
            HttpContext.Current.Server.MapPath(".."));
        }

        DateTime utcNow = DateTime.UtcNow;
        DbProviderFactory factory =
          DbProviderFactories.GetFactory(ConfigurationManager.AppSettings["dbProvider"]);
        using (DbConnection dbcon = factory.CreateConnection())
        {
        dbcon.ConnectionString =
          ConfigurationManager.ConnectionStrings["M2MDemoDatabase"].ConnectionString;

        dbcon.Open();
        using (DbCommand dbcmd = dbcon.CreateCommand())
        {

        dbcmd.CommandText = ConfigurationManager.AppSettings["beginTxnCmd"];
        dbcmd.CommandText += string.Format(
          ConfigurationManager.AppSettings["deleteHostInfoCmd"], new Guid(id).ToString());
        dbcmd.CommandText += string.Format(
          ConfigurationManager.AppSettings["insertHostInfoCmd"], new Guid(id).ToString(), EscapeSqlText(hostInfo.HostName), utcNow);
        dbcmd.CommandText += ConfigurationManager.AppSettings["endTxnCmd"];

        dbcmd.ExecuteNonQuery();
        }

        dbcon.Close();
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("HostInfoService:" + ex.Message);
        throw;
      }
    }

    private static string EscapeSqlText(string value)
    {
      // Doubles single quotes, so it's becomes it''s; a null value passes through unchanged.
      return value == null ? null : value.Replace("'", "''");
    }
  }

  public class HostInfo
  {
    public string HostName { get; set; }
  }
}
