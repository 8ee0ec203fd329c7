/*
 * Generic contract that writes a value to a stream and reads one back; Read may return null.
 */
using System.IO;
using JetBrains.Annotations;

namespace Configuration.Loading
{
    internal interface IStreamCodec<T>
    {
        void Write(Stream stream, T value);

        [CanBeNull]
        T Read(Stream stream);
    }
}
