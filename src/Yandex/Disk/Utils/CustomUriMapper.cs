/*
 * Rewrites navigation URIs: with no access token, every URI goes to MainPage; with a token, URIs
 * containing "token" or "FileId" go to ImgViewer once WebDav data is initialized.
 */
using System;
using System.Linq;
using System.Windows.Navigation;
using Yandex.Disk.WP.Elements;

namespace Yandex.Disk.Utils
{
    public class CustomUriMapper : UriMapperBase
    {
        public override Uri MapUri(Uri uri)
        {
            var url = uri.ToString();

            if (AppData.access_token != "")
            {
                string tempUri;

                //only for disk photo view overridng
                if (url.Contains("token") || url.Contains("FileId"))
                {
                    if (!WebDav.WebDavData.CanWork)
                        WebDav.WebDavData.Init(AppData.access_token);

                    // Replace swaps every occurrence of "Disk" in the URI, not just the page name.
                    tempUri = url.Replace("Disk", "ImgViewer");
                    return new Uri(tempUri, UriKind.Relative);
                }

            }

            else
            {
                var tempUri = url.Replace("Disk", "MainPage");
                return new Uri(tempUri, UriKind.Relative);
            }

            // Signed-in navigation without those markers keeps its original URI.
            return uri;
        }

    }
}
