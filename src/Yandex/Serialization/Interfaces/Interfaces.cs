using System.IO;
using System.Threading.Tasks;

namespace Yandex.Serialization.Interfaces
{
    public interface IDeserializer<T>
    {
        /// <summary>
        /// Reads a model from the stream; on malformed data it throws only when asked to, else gives null.
        /// </summary>
        T Deserialize(Stream stream, bool throwOnError);
    }

    public interface IGenericXmlSerializer<T> : IDeserializer<T>
    {
        void Serialize(Stream stream, T model);
    }

    /// <summary>
    /// Hands out one model instance and saves it on request.
    /// </summary>
    public interface IAsyncRepositoryBase<T>
    {
        Task<T> GetModel();
        Task SaveModelAsync();
    }
}
