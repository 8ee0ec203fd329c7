/*
 * Enumerates three named screen resolutions as constants.
 */
using System.Runtime.CompilerServices;

namespace Yandex.Disk
{
    public enum Resolutions
    {
        WVGA,
        WXGA,
        HD720p
    }
}
