/*
 * Asynchronous contract for resolving a main URI, a fallback URI and a URI for a given device id,
 * and for getting the base address as a string.
 */
using System;
using System.Threading.Tasks;

namespace Tracking
{
    internal interface IUriResolver
    {
        System.Threading.Tasks.Task<System.Uri> ResolveUri();

        System.Threading.Tasks.Task<System.Uri> ResolveFallbackUri();

        System.Threading.Tasks.Task<System.Uri> ResolveUriFor(string deviceId);

        System.Threading.Tasks.Task<string> GetBaseAddress();
    }
}
