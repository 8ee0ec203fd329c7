/*
 * Contract that reads a stream and returns a B.PayloadResult.
 */
using System.IO;

namespace Configuration.Loading
{
    internal interface IPayloadReader
    {
        global::B.PayloadResult Read(Stream p);
    }
}
