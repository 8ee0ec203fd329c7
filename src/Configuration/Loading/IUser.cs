/*
 * Declares two single-method contracts: one takes a location snapshot synchronously, the other
 * fetches an account payload asynchronously.
 */
namespace Configuration.Loading
{
    internal interface ISnapshotSource
    {
        global::Tracking.Recording.Sample.Location.Reading2 TakeSnapshot();
    }

    internal interface IAccountProvider
    {
        System.Threading.Tasks.Task<global::B.PayloadResult> FetchAccount();
    }
}
