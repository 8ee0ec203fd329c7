/*
 * Records a local photo file as a SQLite row keyed by its path, with name and creation time also
 * indexed; it is filled from a StorageFile and later compared against one.
 */
using System;

namespace Yandex.Disk.WP.Models
{
    public class PhotostreamUploadedFile
    {
        public PhotostreamUploadedFile() { }
        /// <summary>
        /// Copies the three values that Equals later checks.
        /// </summary>
        public PhotostreamUploadedFile(Windows.Storage.StorageFile file)
        {
            Name = file.Name;
            Path = file.Path;
            DateCreated = file.DateCreated;
        }

        [SQLite.Indexed]
        [SQLite.PrimaryKey]
        public String Path
        {
            get;
            set;
        }

        [SQLite.Indexed]
        public String Name
        {
            get;
            set;
        }

        [SQLite.Indexed]
        public DateTimeOffset DateCreated
        {
            get;
            set;
        }


        /// <summary>
        /// Matches only when name, path and creation time all agree, so a file recreated at the
        /// same path doesn't match.
        /// </summary>
        public bool Equals(Windows.Storage.StorageFile file)
        {
            return file.Name.Equals(this.Name) && file.Path.Equals(this.Path) && file.DateCreated.Equals(this.DateCreated);
        }
    }
}
