// Stand-in for WinRT Windows.Security.Cryptography: hashing and buffers over System.Security.Cryptography.
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding
    {
        Utf8,
        Utf16LE,
        Utf16BE
    }

    public static class CryptographicBuffer
    {
        public static IBuffer ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            var e = encoding == BinaryStringEncoding.Utf8 ? Encoding.UTF8 : encoding == BinaryStringEncoding.Utf16LE ? Encoding.Unicode : Encoding.BigEndianUnicode;
            return e.GetBytes(value).AsBuffer();
        }

        /// <summary>Lowercase hex, two digits a byte.</summary>
        public static string EncodeToHexString(IBuffer buffer)
        {
            return Convert.ToHexString(buffer.ToArray()).ToLowerInvariant();
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Md5 { get { return "MD5"; } }
        public static string Sha256 { get { return "SHA256"; } }
    }

    public sealed class HashAlgorithmProvider
    {
        readonly string _name;

        HashAlgorithmProvider(string name)
        {
            _name = name;
        }

        public static HashAlgorithmProvider OpenAlgorithm(string algorithm)
        {
            // Any name is accepted. Every name other than "MD5" hashes as SHA-256, with a
            // HashLength of 32. Windows rejects algorithm names it does not know.
            return new HashAlgorithmProvider(algorithm);
        }

        public string AlgorithmName { get { return _name; } }

        public uint HashLength { get { return _name == "MD5" ? 16U : 32U; } }

        internal IncrementalHash Create()
        {
            return IncrementalHash.CreateHash(_name == "MD5" ? HashAlgorithmName.MD5 : HashAlgorithmName.SHA256);
        }

        public IBuffer HashData(IBuffer data)
        {
            using (var hash = Create())
            {
                hash.AppendData(data.ToArray());
                return hash.GetHashAndReset().AsBuffer();
            }
        }

        public CryptographicHash CreateHash()
        {
            return new CryptographicHash(Create());
        }
    }

    public sealed class CryptographicHash
    {
        readonly IncrementalHash _hash;

        internal CryptographicHash(IncrementalHash hash)
        {
            _hash = hash;
        }

        public void Append(IBuffer data)
        {
            _hash.AppendData(data.ToArray());
        }

        public IBuffer GetValueAndReset()
        {
            return _hash.GetHashAndReset().AsBuffer();
        }
    }
}
