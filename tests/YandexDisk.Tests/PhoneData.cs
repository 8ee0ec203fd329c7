using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The app keeps its state in statics, as on the phone: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace YandexDisk.Tests
{
    static class PhoneData
    {
        /// <summary>A fresh data folder for the platform stand-in, for this test run.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("PHONE_DATA", Path.Combine(Path.GetTempPath(), "phone-tests-" + Guid.NewGuid().ToString("N")));
        }
    }
}
