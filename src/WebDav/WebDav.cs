/*
 * Declares a callback signature pairing one network result with three lists of files.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Yandex.Disk.WP.Models.Files;

namespace WebDav
{
    /// <summary>
    /// Handlers get srcList, succFiles and succFolders as separate lists.
    /// </summary>
    public delegate void CallbackListLinks(Yandex.Disk.WP.Portable.Types.NetResult nr, List<Yandex.Disk.WP.Models.Files.NetFile> srcList, List<Yandex.Disk.WP.Models.Files.NetFile> succFiles, List<Yandex.Disk.WP.Models.Files.NetFile> succFolders);
}
