/*
 * Persists values of T as files in the app's local storage folder, using the injected codec to
 * turn streams into values and back. Every operation swallows its own failures. Remove and Put
 * complete silently, and Get returns default(T) when the file is missing, unreadable or fails to
 * decode. A caller therefore cannot tell a missing entry from a stored default value, nor learn
 * whether a write took effect.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;
using Configuration.Loading;
using Strings;
using JetBrains.Annotations;

namespace Tracking
{
    internal class FileStore<T> : IConfigStorage<T>
    {
        private readonly IStreamCodec<T> serializer;

        public FileStore([NotNull] IStreamCodec<T> serializer)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException(ErrorMessages.StringAt54());
            }
            this.serializer = serializer;
        }

        public async Task Remove(string path)
        {
            try
            {
                var file = await ApplicationData.Current.LocalFolder.GetFileAsync(path);
                if (file != null)
                {
                    await file.DeleteAsync();
                }
            }
            catch
            {
            }
        }

        public async Task Put(string path, T value)
        {
            try
            {
                var folder = ApplicationData.Current.LocalFolder;
                // ReplaceExisting discards any earlier content at the path before the codec
                // writes, and disposing the stream closes the file.
                using (var stream = await folder.OpenStreamForWriteAsync(path, CreationCollisionOption.ReplaceExisting))
                {
                    serializer.Write(stream, value);
                }
            }
            catch
            {
            }
        }

        public async Task<T> Get(string path)
        {
            try
            {
                var folder = ApplicationData.Current.LocalFolder;
                using (var stream = await folder.OpenStreamForReadAsync(path))
                {
                    return serializer.Read(stream);
                }
            }
            catch
            {
                return default(T);
            }
        }
    }
}
