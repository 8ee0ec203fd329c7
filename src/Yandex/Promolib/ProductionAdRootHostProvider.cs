using JetBrains.Annotations;
using Windows.Storage;

namespace Yandex.Promolib
{
    [UsedImplicitly]
    public class ProductionAdRootHostProvider : IAdRootHostProvider
    {
        #region IAdRootHostProvider
        
        /// <summary>
        /// This is the root for fetching the campaign list (the "AdsHost" setting, else the fixed one);
        /// the banner and report hosts come from elsewhere.
        /// </summary>
        public string GetAdsHost()
        {
            return ApplicationData.Current.LocalSettings.Values["AdsHost"] as string ?? "http://banners.ads.example/campaigns";
        }

        #endregion IAdRootHostProvider
    }
}
