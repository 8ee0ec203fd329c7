using Yandex.Disk.WP.Portable.Types;

namespace WebDav
{
  /// <summary>
  /// Receives a NetResult when an operation completes.
  /// </summary>
  public delegate void Callback(NetResult nr);

  /// <summary>
  /// A file downloaded: lf is the local copy, null when the download failed.
  /// </summary>
  public delegate void DownCallback(NetResult nr, Yandex.Disk.WP.Models.Files.NetFile nf, Yandex.Disk.WP.Models.Files.LocalFile lf);

  /// <summary>
  /// A public link made: the result carries the link.
  /// </summary>
  public delegate void LinkCallback(NetResult nr, Yandex.Disk.WP.Models.Files.NetFile nf);

  /// <summary>
  /// A folder listed: its groups of items, and the hash of the reply (-1 when no listing came).
  /// </summary>
  public delegate void CallbackList(NetListResult nr, System.Collections.ObjectModel.ObservableCollection<Yandex.Disk.WP.Models.GroupedOC> list, int hash);

  /// <summary>
  /// A group download finished.
  /// </summary>
  public delegate void DownGCallback(NetResult nr, bool isFinished);
}
