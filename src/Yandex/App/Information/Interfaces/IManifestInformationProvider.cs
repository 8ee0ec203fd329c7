/*
 * Contract exposing manifest details through Info, which is declared never null.
 */
using JetBrains.Annotations;

namespace Yandex.App.Information.Interfaces
{
    public interface IManifestInformationProvider
    {
        [NotNull]
        ManifestInformation Info { get; }
    }
}
