/*
 * Draws a seeded alert's area through AlertMapViewModel onto a recording drawer, then checks the
 * shapes drawn, the bounding corners and the finished-drawing callback. The recording drawer turns
 * each call into a short text line, so the test compares plain strings.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GarvaRel.Shared.ViewModel.MapModel;
using GarvaRel.Stubs.Platform;
using Xunit;

namespace GarvaRel.Tests
{
    // The alert's area on a map.
    public class AlertMapTests
    {
        [Fact]
        public async Task TheAlertsAreaIsDrawnAndFramed()
        {
            await Session.ConnectNewUserAsync();
            var home = AlertSession.OpenHome();
            var alert = await AlertSession.WaitForAlertAsync(home, "Fire drill in building A");
            var drawer = new MapDrawer();
            var map = Screen.Attach(new AlertMapViewModel(null, new AlertDrawer(drawer, alert.Id)));
            var finished = false;
            map.OnFinishedDrawing = () => finished = true;

            // The assertions follow Init without any wait, so drawing and the finished callback
            // are expected to happen within Init.
            map.Init();

            // The polygon's first ring has 5 points and its center is rounded to four decimals;
            // the point is written unrounded.
            Assert.Equal(new[] { "polygon of 5 around 52.3706,4.8959", "point 52.372,4.8985" }, drawer.Drawn);
            Assert.Equal((52.3702, 4.8952), (map.MinPoint.Lat, map.MinPoint.Long));
            // The upper corner equals the drawn point's coordinates.
            Assert.Equal((52.372, 4.8985), (map.MaxPoint.Lat, map.MaxPoint.Long));
            Assert.True(finished);
            home.OnPause();
        }

        // The map screen's drawing surface.
        private class MapDrawer : IMapDrawer
        {
            public List<string> Drawn { get; } = new List<string>();

            /// <summary>
            /// FormattableString.Invariant keeps a dot as the decimal separator under any culture,
            /// so 52.372 reads the same everywhere.
            /// </summary>
            public void DrawPoint(AHLatLng point) => Drawn.Add(FormattableString.Invariant($"point {point.Lat},{point.Long}"));
            public void DrawLineString(List<AHLatLng> line) => Drawn.Add("line of " + line.Count);
            public void DrawPolygon(List<List<AHLatLng>> polygon, AHLatLng center) =>
                Drawn.Add(FormattableString.Invariant($"polygon of {polygon[0].Count} around {Math.Round(center.Lat, 4)},{Math.Round(center.Long, 4)}"));
            /// <summary>
            /// These shapes record only their counts; the test expects none of them.
            /// </summary>
            public void DrawMultiPoint(List<AHLatLng> points, AHLatLng center) => Drawn.Add("points " + points.Count);
            public void DrawMultiLineString(List<List<AHLatLng>> lines) => Drawn.Add("lines " + lines.Count);
            public void DrawMultiPolygon(List<List<List<AHLatLng>>> polygons, AHLatLng center) => Drawn.Add("polygons " + polygons.Count);
        }
    }
}
