// Stand-in for WinRT Windows.ApplicationModel: the installed package's identity, as its manifest gives it,
// and the activation that brings the app back from the phone's pickers with what the user picked.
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

namespace Windows.ApplicationModel.Activation
{
    using System.Collections.Generic;
    using Windows.Storage;

    public enum ActivationKind
    {
        Launch = 0,
        PickFileContinuation = 1002,
        PickFolderContinuation = 1004
    }

    public interface IActivatedEventArgs
    {
        ActivationKind Kind { get; }
    }

    /// <summary>The app is back from the phone's folder picker with the folder the user picked.</summary>
    public sealed class FolderPickerContinuationEventArgs : IActivatedEventArgs
    {
        public FolderPickerContinuationEventArgs(StorageFolder folder)
        {
            Folder = folder;
        }

        public ActivationKind Kind { get { return ActivationKind.PickFolderContinuation; } }
        public StorageFolder Folder { get; private set; }
    }

    /// <summary>The app is back from the phone's file picker with the files the user picked.</summary>
    public sealed class FileOpenPickerContinuationEventArgs : IActivatedEventArgs
    {
        public FileOpenPickerContinuationEventArgs(IReadOnlyList<StorageFile> files)
        {
            Files = files;
        }

        public ActivationKind Kind { get { return ActivationKind.PickFileContinuation; } }
        public IReadOnlyList<StorageFile> Files { get; private set; }
    }
}
