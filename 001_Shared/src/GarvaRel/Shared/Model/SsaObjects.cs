/*
 * Holds situational objects through a swappable strategy. The default strategy does nothing and
 * returns an empty list, and UpdateStrategy replaces it when the enabled flag changes. Updates
 * from the active strategy are forwarded to onUpdateHandler, and a localization message re-runs
 * InitAsync.
 */
using System;
using GarvaRel.Shared.Model.Ssa;
using System.Collections.Generic;
using GarvaRel.Shared.Media;
using GarvaRel.Shared.Utils;
using System.Threading.Tasks;
using GarvaRel.Shared.ErrorManagement;
using DSoft.Messaging;

namespace GarvaRel.Shared.Model
{
    /// <summary>
    /// Compares by RemoteId alone; RemoteId must be non-null for GetHashCode.
    /// </summary>
    class RemoteIdSsaObjectComparer : IEqualityComparer<SsaObject>
    {
        public bool Equals(SsaObject x, SsaObject y) =>
            x.RemoteId == y.RemoteId;
 
        public int GetHashCode(SsaObject obj) =>
            obj.RemoteId.GetHashCode();        
    }
    
    public class DummySsaObjectsStrategy : ISsaObjectsStrategy, IDisposable
    {
        readonly List<SsaObject> emptyList = new List<SsaObject>();

        /// <summary>
        /// Handlers are discarded, so subscribers are never called.
        /// </summary>
        public event Action OnUpdateHandler
        {
            add {}
            remove { }
        }

        public Task InitAsync() => Task.FromResult(0);

        public Task RefreshSsaObjects() => Task.FromResult(0);

        public Task RequestSsaObjectsAsync(List<string> remoteIds) => Task.FromResult(0);

        public void Dispose()
        {
        }

        /// <summary>
        /// Returns the same empty list instance on every read.
        /// </summary>
        public List<SsaObject> All => emptyList;
        public bool SsaEnabled => false;

        void IDisposable.Dispose()
        {
        }
    }

    public class SsaObjects
    {
        readonly OrganizationConnection organizationConnection;
        readonly MediaRepository mediaRepository;

        ISsaObjectsStrategy strategy = new DummySsaObjectsStrategy();

        public static bool IsSsaEnabled() => false;

        public List<SsaObject> All => strategy.All;

        event Action onUpdateHandler;
        public event Action OnUpdateHandler
        {
            add
            {
                onUpdateHandler += value;
                // Each new subscriber is invoked once right away, before any update arrives.
                value();
            }
            remove
            {
                onUpdateHandler -= value;
            }
        }

        public SsaObjects(OrganizationConnection organizationConnection, MediaRepository mediaRepository)
        {
            this.mediaRepository = mediaRepository;
            this.organizationConnection = organizationConnection;
            // This empty subscription keeps onUpdateHandler non-null, so the forwarding lambda set
            // in UpdateStrategy can invoke it without a null check.
            OnUpdateHandler += () =>
            {
                
            };
            MessageBus.Default.Register<LocalizationEvent>(OnLocalizationEvent);
        }

        async void OnLocalizationEvent(object sender, MessageBusEvent expiryEvent)
        {
            await InitAsync();
        }

        public void UpdateStrategy()
        {
            // The lock makes the compare, dispose and replace one step for concurrent callers. A
            // swap happens only when the current strategy's flag differs from IsSsaEnabled, and
            // the old strategy is disposed before the new one's updates are wired up.
            lock (this)
            {
                var enabled = IsSsaEnabled();
                if (strategy.SsaEnabled == enabled)
                    return;
                strategy.Dispose();
                if (enabled)
                {
                    strategy = new SsaObjectsStrategy(organizationConnection, mediaRepository);
                }
                else
                {
                    Logger.Info("Map is disabled. Will not initialize SsaObjectPoller.");
                    strategy = new DummySsaObjectsStrategy();
                }
                strategy.OnUpdateHandler += () => { onUpdateHandler(); };
            }
        }

        public async Task InitAsync()
        {
            // The strategy is chosen before its InitAsync runs, so initialization targets the
            // current one.
            UpdateStrategy();
            await strategy.InitAsync();
        }

        public async Task RefreshSsaObjects()
        {
            await strategy.RefreshSsaObjects();
        }

        public async void RequestSsaObjects(List<string> remoteIds)
        {
            // As an async void method it cannot report failure to callers, so errors are logged
            // here.
            try
            {
                await strategy.RequestSsaObjectsAsync(remoteIds);
            }
            catch (Exception e)
            {
                ErrorHandler.LoggingErrorHandler.Handle(e);
            }
        }

        public void Dispose()
        {
            MessageBus.Default.DeRegister<LocalizationEvent>(OnLocalizationEvent);
            strategy.Dispose();
        }
    }
}
