/*
 * Contract for an asynchronous check that can be cancelled and yields true or false.
 */
using System.Threading.Tasks;

namespace Tracking
{
    internal interface IValidator
    {
        Task<bool> Validate(System.Threading.CancellationToken ct);
    }
}
