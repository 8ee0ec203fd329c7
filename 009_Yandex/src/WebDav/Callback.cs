using Yandex.Disk.WP.Portable.Types;

namespace WebDav
{
  /// <summary>
  /// Receives a NetResult when an operation completes.
  /// </summary>
  public delegate void Callback(NetResult nr);
}
