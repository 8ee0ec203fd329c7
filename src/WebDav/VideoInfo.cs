/*
 * Holds a video's duration and stream URL, or an error and message.
 */
namespace WebDav
{
    public class VideoInfo
    {
        public long duration { get; set; }
        public string streamUrl { get; set; }
        public string error { get; set; }
        public string message { get; set; }
    }
}
