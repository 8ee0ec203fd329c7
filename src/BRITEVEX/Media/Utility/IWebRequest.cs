/*
 * Contract for a source that has a URL and reads asynchronously into caller-supplied buffers.
 */
using System;
using System.Threading.Tasks;

namespace BRITEVEX.Media.Utility
{
    public interface IWebRequest
    {
        Uri Url { get; }

        Task<int> ReadAsync(byte[] buffer, int offset, int length);
    }
}
