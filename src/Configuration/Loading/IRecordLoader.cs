/*
 * Contract for loading a Tracking.RecordSet asynchronously, with no arguments.
 */
namespace Configuration.Loading
{
    internal interface IRecordLoader
    {
        System.Threading.Tasks.Task<global::Tracking.RecordSet> LoadRecords();
    }
}
