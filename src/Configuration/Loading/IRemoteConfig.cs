/*
 * Asynchronous contract for reading an AppConfig and saving one; the config passed to SaveConfig
 * must be non-null.
 */
using JetBrains.Annotations;

namespace Configuration.Loading
{
    internal interface IRemoteConfig
    {
        System.Threading.Tasks.Task<AppConfig> GetConfig();

        System.Threading.Tasks.Task SaveConfig([NotNull]AppConfig config);
    }
}
