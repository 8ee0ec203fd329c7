/*
 * Flag values for channels; Primary and Fallback share the value 1, and Tertiary (3) equals
 * Primary and Secondary combined.
 */
using System;

namespace Configuration.Loading
{
    [Flags]
    public enum ChannelMode
    {
        Primary = 1,
        Fallback = 1,
        Secondary = 2,
        Tertiary = 3,
    }
}
