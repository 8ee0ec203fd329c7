/*
 * Gives the installed package's name and product id, read from the package identity when the
 * provider is built.
 */
using Windows.ApplicationModel;
using Yandex.App.Information.Interfaces;

namespace Yandex.App.Information
{
    /// <summary>
    /// The manifest details of the installed app package.
    /// </summary>
    public class ManifestInformationProvider : IManifestInformationProvider
    {
        /// <summary>
        /// Built once per provider; Info returns this same object.
        /// </summary>
        private readonly ManifestInformation _info = new ManifestInformation
        {
            ApplicationName = Package.Current.Id.Name,
            ProductId = Package.Current.Id.ProductId
        };

        public ManifestInformation Info
        {
            get { return _info; }
        }
    }
}
