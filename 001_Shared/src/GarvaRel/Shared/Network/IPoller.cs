/*
 * A poller that starts, refreshes on demand, changes its interval and can be disposed.
 */
using System;
using System.Threading.Tasks;

namespace GarvaRel.Shared.Network
{
    public interface IPoller
    {
        Task StartAsync();
        Task RefreshAsync();
        void Dispose();
        void ChangeInterval(TimeSpan interval);
    }
}
