/*
 * Keeps the banner and report hosts in plain fields with no persistence. Each getter returns null
 * until its setter runs, and a later set overwrites the earlier value.
 */
namespace Yandex.Promolib
{
    public class InMemoryAdHostProvider : IAdHostProvider
    {
        private string _bannerHost;
        private string _reportHost;

        #region IAdHostProvider

        public string GetBannerHost()
        {
            return _bannerHost;
        }

        public void SetBannerHost(string host)
        {
            _bannerHost = host;
        }

        public string GetReportHost()
        {
            return _reportHost;
        }

        public void SetReportHost(string host)
        {
            _reportHost = host;
        }

        #endregion IAdHostProvider
    }
}
