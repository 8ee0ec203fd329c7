/*
 * Supplies the service address by parsing a stored string into a new Uri on every call.
 */
using System;
using Strings;
using Tracking;

namespace App.Lifecycle
{
    internal class ConfigEndpoint : IEndpointProvider
    {
		public Uri GetEndpoint()
		{
			return new Uri(ErrorMessages.StringAt57());
		}
	}
}
