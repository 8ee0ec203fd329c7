using System;
using System.IO;
using System.Text;

namespace Configuration.Loading
{
    /// <summary>
    /// Wire types of a field key's low three bits: A varint, a fixed 8 bytes, B length-prefixed,
    /// b and C group start and end, c fixed 4 bytes.
    /// </summary>
    internal enum WireType
    {
        A = 0,
        a = 1,
        B = 2,
        b = 3,
        C = 4,
        c = 5,
    }

    /// <summary>
    /// A decoded field key: A() is the field number (0 is not a valid one), a() the wire type.
    /// </summary>
    internal struct WireField
    {
        private readonly uint key;

        public WireField(uint key)
        {
            this.key = key;
        }

        public uint A()
        {
            return key >> 3;
        }

        public WireType a()
        {
            return (WireType)(key & 7);
        }
    }

    /// <summary>
    /// Varints (7 bits a byte, low group first, high bit set on all but the last byte),
    /// length-prefixed UTF-8 strings and bytes, and skipping of unknown fields.
    /// </summary>
    internal static class WireCodec
    {
        /// <summary>
        /// Reads the rest of a key whose first byte was already read.
        /// </summary>
        public static WireField A(byte firstKeyByte, Stream stream)
        {
            ulong key = firstKeyByte & 0x7FUL;
            int shift = 7;
            int b = firstKeyByte;
            while ((b & 0x80) != 0)
            {
                b = ReadByte(stream);
                key |= (ulong)(b & 0x7F) << shift;
                shift += 7;
            }
            return new WireField((uint)key);
        }

        /// <summary>
        /// Skips the value of a field by its wire type.
        /// </summary>
        public static void a(Stream stream, WireField field)
        {
            switch (field.a())
            {
                case WireType.A:
                    f(stream);
                    return;
                case WireType.a:
                    Skip(stream, 8);
                    return;
                case WireType.B:
                    Skip(stream, E(stream));
                    return;
                case WireType.c:
                    Skip(stream, 4);
                    return;
                default:
                    throw new InvalidDataException(field.a().ToString());
            }
        }

        private static void Skip(Stream stream, long count)
        {
            for (long i = 0; i < count; i++)
            {
                ReadByte(stream);
            }
        }

        private static int ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            if (b == -1)
                throw new EndOfStreamException();
            return b;
        }

        public static uint E(Stream stream)
        {
            return (uint)f(stream);
        }

        public static ulong f(Stream stream)
        {
            ulong value = 0;
            for (int shift = 0; shift < 64; shift += 7)
            {
                int b = ReadByte(stream);
                value |= (ulong)(b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return value;
            }
            throw new InvalidDataException();
        }

        public static int d(Stream stream)
        {
            return (int)f(stream);
        }

        public static bool G(Stream stream)
        {
            return f(stream) != 0;
        }

        public static string A(Stream stream)
        {
            byte[] bytes = new byte[E(stream)];
            int read = 0;
            while (read < bytes.Length)
            {
                int n = stream.Read(bytes, read, bytes.Length - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return Encoding.UTF8.GetString(bytes);
        }

        public static void A(Stream stream, ulong value)
        {
            while (value > 0x7F)
            {
                stream.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            stream.WriteByte((byte)value);
        }

        public static void A(Stream stream, uint value)
        {
            A(stream, (ulong)value);
        }

        public static void A(Stream stream, byte[] bytes)
        {
            A(stream, (uint)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void A(Stream stream, bool value)
        {
            A(stream, value ? 1U : 0U);
        }

        /// <summary>
        /// A negative value is sign-extended, so it takes ten bytes; d reads it back.
        /// </summary>
        public static void a(Stream stream, int value)
        {
            A(stream, (ulong)(long)value);
        }
    }
}
