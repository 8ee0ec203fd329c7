/*
 * Fixed identity that returns constants: platform "winrt", version 1.0 and a placeholder
 * application name.
 */
using System;
using Yandex.App.Interfaces;

namespace Yandex.App
{
    public class DummyApplicationIdentity : IApplicationIdentity
    {
        public string Platform { get { return "winrt"; } }
        public Version ApplicationVersion { get { return new Version(1,0); } }
        public string UserAgentApplicationName { get { return "Dummy.Application.Name"; } }
    }
}
