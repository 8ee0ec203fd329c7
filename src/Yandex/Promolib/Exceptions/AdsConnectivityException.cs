/*
 * Carries no message; the ad client throws it for failed HTTP responses other than a banner 404.
 */
using System;

namespace Yandex.Promolib.Exceptions
{
    public class AdsConnectivityException : Exception
    {
        public AdsConnectivityException()
        {
        }
    }
}
