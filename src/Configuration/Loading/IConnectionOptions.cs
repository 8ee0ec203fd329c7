/*
 * Groups settable connection settings, from timeout and retry count to endpoint URI and protocol
 * version, as a contract with no behaviour of its own; the policy setting uses the nested
 * AppConfig.PolicyKind type.
 */
using System;

namespace Configuration.Loading
{
	internal interface IConnectionOptions
	{
		uint Priority { get; set; }

		System.TimeSpan Timeout { get; set; }

		uint Retries { get; set; }

		bool IsSecure { get; set; }

		System.Uri Endpoint { get; set; }

		System.Version ProtocolVersion { get; set; }

		bool IsCompressed { get; set; }

		bool IsVerbose { get; set; }

		bool IsCached { get; set; }

		AppConfig.PolicyKind Policy { get; set; }
	}
}
