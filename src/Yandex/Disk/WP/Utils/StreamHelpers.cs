/*
 * Computes hexadecimal MD5 and SHA-256 digests of local files and streams, and copies a stream
 * into a newly created local file. The StorageFile overloads and the SHA-256 path overload go
 * through GetHash, which reads the file in 4096-byte chunks into a WinRT incremental hash. The
 * stream MD5 overload rewinds the stream and hashes it in one call, and the path-based MD5
 * overload opens the file through LocalStorage and hands that stream to it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Storage;

namespace Yandex.Disk.WP.Utils
{
    public static class StreamHelpers
    {
        public static async Task<string> GetMD5(StorageFile file)
        {
            return await GetHash(file, HashAlgorithmNames.Md5);
        }
        public static string GetMD5(Stream stream)
        {
            // Rewinds first so a stream that was already read or written still hashes from its
            // start; the stream must be seekable.
            stream.Position = 0;
            var md5 = new MD5CryptoServiceProvider();
            md5.ComputeHash(stream);
            // Hash bytes become dash-separated hex such as "0A-1B", then the dashes are removed
            // and the letters lowered to "0a1b".
            return BitConverter.ToString(md5.Hash).Replace("-", "").ToLower();
        }

        public static async Task<string> GetMD5(string fullPath)
        {
            using (var stream = await LocalStorage.OpenReadStream(fullPath))
                return GetMD5(stream);
        }
        public static async Task<string> GetSHA256(StorageFile file)
        {
            return await GetHash(file, HashAlgorithmNames.Sha256);
        }
        public static async Task<string> GetSHA256(string fullPath)
        {
            var file = await StorageFile.GetFileFromPathAsync(fullPath);
            return await GetHash(file, HashAlgorithmNames.Sha256);
        }

        public static async Task<string> GetHash(StorageFile file, string alg)
        {
            var provider = HashAlgorithmProvider.OpenAlgorithm(alg);

            CryptographicHash hash = provider.CreateHash();

            using (var stream = await file.OpenStreamForReadAsync())
            {
                
                stream.Position = 0; 
                byte[] nextPartOfTheStream = new byte[4096];
                int count;
                while (0 < (count = stream.Read(nextPartOfTheStream, 0, 4096)))
                {
                    hash.Append(nextPartOfTheStream.AsBuffer(0, count));
                }
            }
            // GetValueAndReset returns the digest over every chunk appended above.
            return CryptographicBuffer.EncodeToHexString(hash.GetValueAndReset());
        }
        public static async Task SaveFromStream(System.IO.Stream fromStream, string pathTo)
        {
            using (var toStream = await LocalStorage.OpenWriteStreamAndCreate(pathTo))
            {
                await fromStream.CopyToAsync(toStream);
            }
        }
    }
}
