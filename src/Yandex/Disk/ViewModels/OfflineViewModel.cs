using System.Collections.ObjectModel;
using System.Linq;
using Yandex.Disk.WP.Models;
using Yandex.Disk.WP.Models.Files;
using Yandex.Disk.WP.Portable.Elements;

namespace Yandex.Disk.ViewModels
{
    /// <summary>
    /// The offline page: the items made offline, as the offline database lists them (offline
    /// folders, and offline files outside them).
    /// </summary>
    public class OfflineViewModel : Notify
    {
        private ObservableCollection<NetFile> _items = new ObservableCollection<NetFile>();

        public ObservableCollection<NetFile> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                NotifyPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Reads the items again; with clear, the page is emptied while they are read.
        /// </summary>
        public async void Update(bool clear)
        {
            if (clear)
                Items = new ObservableCollection<NetFile>();
            Items = await OfflineDB.GetViewItems();
        }

        public void Hide(NetFile item)
        {
            var shown = Items.FirstOrDefault(e => e.FullPath == item.FullPath);
            if (shown != null)
                Items.Remove(shown);
        }

        public void Dispose()
        {
            Items.Clear();
        }
    }
}
