/*
 * Asynchronous contract for a remote party: sending or delivering a Recording.Sample, fetching
 * headers keyed by ulong ids, and pinging.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Tracking;

namespace Configuration.Loading
{
    internal interface IRemoteClient
    {
        Task Send(Recording.Sample events);

        Task Deliver(Recording.Sample events);

        Task<Dictionary<ulong, string>> GetHeaders();

        Task Ping();
    }
}
