#pragma warning disable 1591

using System;
using System.Linq.Expressions;
using Windows.Storage;

namespace SQLite
{
  /// <summary>
  /// Bit flags that can be combined; the protection values overlap in bits, e.g. 0x00300000 equals
  /// 0x00100000 | 0x00200000.
  /// </summary>
  [Flags]
  public enum SQLiteOpenFlags
  {
    ReadOnly = 0x00000001,
    ReadWrite = 0x00000002,
    Create = 0x00000004,
    NoMutex = 0x00008000,
    FullMutex = 0x00010000,
    SharedCache = 0x00020000,
    PrivateCache = 0x00040000,
    ProtectionComplete = 0x00100000,
    ProtectionCompleteUnlessOpen = 0x00200000,
    ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
    ProtectionNone = 0x00400000
  }

  [Flags]
  public enum CreateFlags
  {
    None = 0x00000000,
    ImplicitPK = 0x00000001,
    ImplicitIndex = 0x00000002,
    /// <summary>
    /// AllImplicit is ImplicitPK | ImplicitIndex, 1 | 2 = 3.
    /// </summary>
    AllImplicit = 0x00000003,
    AutoIncPK = 0x00000004

  }
}
