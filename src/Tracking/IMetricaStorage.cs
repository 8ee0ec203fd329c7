/*
 * Declares three contracts. One is a cancellable job runner whose batch call takes samples and a
 * ulong-to-string id map and yields an AppConfig. Another provides an endpoint URI marked NotNull.
 * The third is a location provider that can be switched on and off and loads coordinates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Configuration.Loading;
using JetBrains.Annotations;

namespace Tracking
{

    internal interface IJobRunner
    {
        Task<global::B.JobResult> RunJob(CancellationToken ct);

        Task<AppConfig> RunBatch(List<Recording.Sample> reportEvents, Dictionary<ulong, string> userProfileIds, CancellationToken ct);
    }

    internal interface IEndpointProvider
    {
        [NotNull]
        Uri GetEndpoint();
    }

    internal interface ILocationProvider
    {
        bool IsEnabled { get; set; }

        Task<Recording.Coordinate> LoadDetails();
    }
}
