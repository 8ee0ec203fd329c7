/*
 * Six levels numbered 0 to 5; the member with value 3 is named PayloadResult.
 */
namespace Configuration.Loading
{
    internal enum Level
    {
        Zero = 0,
        One = 1,
        Two = 2,
        PayloadResult = 3,
        Four = 4,
        Five = 5,
    }
}
