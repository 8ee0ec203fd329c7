/*
 * Holds one UUID string in memory: SetUuid stores it and the UUID property reads it back. The
 * value is null until it is first set.
 */
using Yandex.App.Startup;

namespace Yandex.Promolib
{
    public class PromoUuidRepository : IUuidRepository, IUuidProvider
    {
        private string _uuid;

        #region IUuidProvider

        public string UUID
        {
            get { return _uuid; }
        }

        #endregion IUuidProvider

        #region IUuidRepository

        public void SetUuid(string uuid)
        {
            _uuid = uuid;
        }

        #endregion IUuidRepository
    }
}
