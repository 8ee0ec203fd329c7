/*
 * Carries no data beyond the base Exception, so only its type tells it apart.
 */
using System;

namespace Yandex.Promolib.Exceptions
{
    public class AdsCampaignCompletedException : Exception
    {
    }
}
