// Stand-in for System.Runtime.InteropServices.WindowsRuntime (WindowsRuntimeBufferExtensions): WinRT
// buffers over byte arrays.
using System.IO;
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new global::Windows.Storage.Streams.Buffer(source);
        }

        public static IBuffer AsBuffer(this byte[] source, int offset, int length)
        {
            // This overload copies the range; the library's overload wraps the array in place and
            // shares later writes.
            var data = new byte[length];
            Array.Copy(source, offset, data, 0, length);
            return new global::Windows.Storage.Streams.Buffer(data);
        }

        public static byte[] ToArray(this IBuffer source)
        {
            var data = new byte[source.Length];
            Array.Copy(((global::Windows.Storage.Streams.Buffer)source).Data, data, data.Length);
            return data;
        }

        public static Stream AsStream(this IBuffer source)
        {
            return new MemoryStream(((global::Windows.Storage.Streams.Buffer)source).Data, 0, (int)source.Length, false);
        }
    }
}
