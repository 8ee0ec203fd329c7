/*
 * Asynchronous contract for batch work: switching strict mode, processing annotations, reading
 * pending samples and per-id statuses, handling a ulong id range, and flushing.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tracking
{
    internal interface IBatchProcessor
    {
        Task SetStrict(bool strict);

        Task ProcessItems(IEnumerable<Recording.Sample.Annotation> items);

        Task<IList<Recording.Sample>> GetPending();

        Task<Dictionary<ulong, string>> GetStatuses();

        Task ProcessRange(ulong first, ulong last);

        Task Flush();
    }
}
