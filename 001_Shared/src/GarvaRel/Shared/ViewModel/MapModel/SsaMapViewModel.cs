/*
 * Keeps the organization's shared SSA objects drawn and redraws them whenever that collection
 * reports an update. Init and OnResume attach DrawSsaObjects to SsaObjects.OnUpdateHandler, and
 * OnPause detaches it. A lock-guarded flag keeps the handler attached at most once. Each draw
 * clears the drawer, updates the access banner on the UI thread and draws every object that has a
 * GeoObject. RefreshSsaObjectsAsync fetches fresh data before drawing.
 */
using GarvaRel.Shared.Location;
using GarvaRel.Shared.Model;
using System;
using System.Linq;
using System.Reactive.Linq;
using Shared.Utils;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.MapModel
{
    /// <summary>
    /// Logic for showing SsaObjects on the map
    /// </summary>
    public class SsaMapViewModel : MapViewModel
    {
        private readonly ISsaObjectDrawer ssaObjectsDrawer;
        private readonly SsaObjects ssaObjects;
        private readonly Action<bool> updateSsaAccessBannerVisibility;
        /// <summary>
        /// Records whether DrawSsaObjects is attached. It is read and written only under
        /// registeredToSsaLock, so repeated Init, OnResume and OnPause calls never add the handler
        /// twice or remove it when it is absent.
        /// </summary>
        private bool registeredToSsa = false;
        private readonly object registeredToSsaLock = new object();

        public SsaObjects SSaObjectInstance { get { return ssaObjects; } }

        public SsaMapViewModel(ISsaObjectDrawer interfaceHandler,
                               Action<bool> updateSsaAccessBannerVisibility = null,
                               Action openSettings = null)
        {
            ssaObjectsDrawer = interfaceHandler;
            // A null callback becomes an empty delegate, so DrawSsaObjects can call it
            // unconditionally.
            this.updateSsaAccessBannerVisibility = updateSsaAccessBannerVisibility ?? delegate { };
            // Stores the SsaObjects reference held by OrganizationConnection.Instance at
            // construction; every subscription and draw uses this one object.
            ssaObjects = OrganizationConnection.Instance.SsaObjects;
            OpenLocationSettings = openSettings;
        }

        private void RegisterToSsa()
        {
            lock (registeredToSsaLock)
            {
                if (!registeredToSsa)
                {
                    ssaObjects.OnUpdateHandler += DrawSsaObjects;
                    registeredToSsa = true;
                }
            }
        }

        private void UnregisterFromSsa()
        {
            lock (registeredToSsaLock)
            {
                if (registeredToSsa)
                {
                    ssaObjects.OnUpdateHandler -= DrawSsaObjects;
                    registeredToSsa = false;
                }
            }
        }

        public override void Init()
        {
            RegisterToSsa();
        }

        public override void OnPause()
        {
            UnregisterFromSsa();

            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();

            // We need to register here as well as in Init because the app can get closed in between.
            RegisterToSsa();
        }

        public override void DrawSsaObjects()
        {
            // Clearing first means each update redraws the full set instead of adding shapes on
            // top of old ones.
            ssaObjectsDrawer.ClearObjects();
            RunOnUiThread(() =>
            {
                // The argument is true when All is empty, so the banner shows only when there are
                // no objects. Only this call is posted to the UI thread; the drawing below runs on
                // whatever thread called DrawSsaObjects.
                updateSsaAccessBannerVisibility(!ssaObjects.All.Any());
            });
            foreach (var ssaObject in ssaObjects.All)
            {
                if (ssaObject.GeoObject != null)
                {
                    ssaObjectsDrawer.DrawSsaObject((dynamic)ssaObject);
                }
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it, so fetch failures are caught here.
        /// Drawing and onFinish run on the UI thread only after RefreshSsaObjects completes.
        /// </summary>
        public override async void RefreshSsaObjectsAsync(Action onFinish)
        {
            try
            {
                await ssaObjects.RefreshSsaObjects();
                RunOnUiThread(() =>
                {
                    try
                    {
                        DrawSsaObjects();
                        onFinish.Invoke();
                    }
                    catch (Exception e)
                    {
                        ErrorHandler.Handle(e);
                    }
                });
            }
            catch (Exception e)
            {
                ErrorHandler.Handle(e);
            }
        }

        public override bool ShowPressAndHoldText()
        {
            return false;
        }
    }
}
