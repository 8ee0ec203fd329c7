/*
 * Status of one campaign: unsigned exposure count and the last user action.
 */
namespace Yandex.Promolib.Models
{
    public class CampaignStatus
    {
        public string CampaignId { get; set; }
        public uint ExposuresCount { get; set; }
        public UserAction LastAction { get; set; }
    }
}
