/*
 * One response entry: the resource href, an optional status and one propstat.
 */
namespace WebDav
{
    public class Response
    {
        public string href { get; set; }
        public string status { get; set; }
        public PropStat propstat { get; set; }
    }
}
