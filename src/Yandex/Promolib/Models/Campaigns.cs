/*
 * Holds the stored campaign statuses; the constructor gives every new instance an empty list.
 */
using System.Collections.Generic;
using JetBrains.Annotations;

namespace Yandex.Promolib.Models
{
    public class Campaigns
    {
        public Campaigns()
        {
            Statuses = new List<CampaignStatus>();
        }

        [NotNull]
        public List<CampaignStatus> Statuses { get; set; }
    }
}
