/*
 * Holds the state of a transfer progress display for UI binding: the current file, its percentage,
 * a command label and a batch counter. A batch starts with InitProgress, each file with a
 * StartItem overload that builds a ProgressFile and calls Init, progress arrives through
 * SetProgress or SetProgressWithCheck, and Stop or Reset end it. Most updates run on the UI
 * dispatcher, while the percents, count and totalCount setters raise their events directly on the
 * calling thread. IsWaiting and IsNeedSpace exclude each other.
 */
namespace Yandex.Disk.WP.Models
{
    using Yandex.Disk.WP.Portable.Elements;
    using Yandex.Disk.WP.Portable.Lang;
    using Yandex.Disk.WP.Models.Files;
    using System;
    using System.Windows;
    using System.Windows.Media.Imaging;
    using System.Threading.Tasks;
    using System.Runtime.CompilerServices;

    public class NetProgressInfo : Notify
    {
        int _count;
        private bool _isHidden = true;
        int _totalCount;
        bool _isWaiting;
        ProgressFile item;
        bool _isNeedSpace;
        string commandText = Lang.FilesDownP;

        /// <summary>
        /// Step used by SetProgressWithCheck; the LocalFile and StorageFile overloads of StartItem
        /// replace it, while the NetFile overload keeps the current value.
        /// </summary>
        long k = 5;
        public bool IsWaiting
        {
            get { return _isWaiting; }
            set
            {
                if (_isWaiting != value)
                {
                    // The field changes at once, so a second change before the UI thread runs is
                    // compared with it; only the notifications are posted to the dispatcher.
                    _isWaiting = value;
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        NotifyPropertyChanged("IsWaiting");
                        // The current properties are read when the posted action runs, so a
                        // waiting state clears IsNeedSpace, whose setter then raises IsProcessing;
                        // in the other cases IsProcessing is raised here.
                        if (IsWaiting && IsNeedSpace)
                            IsNeedSpace = false;
                        else
                            NotifyPropertyChanged("IsProcessing");
                    }
                    );
                }
            }
        }
        public bool IsNeedSpace
        {
            get { return _isNeedSpace; }
            set
            {
                if (_isNeedSpace != value)
                {
                    _isNeedSpace = value;
                    NotifyPropertyUpdated("IsNeedSpace");
                    // Setting IsNeedSpace to true switches waiting off, and the IsWaiting setter
                    // then raises IsProcessing; in the other cases it is raised here.
                    if (IsNeedSpace && IsWaiting)
                        IsWaiting = false;
                    else
                        NotifyPropertyUpdated("IsProcessing");
                }
            }
        }


        public object IconData
        {
            get
            {
                return (item != null) ? item.IconData : null;
            }
        }

        public bool IsIconVisible
        {
            get
            {
                return (item==null)||(item.ImageFile==null);
            }
        }

        public bool IsProcessing
        {
            get { return (!_isWaiting) && (!_isNeedSpace); }
        }

        public bool isWorking
        {
            get { return (!_isWaiting) && (item != null) && (!IsHidden); }
        }

        /// <summary>
        /// Shows the started-item counter first and the batch size second: totalCount 2 and count 5
        /// give [2/5].
        /// </summary>
        public string CountString
        {
            get { return string.Format("[{0}/{1}]", _totalCount, _count); }
        }

        public bool HasCount
        {
            get { return (_count == 0) ? false : true; }
        }

        public bool IsHidden
        {
            get { return _isHidden; }
            // No equality check, so every assignment raises IsVisible.
            set
            {
                _isHidden = value;
                NotifyPropertyUpdated("IsVisible");
            }
        }

        public bool IsVisible
        {
            get { return (!IsHidden) && (item != null); }
        }

        public BitmapImage ImageFile
        {
            get
            {
                // With no item, a new empty BitmapImage is returned rather than null.
                return (item != null) ? item.ImageFile : new BitmapImage();
            }
        }

        public bool IsImage
        {
           get {
               return (item != null) && (item.ImageFile != null);
           }
        }

        int _percents;
        public int percents
        {
            get { return _percents; }
            set
            {
                _percents = value;
                NotifyPropertyChanged("percents");
                NotifyPropertyChanged("TextProgress");
                // Reaching 100 also raises IsVisible, so bindings read it again when a file
                // completes.
                if (_percents >= 100)
                    NotifyPropertyChanged("IsVisible");
            }
        }


        public int count
        {
            get { return _count; }
            set
            {
                _count = value;
                NotifyPropertyChanged("HasCount");
            }
        }

        public int totalCount
        {
            get { return _totalCount; }
            set
            {
                _totalCount = value;
                NotifyPropertyChanged("CountString");
            }
        }


        public string Name
        {
            get { return (item != null) ? item.Name : string.Empty; }
        }


        public string TextProgress
        {
            get
            {
                return string.Format("{0} {1}%", commandText, percents);
            }
        }

        public async Task StartItem(NetFile file)
        {
            await Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                item = new ProgressFile(file);
                commandText = Lang.FilesDownP;
                Init();
            });
        }
        public async Task StartItem(LocalFile file, string command)
        {
            await Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                item = new ProgressFile(file);
                commandText = command;
                // Step for SetProgressWithCheck, falling as the size grows: below 10 MB (sizes
                // under 1 MB count as 1 MB) it is 8, from 10 MB 6, from 100 MB 4.
                k = 10 - ((int)Math.Log10(Math.Max(1, item.Size / (1024 * 1024))) + 1) * 2;
                Init();
            });
        }
        public async Task StartItem(Windows.Storage.StorageFile file, string command, ulong Size)
        {
            await Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                item = new ProgressFile(file);
                // The StorageFile constructor of ProgressFile leaves Size at zero, so the caller's
                // size is stored here; without it SetProgress would never update. The ImageUpdate
                // subscription lets a failed thumbnail load refresh the ImageFile binding.
                item.Size = (long)Size;
                item.ImageUpdate += ItemImageUpdated;
                commandText = command;
                k = 1;
                Init();
            });
        }
        
        void ItemImageUpdated()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => NotifyPropertyChanged("ImageFile"));
        }

        /// <summary>
        /// totalCount counts started items only in batch mode, when count is non-zero. For example,
        /// after InitProgress(3) the first StartItem makes totalCount 1 and CountString [1/3].
        /// percents goes back to 0 and every property derived from the item is raised.
        /// </summary>
        void Init()
        {
            if (count != 0)
                totalCount++;
            percents = 0;
            NotifyPropertyChanged("IsImage");
            NotifyPropertyChanged("IconData");
            NotifyPropertyChanged("Name");
            NotifyPropertyChanged("ImageFile");
            NotifyPropertyChanged("IsVisible");
            NotifyPropertyChanged("IsIconVisible");
        }
        
        
        

        //Старт общего прогресса процесса
        /// <param name="filesCount">Количество файлов</param>
        /// <param name="hidden">Отображаем в верхней строчке</param>
        public async Task InitProgress(int filesCount =0, bool hidden = false)
        {
            // With the default filesCount of 0, Init never advances totalCount.
            await Deployment.Current.Dispatcher.InvokeAsync(()=> { count = filesCount; totalCount = 0; IsHidden = hidden; percents = 0; });
        }

        /// <summary>
        /// The item is cleared before IsVisible is raised through the dispatcher. count is cleared
        /// only once the whole batch has been reached.
        /// </summary>
        public void Stop()
        {
            item = null;
            NotifyPropertyUpdated("IsVisible");
            // With count 3, Stop after the third item (totalCount 3) clears count so HasCount
            // turns false; after the first item count stays.
            if (totalCount == count)
                count = 0;
        }

        /// <summary>
        /// Writes the field directly, so no CountString change is raised until the next totalCount
        /// assignment.
        /// </summary>
        public void BackTotalCount()
        {
            if (count != 0)
                _totalCount--;
        }
        /// <summary>
        /// hide only decides whether IsVisible is raised; item is cleared either way. The IsWaiting
        /// and IsNeedSpace setters post their own notifications, which arrive after this action
        /// ends.
        /// </summary>
        public async Task Reset(bool hide = true)
        {
            await Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                item = null;
                if (hide)
                    NotifyPropertyChanged("IsVisible");
                totalCount = 0;
                count = 0;
                IsWaiting = false;
                IsNeedSpace = false;
            }
                );
        }

        public async Task SetProgress(long total)
        {
            await Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                // A missing item or a zero size skips the update and avoids division by zero.
                // Integer division truncates: 524288 of 2097152 bytes gives 25.
                if ((item != null) && (item.Size != 0))
                    percents = (int)((total * 100) / item.Size);
            });
        }

        public async Task SetProgressWithCheck(long totalSize)
        {
            await Deployment.Current.Dispatcher.InvokeAsync(() =>
            {
                if ((item != null) && (item.Size != 0))
                {
                    var p = (int)((totalSize * 100) / item.Size);
                    // The new percentage is assigned unless it equals percents plus k exactly:
                    // with percents 10 and k 8, p 18 is not assigned, while 17 or 19 is.
                    if (p != percents + k)
                        percents = p;
                }
            });
        }

        public void NotifyPropertyUpdated(string propertyName)
        {
            // Posted with BeginInvoke, so unlike the direct NotifyPropertyChanged calls it can be
            // used from any thread.
            Deployment.Current.Dispatcher.BeginInvoke(() => NotifyPropertyChanged(propertyName));
        }
    }
}
