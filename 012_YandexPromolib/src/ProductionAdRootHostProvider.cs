using JetBrains.Annotations;

namespace Yandex.Promolib
{
    [UsedImplicitly]
    public class ProductionAdRootHostProvider : IAdRootHostProvider
    {
        #region IAdRootHostProvider
        
        /// <summary>
        /// This is the fixed root for fetching the campaign list; the banner and report hosts come
        /// from elsewhere.
        /// </summary>
        public string GetAdsHost()
        {
            return "http://banners.ads.example/campaigns";
        }

        #endregion IAdRootHostProvider
    }
}
