using System.Collections.Generic;
using System.Linq;
using Yandex.Promolib.DTO;
using Yandex.Promolib.Models;

namespace Yandex.Promolib.Converters
{
    /// <summary>
    /// Конвертер рекламных кампаний.
    /// </summary>
    public class XmlCampaignConverter
    {
        /// <summary>
        /// Конвертирует модели рекламных кампаний из своего представления в модели рекламных кампаний приложения.
        /// </summary>
        /// <param name="campaigns">Рекламные кампании.</param>
        public IEnumerable<AdCampaign> Convert(campaign[] campaigns)
        {
            if (campaigns == null)
            {
                return Enumerable.Empty<AdCampaign>();
            }

            // The result is lazy: Select runs again on every enumeration and makes new AdCampaign
            // objects each time, so reference comparisons between enumerations fail.
            return campaigns.Select(item => new AdCampaign
            {
                Id = item.id,
                Priority = item.priority,
                MaxExposures = item.max_exposures
            });
        }
    }
}
