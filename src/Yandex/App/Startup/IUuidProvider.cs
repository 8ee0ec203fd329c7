/*
 * Declares a UUID source whose value may be null, plus an OS enumeration.
 */
using JetBrains.Annotations;

namespace Yandex.App.Startup
{
    public interface IUuidProvider
    {
        [CanBeNull]
        string UUID { get; }
    }

    public enum OS
    {
        WindowsPhone,
        Windows
    }
}
