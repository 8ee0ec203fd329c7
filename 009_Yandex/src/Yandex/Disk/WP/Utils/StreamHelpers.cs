using System;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage;
using Yandex.Disk.WP.Portable.Utils;
using Yandex.Disk.WP.Storage;
using Stream = System.IO.Stream;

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
			// Rewinds first, so the stream must be seekable and the result never depends on an
			// earlier read position.
			stream.Position = 0;
			var md5 = new MD5CryptoServiceProvider();
			md5.ComputeHash(stream);
			// Produces lowercase hex without separators, e.g. bytes 0A 1B become "0a1b".
			var hash = BitConverter.ToString(md5.Hash).Replace("-", "").ToLower();
			return hash;
		}

		public static async Task<string> GetMD5(string fullPath)
		{
		    using (var stream = await LocalStorage.OpenReadStream(fullPath))
		    {
                return GetMD5(stream);		        
		    }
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
            HashAlgorithmProvider objAlgProv = HashAlgorithmProvider.OpenAlgorithm(alg);

            CryptographicHash objHash = objAlgProv.CreateHash();

            using (Stream stream = await file.OpenStreamForReadAsync())
            {
                // Rewinds so the hash covers the whole file, not just what remains after the
                // current position.
                stream.Position = 0;

                byte[] buffer = new byte[4096];
                int bytesRead = 0;

                // Reads 4096-byte chunks so a large file is never held in memory at once; an empty
                // file yields the hash of zero bytes.
                while ((bytesRead = stream.Read(buffer, 0, 4096)) > 0)
                {
                    // Only the first bytesRead bytes are appended, so the stale tail of the buffer
                    // after a short final read is never hashed.
                    objHash.Append(buffer.AsBuffer(0, bytesRead));
                }
            }

            // GetValueAndReset also clears the hash object, though it is not reused here.
            return CryptographicBuffer.EncodeToHexString(objHash.GetValueAndReset());
        }

        public static async Task SaveFromStream(Stream fromStream, string pathTo)
	    {
            using (Stream fromFile = await LocalStorage.OpenWriteStreamAndCreate(pathTo))
            {
                // Copies from the stream's current position, not from the start.
                await fromStream.CopyToAsync(fromFile);
            }

	    }
	}
}
