/*
 * Periodically fetches SSA objects through OrganizationService and hands each batch to the
 * caller's update function, returning 0 as the checkpoint. The first fetch waits a random time,
 * and failures are only logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer;

namespace GarvaRel.Shared.Pollers
{
    public class SsaObjectsPoller : Poller<RemoteSsaObjects>
    {
        private readonly Func<IEnumerable<SsaObject>, Task> updateSsaObjects;
        private readonly OrganizationService service;
        public SsaObjectsPoller(Organization organization, AuthorizedPssServer server, Func<IEnumerable<SsaObject>, Task> updateSsaObjects)
            : base(server, organization.GetSsaObjectsInterval)
        {
            this.updateSsaObjects = updateSsaObjects;
            service = new OrganizationService(server.User, organization.RemotePssUrl);
        }

        protected override async Task<long> HandleResponseAsync(RemoteResponse<RemoteSsaObjects> response,
                                                                CancellationToken token)
        {
            // A null result or null list becomes an empty sequence, so updateSsaObjects is called
            // on every response, with zero items when nothing came back.
            IEnumerable<SsaObject> ssaObjects = response.Result != null
                                                && response.Result.SsaObjects != null
                                                    ? response.Result.SsaObjects
                                                    : Enumerable.Empty<SsaObject>();
            await updateSsaObjects(ssaObjects);
            // Returns 0 rather than any checkpoint from the response.
            return 0;
        }

        protected override async Task<RemoteResponse<RemoteSsaObjects>> GetAsync(AuthorizedPssServer server, long checkpoint, CancellationToken token)
        {
            // Uses the service built in the constructor from the server's user and organization
            // URL; the server argument itself is not used.
            return await service.GetSsaObjects(checkpoint, token);
        }
        
        protected override void HandleError(Exception e)
        {
            ErrorHandler.LoggingErrorHandler.Handle(e);
        }

        protected override Task<InitResult> InitAsync()
        {
            return Task.FromResult(InitResult.WaitRandomTime);
        }
    }
}
