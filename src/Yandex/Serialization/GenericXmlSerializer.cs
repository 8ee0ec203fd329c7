/*
 * Wraps an XmlSerializer for T, created with the instance and reused for every read and write.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Yandex.Serialization.Interfaces;

namespace Yandex.Serialization
{
    public class GenericXmlSerializer<T> : IGenericXmlSerializer<T>
    {
        private readonly XmlSerializer _serializer = new XmlSerializer(typeof(T));

        public T Deserialize(Stream stream, bool throwOnError)
        {
            try
            {
                return (T)_serializer.Deserialize(stream);
            }
            catch (InvalidOperationException)
            {
                // XmlSerializer reports malformed input as InvalidOperationException, so only that
                // is caught; other exceptions, such as stream errors, pass through whatever
                // throwOnError says.
                if (throwOnError) throw;
                return default(T);
            }
        }

        public void Serialize(Stream stream, T model)
        {
            _serializer.Serialize(stream, model);
        }
    }
}
