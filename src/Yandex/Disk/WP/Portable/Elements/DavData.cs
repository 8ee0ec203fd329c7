/*
 * Supplies the XML bodies for WebDAV requests: propfind queries for listing, space and client
 * settings, and propertyupdate bodies for publishing a link and setting auto-upload. The
 * properties each query names are the ones Prop maps, so replies deserialize through Root.
 */
namespace Yandex.Disk.WP.Portable.Elements
{
    public static class DavData
    {
        public static string AutoUploadSettings(string data)
        {
            // data is inserted as raw element text with no escaping, so it must already be valid
            // XML content; passing "true" gives <autoupload>true</autoupload>.
            return "<propertyupdate xmlns='DAV:'><set><prop><photostream xmlns='urn:yandex:disk:meta'><autoupload>" + data + "</autoupload></photostream></prop></set></propertyupdate>";
        }
        public static string getdirlink = "<propertyupdate xmlns=\"DAV:\"><set><prop><public_url xmlns=\"urn:yandex:disk:meta\">true</public_url></prop></set></propertyupdate>";
        /// <summary>
        /// Same as space plus default-folders, which fills Prop.defaultFolders.
        /// </summary>
        public static string spacefull = "<propfind xmlns='DAV:' xmlns:y='urn:yandex:disk:meta'><prop><quota-available-bytes/><quota-used-bytes/><y:quota-limit-bytes/><y:default-folders/></prop></propfind>";
        public static string space = "<propfind xmlns='DAV:' xmlns:y='urn:yandex:disk:meta'><prop><quota-available-bytes/><quota-used-bytes/><y:quota-limit-bytes/></prop></propfind>";
        /// <summary>
        /// Requests exactly the DAV and meta fields that Prop declares for file entries.
        /// </summary>
        public static string list = "<?xml version='1.0' encoding='utf-8' ?><d:propfind xmlns:d='DAV:'><d:prop xmlns:m='urn:yandex:disk:meta'><d:displayname/><d:getcontentlength/><d:creationdate/><d:getetag/><d:getcontenttype/><m:mpfs_file_id/><m:shared/><m:readonly/><m:public_url/><m:etime/></d:prop></d:propfind>";
        public static string clientsettings = "<propfind xmlns='DAV:'><prop xmlns:m='urn:yandex:disk:meta'><m:photostream/></prop></propfind>";
    }
}
