/*
 * Pairs one prop block with the status line reported for it.
 */
namespace WebDav
{
    public class PropStat
    {
        public Prop prop { get; set; }
        public string status { get; set; }
    }
}
