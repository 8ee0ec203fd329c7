/*
 * Bit flags for access rights; All is 7, meaning Read, Write and Execute combined, so Admin (8) is
 * not part of it.
 */
using System;

namespace Configuration.Loading
{
    [Flags]
    public enum AccessMask
    {
        All = 7,
        Read = 1,
        Write = 2,
        Execute = 4,
        Admin = 8,
    }
}
