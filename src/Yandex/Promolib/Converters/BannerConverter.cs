/*
 * Turns a deserialized banner into a Banner model tied to its campaign. It returns null when the
 * type is unrecognized, when an image banner has no image, or when href is not an absolute URI.
 * The display timeout is capped at one hour.
 */
using System;
using Yandex.Promolib.Models;

namespace Yandex.Promolib.Converters
{
    /// <summary>
    /// Конвертер баннера.
    /// </summary>
    public class BannerConverter
    {
        /// <summary>
        /// Serves as both the cap on the timeout and the fallback for it: 3600 seconds.
        /// </summary>
        private readonly TimeSpan _maxTimeout = TimeSpan.FromHours(1.0);

        /// <summary>
        /// Конвертирует баннер из XML в баннер.
        /// </summary>
        public Banner Convert(DTO.banner bannerResult, AdCampaign campaign)
        {
            var bannerType = GetBannerType(bannerResult);
            switch (bannerType)
            {
                case BannerType.Unknown:
                    return null;
                case BannerType.Image:
                    // Only image banners need an image path; a text banner passes with no image at
                    // all.
                    if (string.IsNullOrWhiteSpace(bannerResult.image))
                    {
                        return null;
                    }
                    break;
            }

            Uri uri;
            if (!Uri.TryCreate(bannerResult.href, UriKind.Absolute, out uri))
            {
                return null;
            }

            TimeSpan timeout;
            // For example, 7200 seconds becomes one hour, 90 stays 90 seconds, and 0 or -5 falls
            // back to one hour.
            if (bannerResult.timeout > _maxTimeout.TotalSeconds)
            {
                timeout = _maxTimeout;
            }
            else if (bannerResult.timeout > 0)
            {
                timeout = new TimeSpan(0, 0, bannerResult.timeout);
            }
            else
            {
                timeout = _maxTimeout;
            }

            return new Banner
            {
                Type = bannerType,
                Timeout = timeout,
                IconUrl = bannerResult.icon,
                ImageUrl = bannerResult.image,
                Text = bannerResult.text,
                Title = bannerResult.title,
                Uri = uri,
                Campaign = campaign
            };
        }

        private static BannerType GetBannerType(DTO.banner bannerResult)
        {
            // Matching is exact and case-sensitive, so "Text" or a null type gives Unknown.
            switch (bannerResult.type)
            {
                case "text":
                    return BannerType.Text;
                case "image":
                    return BannerType.Image;
                default:
                    return BannerType.Unknown;
            }
        }
    }
}
