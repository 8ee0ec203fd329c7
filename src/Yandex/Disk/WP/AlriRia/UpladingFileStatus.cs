/*
 * Holds a Windows HTTP status code together with an optional location URI as one mutable result
 * value.
 */
using System;
using Windows.Web.Http;

namespace Yandex.Disk.WP.AlriRia
{
    public class UpladingFileStatus
    {
        public Uri Location;
        public HttpStatusCode Status;

        public UpladingFileStatus(Uri loc, HttpStatusCode status)
        {
            this.Location = loc;
            this.Status = status;
        }

        /// <summary>
        /// Leaves Location null, so callers must check it before use.
        /// </summary>
        public UpladingFileStatus(HttpStatusCode status)
        {
            this.Status = status;
        }
    }
}
