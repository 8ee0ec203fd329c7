/*
 * Priority and MaxExposures are nullable, so absent values stay null.
 */
namespace Yandex.Promolib.Models
{
    public class AdCampaign
    {
        public string Id { get; set; }
        public int? Priority { get; set; }
        public int? MaxExposures { get; set; }
    }
}
