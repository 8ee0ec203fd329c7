using System.Data.Linq;
using Yandex.Disk.WP.Models.Files;

namespace Yandex.Disk.WP.Models
{
    /// <summary>
    /// LINQ to SQL context over the on-device offline database; one instance per unit of work, not
    /// thread-safe.
    /// </summary>
    public class OfflineDataContext : DataContext
    {
        // Pass the connection string to the base class.
        public OfflineDataContext(string connectionString)
            : base(connectionString)
        { }

        // Specify a table for the files.
        public Table<NetFile> Items
        {
            get
            {
                // GetTable returns the context's cached table, so repeated reads share one
                // change-tracking set.
                return GetTable<NetFile>();
            }
        }
    }
}
