/*
 * Checks an API key string and starts the tracking library with its numeric value whenever a
 * different key is assigned.
 */
using System;

namespace Yandex.Metrica
{
    public class Bootstrapper
    {
        private string _apiKey;

        public string ApiKey
        {
            get { return _apiKey; }
            set
            {
                if (String.IsNullOrWhiteSpace(value))
                {
                    throw new InvalidOperationException(
                        Strings.ErrorMessages.StringAt22()
                    );
                }

                uint apiKey;
                // For example, "12345" passes as 12345, while "-1" or "abc" throw and leave the
                // stored key unchanged.
                if (!uint.TryParse(value, out apiKey))
                {
                    throw new FormatException(
                        Strings.ErrorMessages.StringAt23()
                    );
                }

                // The comparison is on the raw string, so "7" and "007" both trigger a start.
                if (_apiKey == value)
                {
                    return;
                }

                _apiKey = value;

                YandexMetrica.Start(apiKey);
            }
        }
    }
}
