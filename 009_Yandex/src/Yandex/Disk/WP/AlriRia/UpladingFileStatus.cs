using System;
using Windows.Web.Http;

namespace Yandex.Disk.WP.AlriRia
{
  /// <summary>
  /// Pairs an HTTP status with an optional location returned by an upload request.
  /// </summary>
  public class UpladingFileStatus
  {
    public HttpStatusCode Status;
    public Uri Location;

    public UpladingFileStatus(Uri loc, HttpStatusCode status)
    {
      Location = loc;
      Status = status;
    }

    /// <summary>
    /// Location stays null when only a status is given.
    /// </summary>
    public UpladingFileStatus(HttpStatusCode status)
    {
      Status = status;
    }
  }
}
