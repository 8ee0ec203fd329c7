/*
 * Holds a token reply: token type, access token, expires_in and uid.
 */
namespace Yandex.Disk.WP.Portable.FolderSerialization
{
    public class AuthInfo
    {
        public string token_type { get; set; }
        public string access_token { get; set; }
        public long expires_in { get; set; }
        public long uid { get; set; }
    }
}
