using System.IO;

namespace Configuration.Loading
{
    /// <summary>
    /// Write puts a T0 onto a stream, and Read takes one back from a stream.
    /// </summary>
    internal interface IStreamCodec<T0>
    {
        void Write(Stream stream, T0 value);

        [WireCodec]
        T0 Read(Stream stream);
    }
}
