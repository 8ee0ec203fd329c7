using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Yandex.WebUtils
{
    public static class QueryStringUtil
    {
        /// <summary>
        /// "prefix k1=v1&amp;k2=v2" in the dictionary's order, values escaped and written in the invariant
        /// culture; null values are left out, and no pair gives "".
        /// </summary>
        public static string ToQueryString(Dictionary<string, object> parameters, string prefix)
        {
            var query = string.Join("&", parameters.Where(p => p.Value != null)
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
            return query.Length == 0 ? query : prefix + query;
        }
    }
}
