/*
 * Keeps the device's last known position for callers to read. Turning IsEnabled on creates a
 * geolocator, waits for one initial fix, then listens for movement, and each update replaces the
 * cached coordinate. Turning it off unsubscribes and clears the cache, so LoadDetails returns null
 * until a new fix arrives.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Geolocation;
using Windows.Foundation;
using Tracking;
using Coordinate = Tracking.Recording.Coordinate;

namespace App.Lifecycle
{
    internal class LocationTracker : ILocationProvider
    {
		private Geolocator geolocator;
		private Coordinate lastPosition;
		private bool isEnabled;
		private const int DesiredAccuracy = 1000;
		private readonly TimeSpan maximumAge = TimeSpan.FromMinutes(30.0);
		private readonly TimeSpan timeout = TimeSpan.FromSeconds(30.0);
		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				// Only a real change starts or stops tracking, so setting the same value twice
				// never creates a second geolocator.
				if (value != isEnabled)
				{
					isEnabled = value;
					if (isEnabled)
					{
						Start();
					}
					else
					{
						Stop();
					}
				}
			}
		}
		
		private void Start()
		{
			geolocator = new Geolocator();
			geolocator.DesiredAccuracyInMeters = DesiredAccuracy;
			geolocator.MovementThreshold = 1000.0;
			// Blocks until the first position request finishes, so a fix can be cached before
			// change events are attached.
			Task.Run(RunUpdate).Wait();
			geolocator.PositionChanged += OnPositionChanged;
		}
		
		private async Task UpdateLastPositionAsync()
		{
			try
			{
				// Accepts a cached reading up to 30 minutes old and stops waiting after 30
				// seconds; if this fails, the empty catch leaves lastPosition unchanged.
				Geoposition geoposition = await geolocator.GetGeopositionAsync(maximumAge, timeout);
				Geocoordinate geocoordinate = geoposition.Coordinate;
				lastPosition = new Coordinate(geocoordinate);
			}
			catch
			{
			}
		}

		private void Stop()
		{
			if (geolocator != null)
			{
				geolocator.PositionChanged -= OnPositionChanged;
			}
			geolocator = null;
			lastPosition = null;
		}
		
		public async Task<Coordinate> LoadDetails()
		{
			return lastPosition;
		}
		
		private Task RunUpdate()
		{
			return UpdateLastPositionAsync();
		}
		
		private void OnPositionChanged(Geolocator sender, PositionChangedEventArgs positionChanged)
		{
			Geocoordinate coordinate = positionChanged.Position.Coordinate;
			lastPosition = new Coordinate(coordinate);
		}
	}
}
