using System;
using System.IO;
using System.Text;

namespace Configuration.Loading
{
    /// <summary>
    /// Wire types of a field key's low three bits.
    /// </summary>
    internal enum WireType
    {
        Varint = 0,
        Fixed64 = 1,
        LengthDelimited = 2,
        StartGroup = 3,
        EndGroup = 4,
        Fixed32 = 5,
    }

    /// <summary>
    /// A decoded field key: the field number (0 is not a valid one) and the wire type.
    /// </summary>
    internal struct WireField
    {
        private readonly uint key;

        public WireField(uint key)
        {
            this.key = key;
        }

        public uint FieldNumber()
        {
            return key >> 3;
        }

        public WireType Type()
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
        public static WireField ReadKey(byte firstKeyByte, Stream stream)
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
        public static void SkipField(Stream stream, WireField field)
        {
            switch (field.Type())
            {
                case WireType.Varint:
                    ReadUInt64(stream);
                    return;
                case WireType.Fixed64:
                    Skip(stream, 8);
                    return;
                case WireType.LengthDelimited:
                    Skip(stream, ReadUInt32(stream));
                    return;
                case WireType.Fixed32:
                    Skip(stream, 4);
                    return;
                default:
                    throw new InvalidDataException(field.Type().ToString());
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

        public static uint ReadUInt32(Stream stream)
        {
            return (uint)ReadUInt64(stream);
        }

        public static ulong ReadUInt64(Stream stream)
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

        public static int ReadInt32(Stream stream)
        {
            return (int)ReadUInt64(stream);
        }

        public static bool ReadBool(Stream stream)
        {
            return ReadUInt64(stream) != 0;
        }

        public static string ReadString(Stream stream)
        {
            byte[] bytes = new byte[ReadUInt32(stream)];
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

        public static void WriteUInt64(Stream stream, ulong value)
        {
            while (value > 0x7F)
            {
                stream.WriteByte((byte)(value | 0x80));
                value >>= 7;
            }
            stream.WriteByte((byte)value);
        }

        public static void WriteUInt32(Stream stream, uint value)
        {
            WriteUInt64(stream, (ulong)value);
        }

        public static void WriteBytes(Stream stream, byte[] bytes)
        {
            WriteUInt32(stream, (uint)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void WriteBool(Stream stream, bool value)
        {
            WriteUInt32(stream, value ? 1U : 0U);
        }

        /// <summary>
        /// A negative value is sign-extended, so it takes ten bytes; ReadInt32 reads it back.
        /// </summary>
        public static void WriteInt32(Stream stream, int value)
        {
            WriteUInt64(stream, (ulong)(long)value);
        }
    }
}
