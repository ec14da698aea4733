/*
 * Reduces how often an inherited polling timer actually polls. The base timer ticks every five
 * minutes, and each tick runs the base poll only once the configured interval has passed since the
 * last completed poll.
 */
using System;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.Registration;
using GarvaRel.Shared.Utils;
using GeoJSON.Net.Feature;
using Newtonsoft.Json;

namespace GarvaRel.Shared.Network
{
    public abstract class LongPoller<TRemoteResult> : Poller<TRemoteResult>
    {
        TimeSpan interval;
        DateTime lastSync;
        protected LongPoller(AuthorizedPssServer server, TimeSpan interval) : base(server, TimeSpan.FromMinutes(5)) //timerInterval = 5 min to respond to app in forground
        {
            this.interval = interval;
        }

        protected override async Task OnTimerEvent()
        {
            var now = DateTime.Now;
            // lastSync starts at DateTime.MinValue, so the first tick always polls. With a
            // 30-minute interval and 5-minute ticks, polls happen about every 30 to 35 minutes.
            if (now - lastSync < interval)
            {
                return;
            }
            await base.OnTimerEvent();
            // lastSync is set only after the poll completes, so a poll that throws leaves it
            // unchanged, and the next tick tries again.
            lastSync = now;
        }

        /// <summary>
        /// Only the gating interval changes; the base timer keeps ticking every five minutes.
        /// </summary>
        public override void ChangeInterval(TimeSpan newInterval)
        {
            interval = newInterval;
        }
    }
}
