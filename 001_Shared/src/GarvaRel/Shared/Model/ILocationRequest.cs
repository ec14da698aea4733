/*
 * A two-stage position request for a first and a second fix, each cancellable by a token that
 * defaults to none, plus Cancel.
 */
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace GarvaRel.Shared.Model
{
    public interface ILocationRequest
    {
        Task<Position> GetFirstPosition(CancellationToken token = new CancellationToken());
        Task<Position> GetSecondPosition(CancellationToken token = new CancellationToken());
        void Cancel();
    }
}
