/*
 * Two serializable records each pair a local or network file with a target path. CombinePath
 * returns that target path, and for a directory it appends the part of the file's FullPath that
 * lies past the file's own Path.
 */
using Yandex.Disk.WP.Models.Files;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Yandex.Disk.WP.Portable.Utils;

namespace Yandex.Disk.Types
{
    [DataContract]
    public class LFwaiter
    {
        [DataMember]
        public LocalFile LocalFile;
        [DataMember]
        public string Path;

        public LFwaiter(LocalFile localFile, string path)
        {
            LocalFile = localFile;
            // The path is normalized once here, so CombinePath builds on the corrected form.
            Path = PathHelpers.CorrectPath(path);
        }


        public string CombinePath()
        {
            if (LocalFile.IsDirectory)
                return PathHelpers.CorrectPath(Path + LocalFile.FullPath.Remove(0, LocalFile.Path.Length));
            return Path;
        }
    }


    [DataContract]
    public class NFwaiter
    {
        [DataMember]
        public NetFile NetFile;
        [DataMember]
        public string Path;

        public NFwaiter(NetFile netFile, string path)
        {
            NetFile = netFile;
            Path = path;
        }


        /// <summary>
        /// Объединяет локальный путь целевой папки и путь файла
        /// относительно его папки. Чтобы отобразить папки с подпапками.
        /// </summary>
        public string CombinePath()
        {
            if (NetFile.IsDirectory)
                return Path + NetFile.FullPath.Remove(0, NetFile.Path.Length);
            return Path;
        }


    }
}
