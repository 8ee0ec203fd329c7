/*
 * Reports device and app details on the phone: a cached UUID derived from the device unique id,
 * the executing assembly version, manufacturer and device name, battery percentage, and an icon
 * resource chosen for a file. GetGuid takes the first 16 bytes of the device unique id, GetUUID
 * formats them as 32 hex digits without dashes, and UUID computes that once and reuses it.
 * GetIconData loads the Icons.xaml resource dictionary on first use and keeps it in a static
 * field.
 */
using System;
using System.Reflection;
using System.Windows;
using Microsoft.Phone.Info;
using Newtonsoft.Json;
using Yandex.Disk.WP;
using Yandex.Disk.WP.Portable.Utils;
using System.Net.NetworkInformation;

namespace Yandex.Disk.WP.Utils
{
    public static class SysHelpers
    {
        /// <summary>
        /// Null until the first read of UUID fills it.
        /// </summary>
        static string _uuid;
        public static string UUID
        {
            get
            {
                if (_uuid == null)
                {
                    _uuid = GetUUID();
                }
                return _uuid;
            }
        }
        public static string Version
        {
            get
            {
                return GetAppVersion().ToString();
            }
        }
        public static string Manufacturer
        {
            get
            {
                
                return DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString();
            }
        }

        public static string Name
        {
            get
            {
                return DeviceExtendedProperties.GetValue("DeviceName").ToString();
            }
        }
        public static Version GetAppVersion()
        {
            // FullName holds name, version, culture and public key token; AssemblyName parses it
            // back so the Version part can be read.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            return new AssemblyName(assembly).Version;
        }

        public static string GetUUID()
        {
            return GetGuid().ToString("N");
        }
        public static Guid GetGuid()
        {
            var id = DeviceExtendedProperties.GetValue("DeviceUniqueId");
            var raw_id = new Byte[16];
            // Copies only the first 16 bytes, the size a Guid needs; an id shorter than 16 bytes
            // makes Array.Copy throw.
            Array.Copy((byte[])id, raw_id, raw_id.Length);
            return new Guid(raw_id);
        }
        public static string GetDeviceId()
        {
            var name = (byte[])DeviceExtendedProperties.GetValue("DeviceUniqueId");
            // Unlike GetGuid, this uses every byte of the id, written as uppercase hex with the
            // dashes removed.
            return BitConverter.ToString(name).Replace("-", String.Empty);
        }
        public static int GetBatteryLevel()
        {
            return Windows.Phone.Devices.Power.Battery.GetDefault().RemainingChargePercent;
        }
        static ResourceDictionary dict;
        public static object GetIconData(string type,bool isDir,bool isPhotoCamera=false,bool isImage=false)
        {
            // Loaded once and reused for every later call.
            if(dict==null)
                     dict = new ResourceDictionary { Source = new Uri("/Yandex.Disk.WP;component/Themes/Icons.xaml", UriKind.Relative) };
            // Flags win over the extension, in this order: camera before folder, folder before
            // image; for example isDir with type ".mp3" still gets the folder icon.
            if (isPhotoCamera)
                 return dict["icon_photo"];
            if (isDir)
                 return dict["icon_folder"];
            if (isImage)
                 return dict["icon_pict"];

             // Matching is exact and case-sensitive on the extension including its dot, so ".JPG"
             // falls through to the default document icon.
             switch (type)
             {
                 case ".mp3":
                 case ".mmf":
                 case ".amr":
                 case ".aac":
                 case ".wav":
                     return dict["icon_music"];
                 case ".jpg":
                 case ".jpeg":
                 case ".png":
                 case ".gif":
                 case ".bmp":
                 case ".tiff":
                 case ".tif":
                     return dict["icon_pict"];
                 case ".txt":
                 case ".xml":
                 case ".rtf":
                 case ".cpp":
                 case ".c":
                 case ".cs":
                 case ".pl":
                 case ".php":
                 case ".pas":
                 case ".h":
                 case ".hpp":
                 case ".py":
                 case ".java":
                 case ".sh":
                     return dict["icon_list"];
                 case ".doc":
                 case ".docx":
                     return dict["icon_word"];
                 case ".xls":
                 case ".xlsx":
                     return dict["icon_excel"];
                 case ".zip":
                 case ".rar":
                 case ".gz":
                     return dict["icon_archive"];
                 case ".pdf":
                     return dict["icon_pdf"];
                 case ".mp4":
                 case ".wma":
                 case ".wmv":
                 case ".asf":
                 case ".mov":
                 case ".m4a":
                 case ".m4r":
                 case ".m4v":
                 case ".3gp":
                 case ".avi":
                 case ".3g2":
                 case ".m2v":
                 case ".flv":
                 case ".mpg":
                     return dict["icon_video"];
                 default:
                     return dict["icon_document"];
             }
    }
}
}
