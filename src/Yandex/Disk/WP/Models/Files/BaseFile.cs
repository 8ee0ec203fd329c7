/*
 * Describes one Disk entry, a file or a folder, as a data-contract model that raises change
 * notifications for the UI. The Name, IsChecked and IsCheckedOff setters raise a change only when
 * the value really differs, and each raise is posted to the UI dispatcher through
 * NotifyPropertyUpdated, so these setters may run off the UI thread. IsImage, IsVideo, IsMusic and
 * IsSpecialText classify the entry by Name and return false for directories whatever the name.
 */
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Utils;
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Yandex.Disk.WP.Models.Files
{
    [DataContract]
    public class BaseFile : Notify
    {
        #region File services
        bool _isChecked;
        bool _isCheckedOff;
        protected BitmapImage _ImageFile { get; set; }
        /// <summary>
        /// True while no preview image has been set, so the generic icon is shown instead.
        /// </summary>
        public bool IsIconVisible
        {
            get
            {
                return _ImageFile == null ? true : false;
            }
        }
        string _type;

        protected string _name { get; set; }
        [DataMember]
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyUpdated("Name");
                }
            }
        }
        [DataMember]
        public virtual string Etag { get; set; }
        [DataMember]
        public virtual string Path {get;set;}
        [DataMember]
        public virtual long Size {get;set;}

        /// <summary>
        /// Files lose their extension through PathHelpers; folder names are returned whole.
        /// </summary>
        public string JustName
        {
            get
            {
                return !IsDirectory ? PathHelpers.GetNameWithoutExtention(Name) : Name;
            }
        }
        [DataMember]
        public bool IsChecked
        {
            get
            {
                return _isChecked;
            }

            set
            {
                if (_isChecked!=value)
                {
                    _isChecked = value;
                    NotifyPropertyUpdated("IsChecked");
                }
            }
        }
        [DataMember]
        public bool IsCheckedOff
        {
            get
            {
                return _isCheckedOff;
            }

            set
            {
                if (_isCheckedOff != value)
                {
                    _isCheckedOff = value;
                    NotifyPropertyUpdated("IsCheckedOff");
                }
            }
        }
        /// <summary>
        /// Computed lazily on first read and then cached: empty for directories, otherwise derived
        /// from Name by TypeHelpers. A later change of Name or IsDirectory does not refresh the
        /// cache, and the setter, also used when deserializing, overrides it outright.
        /// </summary>
        [DataMember]
        public string Type
        {
            get
            {
                if (_type == null)
                {
                    _type = IsDirectory ? string.Empty : TypeHelpers.FileType(Name);
                }
                return _type;
            }
            set
            {
                _type = value; 
            }
        }
        /// <summary>
        /// Returns the same cached value as Type under a second name.
        /// </summary>
        public string Extension
        {
            get { return Type; }
        }

        [DataMember]
        public virtual bool IsDirectory { get; set; }
        [DataMember]
        public virtual bool IsReadOnly { get; set; }
        [DataMember]
        public bool InMovingState { get; set; }
        /// <summary>
        /// Cache for IsCanBeSavedPhone; as a data member, a computed answer is kept across
        /// serialization.
        /// </summary>
        [DataMember]
        public bool? _isCanBeSavedPhone { get; set; }
        #endregion

        #region Canculate services
        public virtual string FullPath { get; set; }
        /// <summary>
        /// The first read computes IsImage or IsMusic and stores it in _isCanBeSavedPhone; later
        /// reads return the stored value even if Name or IsDirectory change afterwards.
        /// </summary>
        public virtual bool IsCanBeSavedPhone
        {
            get
            {
                return (_isCanBeSavedPhone == null) ? (_isCanBeSavedPhone = (IsImage || IsMusic)).Value : _isCanBeSavedPhone.Value;
            }
        }

        public bool IsImage
        {
            get
            {
                return ((!IsDirectory) && (Portable.Utils.TypeHelpers.IsImage(Name)));
            }
        }
        public bool IsVideo
        {
            get
            {
                return ((!IsDirectory) && (Portable.Utils.TypeHelpers.IsVideo(Name)));
            }
        }
        public bool IsMusic
        {
            get
            {
                return ((!IsDirectory) && (Portable.Utils.TypeHelpers.IsMusic(Name)));
            }
        }
        public bool IsSpecialText
        {
            get
            {
                return ((!IsDirectory) && (Portable.Utils.TypeHelpers.IsSpecialText(Name)));
            }
        }
        public bool IsFile
        {
            get
            {
                return !IsDirectory;
            }
        }
        #endregion

        /// <summary>
        /// Posts the change event to the UI thread with BeginInvoke and returns at once, so
        /// listeners see it after the caller has already continued.
        /// </summary>
        public void NotifyPropertyUpdated(string propertyName)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => NotifyPropertyChanged(propertyName));
        }
    }
}
