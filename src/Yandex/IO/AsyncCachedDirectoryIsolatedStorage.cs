/*
 * Resolves file names against the app's local folder and opens them as streams: reads go straight
 * to the file, while writes first make sure the parent directory exists. IPath carries the path
 * joining and parent lookup, so those go through an injected object. The injected dictionary
 * records directories already created, so later writes into the same folder skip
 * Directory.CreateDirectory. Both methods do their work synchronously and return an already
 * finished task.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

namespace Yandex.IO
{
    public interface IPath
    {
        string Combine(string path1, string path2);
        string GetDirectoryName(string path);
    }

    public class Path : IPath
    {
        public string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }

        public string GetDirectoryName(string path)
        {
            return System.IO.Path.GetDirectoryName(path);
        }
    }

    /// <summary>
    /// Files of the app's isolated storage, opened as streams.
    /// </summary>
    public interface IAsyncFileStorage
    {
        /// <summary>
        /// Null when there is no such file.
        /// </summary>
        Task<Stream> OpenReadAsync(string fileName);

        Task<Stream> OpenWriteAsync(string fileName);
    }

    /// <summary>
    /// Isolated storage (the app's local folder); directories known to exist are cached so each is
    /// created once.
    /// </summary>
    public class AsyncCachedDirectoryIsolatedStorage : IAsyncFileStorage
    {
        private readonly IPath _path;
        /// <summary>
        /// Keys are full directory paths; only a key's presence is read, never its value. The
        /// caller supplies the dictionary, and it is locked on itself.
        /// </summary>
        private readonly IDictionary<string, bool> _existingDirectories;

        public AsyncCachedDirectoryIsolatedStorage(IPath path, IDictionary<string, bool> existingDirectories)
        {
            _path = path;
            _existingDirectories = existingDirectories;
        }

        public Task<Stream> OpenReadAsync(string fileName)
        {
            var fullName = _path.Combine(ApplicationData.Current.LocalFolder.Path, fileName);
            // A missing file gives a null stream instead of an exception; the caller disposes any
            // stream returned.
            return Task.FromResult(File.Exists(fullName) ? (Stream)File.OpenRead(fullName) : null);
        }

        public Task<Stream> OpenWriteAsync(string fileName)
        {
            var fullName = _path.Combine(ApplicationData.Current.LocalFolder.Path, fileName);
            // A file name such as "a\b.xml" gives "<local folder>\a"; a bare name gives the local
            // folder itself.
            var directory = _path.GetDirectoryName(fullName);
            // Keeps the check and the record together for threads that share the dictionary.
            lock (_existingDirectories)
            {
                if (!_existingDirectories.ContainsKey(directory))
                {
                    Directory.CreateDirectory(directory);
                    // Entries are only ever added, never removed.
                    _existingDirectories[directory] = true;
                }
            }
            // File.Create truncates an existing file, so every write replaces the whole file.
            return Task.FromResult((Stream)File.Create(fullName));
        }
    }
}
