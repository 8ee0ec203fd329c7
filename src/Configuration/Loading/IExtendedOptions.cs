/*
 * Extends the connection options with event-style operations: subscribing an annotation, applying
 * or configuring a named event, registering a string-pair callback, and reset, restore, start and
 * stop calls. Subscribe's annotation is marked NotNull, and Apply's value may be left out,
 * defaulting to null.
 */
using Tracking;
using JetBrains.Annotations;

namespace Configuration.Loading
{
    internal interface IExtendedOptions : IConnectionOptions
    {
        void Subscribe([NotNull] Recording.Sample.Annotation value);

        void Apply(string eventName, string eventValue = null);

        void Configure(string eventName, System.Collections.IDictionary eventParameters);

        void Reset();

        void Restore();

        void Start();

        void Stop();

        void Notify(System.Action<string, string> value);
    }
}
