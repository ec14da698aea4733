/*
 * ILocationRequest over a position already known at construction. GetFirstPosition returns it at
 * once, GetSecondPosition always returns null, and tokens and Cancel have no effect.
 */
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.Utils;
using GarvaRel.Source.Utils;
using Plugin.Geolocator.Abstractions;
using Shared.Interface;

namespace GarvaRel.Shared.Model
{
    public class StaticLocationRequest : ILocationRequest
    {
        private readonly Position position;

        public StaticLocationRequest(Position position)
        {
            this.position = position;
            Logger.Verbose("StaticLocationRequest - created with location: " + position.ToLogString());
        }

        public Task<Position> GetFirstPosition(CancellationToken token = new CancellationToken())
        {
            return Task.FromResult(position);
        }

        public Task<Position> GetSecondPosition(CancellationToken token = new CancellationToken())
        {
            // A null second position means no upgrade, matching LocationRequest when its first fix
            // was accurate enough.
            return Task.FromResult((Position)null);
        }

        public void Cancel()
        {
        }
    }
}
