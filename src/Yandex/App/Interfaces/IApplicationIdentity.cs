/*
 * Contract for the platform, version and user-agent name of the running application.
 */
using System;

namespace Yandex.App.Interfaces
{
    public interface IApplicationIdentity
    {
        string Platform { get; }
        Version ApplicationVersion { get; }
        string UserAgentApplicationName { get; }
    }
}
