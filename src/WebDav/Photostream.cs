/*
 * Holds the autoupload value nested inside the photostream property.
 */
namespace WebDav
{
    public class Photostream
    {
        public string autoupload { get; set; }
    }
}
