// Stand-in for WinRT Windows.ApplicationModel.Package: the installed app's identity, as its manifest gives it.
namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        static readonly Package _current = new Package();

        public static Package Current { get { return _current; } }

        public PackageId Id { get; } = new PackageId();
    }

    public sealed class PackageId
    {
        /// <summary>The product id of the app's manifest.</summary>
        public string ProductId { get { return "{6e6ff4d1-b3a8-4b4a-9d3f-1a2b3c4d5e6f}"; } }

        public string Name { get { return "Yandex.Disk"; } }
    }
}
