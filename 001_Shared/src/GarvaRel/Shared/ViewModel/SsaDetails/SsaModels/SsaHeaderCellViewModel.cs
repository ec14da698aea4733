/*
 * Supplies the header cell of a detail screen for one SSA object. Title, subtitle and timestamp
 * are worked out on each read from the object's type, and a map location comes from point
 * geometry. A thumbnail comes either from an icon fetched through the media provider, when the
 * object has point geometry with an icon resource, or from the caller's shape-image callback when
 * some other geometry is present.
 */
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.ViewModel.MapModel;
using System;
using GarvaRel.Shared.Utils;

namespace GarvaRel.Shared.ViewModel.SsaDetails.SsaModels
{
    /// <summary>
    /// Data unit for SSA header cell row
    /// </summary>
    public class SsaHeaderCellViewModel : DetailsRowDescriptor
    {
        public override GeneralRowType RowType => GeneralRowType.SsaHeaderCell;

        SsaObject SsaObj = null;
        private readonly string iconId = "";
        AHLatLng location = null;

        public SsaHeaderCellViewModel(SsaObject ssaObject)
        {
            SsaObj = ssaObject;
            // Only point geometry yields an icon id, so for other geometry the thumbnail falls
            // through to the shape-image path.
            if (ssaObject.GeoObject != null && ssaObject.GeoObject.Type == SsaGeoObjectType.Point)
                iconId = ((PointSsaGeoObject)ssaObject.GeoObject).Style.IconResource;
        }

        public string Title
        {
            get
            {
                var title = "";
                // Shape and person titles come from SsaHelper. An event uses the reporter's first
                // and last name joined by a space, and any other type gives an empty string.
                switch (SsaObj.Type)
                {
                    case SsaObjectType.Shape:
                        title = SsaHelper.GetTitle(SsaObj);
                        break;
                    case SsaObjectType.Event:
                        var eSso = (EventSsaObject)SsaObj;
                        title = eSso.Who.FirstName + " " + eSso.Who.LastName;
                        break;
                    case SsaObjectType.Person:
                        title = SsaHelper.GetTitle(SsaObj);
                        break;
                }

                return title;
            }
        }

        public string Subtitle
        {
            get
            {
                var stitle = "";
                switch (SsaObj.Type)
                {
                    case SsaObjectType.Person:
                        stitle = Res.strings.person_header_subtitle;
                        break;
                    case SsaObjectType.Event:
                        var t = ((EventSsaObject)SsaObj).EventType;
                        // Event types other than emergency and report, and object types other than
                        // person and event, leave the subtitle empty.
                        if (t == SsaEventType.Emergency)
                        {
                            stitle = Res.strings.emergency_header_subtitle;
                        }
                        else if (t == SsaEventType.Report)
                        {
                            stitle = Res.strings.report_header_subtitle;
                        }
                        break;
                }

                return stitle;
            }
        }

        public AHLatLng Location
        {
            get
            {
                if (SsaObj.GeoObject == null)
                    return null;
                if (SsaObj.GeoObject.Type == SsaGeoObjectType.Point)
                {
                    var coords = ((PointSsaGeoObject) SsaObj.GeoObject).Coordinates;
                    // Element 1 is passed before element 0, so the coordinate array is read in the
                    // reverse order of AHLatLng's arguments. For non-point geometry the last
                    // stored value is returned, which is null unless a point was read earlier.
                    location = new AHLatLng(coords[1], coords[0]);
                }
                return location;
            }
        }

        public string TimeStamp
        {
            get
            {
                var timestamp = "";
                switch (SsaObj.Type)
                {
                    case SsaObjectType.Person:
                        // A person's checkpoint is a seconds value that is turned into a DateTime
                        // before formatting, while an event's When is formatted directly.
                        timestamp = ((PersonSsaObject) SsaObj).Checkpoint.SecToDateTime().ToLocalizedString();
                        break;
                    case SsaObjectType.Event:
                        timestamp = ((EventSsaObject) SsaObj).When.ToLocalizedString();
                        break;
                }

                return timestamp;
            }
        }

        public async void RequestThumbnailImage(Action<string> onFinish, Action<ShapeSsaObject, int, int> GetImageFromShape)
        {
            if (!string.IsNullOrEmpty(iconId))
            {
                string iconFileName = null;
                try
                {
                    var media = await OrganizationConnection.Instance.MediaProvider.GetIconAsync(
                        iconId);
                    iconFileName = media.FullFileName;
                }
                catch (Exception ex)
                {
                    ErrorHandler.Handle(ex);
                }
                finally
                {
                    // Runs whether or not the fetch succeeds, so onFinish always gets a call, with
                    // null after a failure.
                    onFinish(iconFileName);
                }
            }
            else if (SsaObj.GeoObject != null)
            {
                // The "as" cast passes null when the object is not a shape, and the 50, 50
                // arguments are given as the size values. When there is neither an icon nor any
                // geometry, neither callback is called.
                GetImageFromShape?.Invoke(SsaObj as ShapeSsaObject, 50, 50);
            }
        }
    }
}
