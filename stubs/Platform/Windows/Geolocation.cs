// Stand-in for WinRT Windows.Devices.Geolocation: this machine has no GPS. A fix is read from the file
// "position" of the phone's data folder ("latitude longitude accuracy", invariant culture) when the host
// gives one; without it, no position is available, as on a phone with location turned off.
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.Geolocation
{
    public sealed class Geolocator
    {
        public uint? DesiredAccuracyInMeters { get; set; }
        public double MovementThreshold { get; set; }

        /// <summary>Raised when a fix moves by more than MovementThreshold; this machine never moves.</summary>
        public event TypedEventHandler<Geolocator, PositionChangedEventArgs> PositionChanged;

        public Task<Geoposition> GetGeopositionAsync(TimeSpan maximumAge, TimeSpan timeout)
        {
            var file = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "..", "position");
            if (!File.Exists(file))
                throw new UnauthorizedAccessException("Location is not available");
            var f = File.ReadAllText(file).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return Task.FromResult(new Geoposition(new Geocoordinate
            {
                Latitude = double.Parse(f[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(f[1], CultureInfo.InvariantCulture),
                Accuracy = double.Parse(f[2], CultureInfo.InvariantCulture),
                Timestamp = File.GetLastWriteTime(file)
            }));
        }
    }

    public sealed class Geoposition
    {
        internal Geoposition(Geocoordinate coordinate)
        {
            Coordinate = coordinate;
        }

        public Geocoordinate Coordinate { get; private set; }
    }

    public sealed class Geocoordinate
    {
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }
        public double Accuracy { get; internal set; }
        public double? Altitude { get; internal set; }
        public double? Heading { get; internal set; }
        public double? Speed { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
    }

    public sealed class PositionChangedEventArgs
    {
        public Geoposition Position { get; internal set; }
    }
}
