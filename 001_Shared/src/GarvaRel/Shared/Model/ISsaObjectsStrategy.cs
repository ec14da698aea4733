/*
 * A disposable source of SSA objects: InitAsync prepares it, objects are requested by remote id or
 * refreshed, OnUpdateHandler can be subscribed to, and All exposes the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvaRel.Shared.Model.Ssa;

namespace GarvaRel.Shared.Model
{
    public interface ISsaObjectsStrategy: IDisposable
    {
        Task InitAsync();
        event Action OnUpdateHandler;
        Task RequestSsaObjectsAsync(List<string> remoteIds);
        Task RefreshSsaObjects();
        List<SsaObject> All { get; }
        bool SsaEnabled { get; }
    }
}
