using System;
using Yandex.Disk.WP.Portable.Elements;
using Yandex.Disk.WP.Portable.Utils;
using System.Runtime.Serialization;

namespace Yandex.Disk.WP.Models.Files
{
    [DataContract]
    public class BaseFile : Notify
    {
        protected string _name { get; set; }

        [DataMember]
        public virtual string Name
        {
            get { return _name; }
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
        public virtual string Path { get; set; }

        [DataMember]
        public virtual long Size { get; set; }

        public String JustName
        {
            get
            {
                // Folders keep the full name, since their dots are not extensions.
                return IsDirectory ? Name : Name.GetNameWithoutExtention();
            }
        }

        private bool _isChecked;
        [DataMember]
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    NotifyPropertyUpdated("IsChecked");
                }
            }
        }

        private bool _isCheckedOff;
        [DataMember]
        public bool IsCheckedOff
        {
            get { return _isCheckedOff; }
            set
            {
                if (_isCheckedOff != value)
                {
                    _isCheckedOff = value;
                    NotifyPropertyUpdated("IsCheckedOff");
                }
            }
        }

        private String _type;
        [DataMember]
        public String Type
        {
            get
            {
                // Computed on first read and then kept, so a later Name change does not update it;
                // folders get an empty type.
                return _type ?? (_type = IsDirectory ? string.Empty : Name.FileType());
            }
            set
            {
                // Setting null makes the next read compute it again.
                _type = value;
            }
        }

        public String Extension
        {
            get
            {
                return Type;
            }
        }

        [DataMember]
        public virtual bool IsDirectory { get; set; }
        
        [DataMember]
        public virtual bool IsReadOnly { get; set; }

        [DataMember]
        public bool InMovingState { get; set; }

        /// <summary>
        /// Public and a data member so the cached answer survives serialization; null means not yet
        /// computed.
        /// </summary>
        [DataMember]
        public bool? _isCanBeSavedPhone { get; set; }

        public virtual String FullPath { get; set; }

        public virtual bool IsCanBeSavedPhone
        {
            get
            {
                // The first result is cached, so it keeps the value from the Name and IsDirectory
                // seen at that time.
                return (bool)(_isCanBeSavedPhone ?? (_isCanBeSavedPhone = IsImage || IsMusic));
            }
        }

        #region Для хедеров
        public bool IsImage
        {
            get
            {
                return !IsDirectory && Name.IsImage();
            }
        }
        public bool IsVideo
        {
            get
            {
                return !IsDirectory && Name.IsVideo();
            }
        }
        public bool IsMusic
        {
            get
            {
                return !IsDirectory && Name.IsMusic();
            }
        }
        public bool IsSpecialText
        {
            get
            {
                return !IsDirectory && Name.IsSpecialText();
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
        /// Its body is empty, so the change notices in the setters above raise no event from here.
        /// </summary>
        public void NotifyPropertyUpdated(string propertyName)
        {
        }
    }
}
