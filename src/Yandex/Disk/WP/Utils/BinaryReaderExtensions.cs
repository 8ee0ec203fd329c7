/*
 * Reads and writes integers as LEB128-style variable-length bytes, seven value bits per byte with
 * the high bit marking that another byte follows. It also reads strings prefixed with such a
 * length.
 */
using System;
using System.IO;
using System.Text;

namespace Yandex.Disk.WP.Utils
{
    /// <summary>
    /// Helper extensions for BinaryReader.
    /// http://en.wikipedia.org/wiki/LEB128
    ///</summary>
    public static class BinaryReaderExtensions
    {
        /// <summary>
        /// Encode an integer.
        /// </summary>
        public static void EncodeInt32(this BinaryWriter writer, int value)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (value < 0)
                throw new ArgumentOutOfRangeException("value", value, "value must be 0 or greater");

            // isMore forces one pass, so zero is written as the single byte 0x00 instead of
            // nothing.
            bool isMore = true;
            while (isMore || value > 0)
            {
                isMore = false;
                // Low seven bits first. For example, 300 gives 0x2C, then value becomes 2, so 0x80
                // is added and 0xAC is written, followed by 0x02.
                byte val = (byte)(value & 0x7F);
                value >>= 7;
                if (value > 0)
                    val = (byte)(val | 0x80);

                writer.Write(val);
            }
        }

        /// <summary>
        /// Decode an integer.
        /// </summary>
        public static Int32 DecodeInt32(this BinaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            bool isMore = true;
            Int32 result = 0;
            int shift = 0;
            while (isMore)
            {
                byte read = reader.ReadByte();
                isMore = (read & 0x80) != 0;
                // Each byte's seven bits land above those already read, so 0xAC 0x02 gives 0x2C |
                // (2 << 7) = 300.
                result |= ((read & 0x7F) << shift);
                shift += 7;
            }

            return result;
        }

        /// <summary>
        /// Decode a LEB128 encoded (signed) value.
        /// </summary>
        public static Int64 DecodeLeb128(this BinaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            bool isMore = true;
            Int64 result = 0;
            int shift = 0;
            while (isMore)
            {
                // The byte is held as Int64 so the shift is done in 64 bits and groups past bit 31
                // are kept.
                Int64 read = reader.ReadByte();
                isMore = (read & 0x80) != 0;
                result |= ((read & 0x7F) << shift);
                shift += 7;
            }

            return result;
        }

        public static string DecodeStringWithLeb128Lenght(this BinaryReader reader)
        {
            // A length of 3 followed by the bytes 'a' 'b' 'c' decodes to "abc". The length counts
            // UTF-8 bytes, not characters.
            int len = (int)reader.DecodeLeb128();
            byte[] stringbytes = reader.ReadBytes(len);
            return Encoding.UTF8.GetString(stringbytes, 0, len);
        }

    }
}
