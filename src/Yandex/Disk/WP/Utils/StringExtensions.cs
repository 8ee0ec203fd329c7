/*
 * Extension method that hashes a string's UTF-8 bytes with MD5 and returns the digest as hex,
 * throwing if the digest length differs from the algorithm's declared hash length. An empty string
 * still yields a 32-character result.
 */
using System;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;

namespace Yandex.Disk.WP.Utils
{
    public static class StringExtensions
    {
        public static string GetMd5Hash(this string s)
        {
            var buffMsg = CryptographicBuffer.ConvertStringToBinary(s, BinaryStringEncoding.Utf8);
            var provider = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);

            string name = provider.AlgorithmName;
            var buffHash = provider.HashData(buffMsg);

            if (buffHash.Length != provider.HashLength)
                throw new Exception("There was an error creating the hash");

            return CryptographicBuffer.EncodeToHexString(buffHash);
        }
    }
}
