/*
 * Contract for a counter that is moved forward by a given amount and read back through Current.
 */
namespace Configuration.Loading
{
    internal interface ICounter
    {
        void Advance(uint count);

        uint Current();
    }
}
