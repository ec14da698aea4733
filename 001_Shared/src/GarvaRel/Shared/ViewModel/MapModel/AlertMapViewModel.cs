/*
 * Map view model for a single alert. It draws the alert's GeoJSON and its SSA objects through the
 * injected AlertDrawer and ISsaObjectDrawer, and exposes the drawer's bounding box through
 * MinPoint and MaxPoint. Init draws once and then fires OnFinishedDrawing; RefreshSsaObjectsAsync
 * redraws on the UI thread and then calls the given onFinish.
 */
using Shared.Utils;
using System;
using GarvaRel.Shared.Location;

namespace GarvaRel.Shared.ViewModel.MapModel
{
    /// <summary>
    /// Methods used for showing locations on the map
    /// </summary>
    public class AlertMapViewModel : MapViewModel
    {
        private readonly AlertDrawer alertDrawer;
        private readonly ISsaObjectDrawer ssaObjectsDrawer;
        public Action OnFinishedDrawing { get; set; }

        public AlertMapViewModel(ISsaObjectDrawer interfaceHandler, AlertDrawer alertDrawer)
        {
            ssaObjectsDrawer = interfaceHandler;
            this.alertDrawer = alertDrawer;
            // Starts as an empty delegate so Init can invoke it when no handler was assigned.
            OnFinishedDrawing = () => { };
        }

        public override void RefreshSsaObjectsAsync(Action onFinish)
        {
            // The base method is empty, so nothing is fetched; the refresh only redraws what the
            // alert already holds.
            base.RefreshSsaObjectsAsync(onFinish);
            try
            {
                RunOnUiThread(() =>
                {
                    try
                    {
                        DrawSsaObjects();
                        // onFinish runs only after drawing succeeds. Any exception goes to
                        // ErrorHandler, and onFinish is then skipped.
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

        public override void Init()
        {
            DrawSsaObjects();
            OnFinishedDrawing();
        }

        public override void DrawSsaObjects()
        {
            // GeoJSON is drawn before the SSA objects. The dynamic cast selects the DrawSsaObject
            // overload from each object's runtime type, and objects without a GeoObject are
            // skipped.
            if (alertDrawer.HasGeojson)
            {
                alertDrawer.DrawAlertGeoJson();
            }
            if (alertDrawer.HasSsa)
            {
                foreach (var ssaObject in alertDrawer.SsaList)
                {
                    if (ssaObject.GeoObject != null)
                    {
                        ssaObjectsDrawer.DrawSsaObject((dynamic)ssaObject);
                    }
                }
            }
        }

        /// <summary>
        /// Read after Init, these return the box widened by the GeoJSON. Read before any drawing,
        /// they are first filled from the SSA objects.
        /// </summary>
        public AHLatLng MaxPoint
        {
            get
            {
                return this.alertDrawer.MaxPoint;
            }
        }

        public AHLatLng MinPoint
        {
            get
            {
                return this.alertDrawer.MinPoint;
            }
        }

        public override bool ShowNoObjectMessage()
        {
            return false;
        }

        public override bool ShowPressAndHoldText()
        {
            return false;
        }
    }
}
