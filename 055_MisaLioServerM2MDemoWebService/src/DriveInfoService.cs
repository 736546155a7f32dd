/*
 * Exposes a per-call REST service that stores and returns a list of drive descriptions keyed by an
 * id in the URL. A GET returns whatever list was last posted, which is held in one static field
 * shared by all calls. A POST first replaces that field and then rewrites the database rows for
 * the id. The write joins configured SQL templates for begin, delete, one insert per drive and end
 * into one command text, which runs once. Errors are traced and rethrown.
 */
using System;
using System.Collections.Generic;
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
  public class DriveInfoService
  {
    [WebGet(UriTemplate = "{id}")]
    public DriveInfoCollection Get(string id)
    {
      // The id is ignored, so every caller gets the same list, whichever id posted it.
      return _driveInfos;
    }

    [WebInvoke(UriTemplate = "{id}", Method = "POST")]
    public void Update(string id, DriveInfoCollection driveInfos)
    {
      // The field is replaced before any database work, so it keeps the new list even if the id is
      // not a GUID or the write fails.
      _driveInfos = driveInfos;
      try
      {
        // If the MisaLio folder under CommonApplicationData cannot be made the working directory,
        // the parent of the request path is used instead.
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
          ConfigurationManager.AppSettings["deleteDriveInfoCmd"], new Guid(id).ToString());

        // idx numbers the drives in list order from zero, so a two-drive post writes rows with
        // indexes 0 and 1.
        int idx = 0;
        foreach (DriveInfo driveInfo in driveInfos)
        {
          dbcmd.CommandText += string.Format
            (ConfigurationManager.AppSettings["insertDriveInfoCmd"],
              new Guid(id).ToString(), idx++, EscapeSqlText(driveInfo.Letter), EscapeSqlText(driveInfo.Type),
              EscapeSqlText(driveInfo.Format), driveInfo.TotalSpace, driveInfo.AvailableSpace, utcNow,
              EscapeSqlText(driveInfo.VolumeLabel));
        }
        dbcmd.CommandText += ConfigurationManager.AppSettings["endTxnCmd"];

        dbcmd.ExecuteNonQuery();

        dbcon.Close();
        }
        }
      }
      catch (Exception ex)
      {
        Trace.WriteLine("DriveInfoService:" + ex.Message);
        throw;
      }
    }

    private static string EscapeSqlText(string value)
    {
      // Doubles single quotes, so it's becomes it''s; a null value stays null, and string.Format
      // renders it as empty.
      return value == null ? null : value.Replace("'", "''");
    }

    /// <summary>
    /// The field is static, so all per-call instances share it, and GET returns this entry until
    /// the first POST.
    /// </summary>
    private static DriveInfoCollection _driveInfos = new DriveInfoCollection
    {
      new DriveInfo 
      { Letter = "A:", Type = "Floppy", Format="FAT", TotalSpace = 368640, AvailableSpace = 124234, VolumeLabel = "DUMMY_DRIVE" }
    };
  }

  public class DriveInfo
  {
    public string Letter { get; set; }
    public string Type { get; set; }
    public string Format { get; set; }
    public string VolumeLabel { get; set; }
    public long TotalSpace { get; set; }
    public long AvailableSpace { get; set; }
  }

  public class DriveInfoCollection : List<DriveInfo> { }

}
