/*
 * Holds downloads and photostream paths read from the default-folders property.
 */
namespace WebDav
{
    public class defFolders
    {
        public string downloads { get; set; }
        public string photostream { get; set; }
    }
}
