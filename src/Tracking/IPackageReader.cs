/*
 * Contract that reads a PackageInfo from a response stream.
 */
namespace Tracking
{
    internal interface IPackageReader
    {
        PackageInfo ReadPackage(System.IO.Stream responseStream);
    }
}
