/*
 * Plain settable holder for the application name, image URI and product id.
 */
namespace Yandex.App.Information
{
    public class ManifestInformation
    {
        public string ApplicationName { get; set; }
        public string ImageUri { get; set; }
        public string ProductId { get; set; }
    }
}
