/*
 * Caches one load task per repository. The first GetModel starts reading the file, and every later
 * call gets that same task, so all callers share one model instance. SaveModelAsync writes that
 * instance back over the file, so changes to the model are stored only when it is saved.
 */
using System.IO;
using System.Threading.Tasks;
using Yandex.IO;
using Yandex.Serialization.Interfaces;

namespace Yandex.Serialization
{
    /// <summary>
    /// Keeps one model in a file named after its type; a missing or unreadable file gives a new model.
    /// </summary>
    public class AsyncRepositoryBase<T> : IAsyncRepositoryBase<T> where T : new()
    {
        private readonly IAsyncFileStorage _storage;
        private readonly IGenericXmlSerializer<T> _serializer;
        /// <summary>
        /// This is the type's name without its namespace, so two types with the same name use the
        /// same file.
        /// </summary>
        private readonly string _fileName = typeof(T).Name;
        private readonly object _lock = new object();
        private Task<T> _model;

        public AsyncRepositoryBase(IAsyncFileStorage storage, IGenericXmlSerializer<T> serializer)
        {
            _storage = storage;
            _serializer = serializer;
        }

        public Task<T> GetModel()
        {
            lock (_lock)
            {
                // The lock makes the check and the assignment one step, so concurrent first calls
                // start a single load; a task that failed stays cached.
                return _model ?? (_model = LoadModelAsync());
            }
        }

        private async Task<T> LoadModelAsync()
        {
            using (Stream stream = await _storage.OpenReadAsync(_fileName))
            {
                // Passing false turns malformed XML into default(T) instead of an exception.
                T model = stream == null ? default(T) : _serializer.Deserialize(stream, false);
                // A missing file, malformed XML and a file holding a null model all end here with
                // a new T.
                return model == null ? new T() : model;
            }
        }

        public async Task SaveModelAsync()
        {
            // Saving before any load first loads the model, or creates it.
            T model = await GetModel();
            using (Stream stream = await _storage.OpenWriteAsync(_fileName))
            {
                _serializer.Serialize(stream, model);
            }
        }
    }
}
