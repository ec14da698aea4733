/*
 * Two tests. The first connects a new user, attaches an SSA map view model with a recording drawer
 * and a banner list, runs one refresh and checks that with SSA switched off nothing is drawn and
 * only the no-access banner is reported. The second reads a fixed PSS answer through the PSS
 * serializer and checks which objects it keeps and what geometry each carries. It then builds a
 * detail view model per object and checks that the data source is chosen by object and event type
 * and holds the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Ssa;
using GarvaRel.Shared.Model.Ssa.SsaDatasources;
using GarvaRel.Shared.Network;
using GarvaRel.Shared.Network.DataTransfer;
using GarvaRel.Shared.ViewModel.MapModel;
using GarvaRel.Shared.ViewModel.SsaDetails;
using GarvaRel.Stubs.Platform;
using Xunit;

namespace GarvaRel.Tests
{
    public class SsaTests
    {
        /// <summary>
        /// Records every object passed to any DrawSsaObject overload and counts ClearObjects calls,
        /// so the test sees what the map would put on screen.
        /// </summary>
        private class Drawer : ISsaObjectDrawer
        {
            public int Cleared;
            public List<SsaObject> Drawn = new List<SsaObject>();
            public void DrawSsaObject(PersonSsaObject obj) => Drawn.Add(obj);
            public void DrawSsaObject(ShapeSsaObject obj) => Drawn.Add(obj);
            public void DrawSsaObject(AlertAttachmentSsaObject obj) => Drawn.Add(obj);
            public void DrawSsaObject(EventSsaObject obj) => Drawn.Add(obj);
            public void ClearObjects() => Cleared++;
        }

        [Fact]
        public async Task WithTheMapSwitchedOffTheSsaMapDrawsNothingAndShowsTheNoAccessBanner()
        {
            await Session.ConnectNewUserAsync();
            var drawer = new Drawer();
            var bannerShown = new List<bool>();
            // The banner callback; each call appends whether the no-access banner is to be shown.
            var map = Screen.Attach(new SsaMapViewModel(drawer, bannerShown.Add));

            map.Init();
            var refreshed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            map.RefreshSsaObjectsAsync(() => refreshed.TrySetResult(true));
            // The refresh reports back only through its callback; the 10 s limit turns a missing
            // callback into a timeout failure instead of a hung test.
            await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            map.OnPause();

            Assert.False(SsaObjects.IsSsaEnabled());
            Assert.Empty(map.SSaObjectInstance.All);
            // Two clears and no draws: with SSA off, the map only ever empties itself.
            Assert.Equal(2, drawer.Cleared);
            Assert.Empty(drawer.Drawn);
            // The banner callback ran twice, both times asking for the banner.
            Assert.Equal(new[] { true, true }, bannerShown);
        }

        // The PSS's api/users/SsaObjects answer, read by the serializer every PSS call uses.
        private const string SsaAnswer = @"{ 'StatusCode': 'Ok', 'Result': { 'Checkpoint': 7, 'SsaObjects': [
            { 'Type': 'Person', 'Id': 'p1', 'FirstName': ' Alex ', 'LastName': 'Sample', 'Checkpoint': 5,
              'Contacts': [ { 'Type': 'Email-Office', 'Value': 'alex@garvarel.test' }, { 'Type': 'Phone-Office', 'Value': '555-0100' } ],
              'GeoObject': { 'Point': { 'Coordinates': [ 4.89, 52.37 ] }, 'PointStyle': { 'IconResource': '/api/multimedia/icon1' } } },
            { 'Type': 'Event', 'EventType': 'Panic', 'Id': 'e1', 'Title': 'Emergency', 'When': 1364601694, 'Who': { 'FirstName': 'Alex' },
              'Attachments': [ { 'MediaId': 'm1', 'MediaType': 'video/mp4', 'Text': 'clip' } ] },
            { 'Type': 'Event', 'EventType': 'Report', 'Id': 'e2', 'What': { 'Title': 'Broken window' } },
            { 'Type': 'Shape', 'Id': 's1', 'Title': 'Escape route', 'Description': 'Follow the signs',
              'GeoObject': { 'Polyline': { 'Coordinates': [ [ 4.89, 52.37 ], [ 4.90, 52.38 ] ] } } },
            { 'Type': 'Shape', 'Id': 's2', 'Title': 'Closed area',
              'GeoObject': { 'Polygon': { 'Coordinates': [ [ 4.89, 52.37 ], [ 4.90, 52.38 ], [ 4.91, 52.37 ] ] } } },
            { 'Type': 'Weather', 'Id': 'w1' } ] } }";

        [Fact]
        public void SsaObjectsFromThePssOpenInTheirDetailScreens()
        {
            App.Start();
            // The answer is written with single quotes for readability, and Replace turns every
            // one into a JSON double quote, so no value in it may contain an apostrophe.
            var answer = new PssSerializer().Deserialize<RemoteResponse<RemoteSsaObjects>>(SsaAnswer.Replace('\'', '"'));

            var objects = answer.Result.SsaObjects;
            // Six entries go in and five come out in their order: the Weather entry is dropped.
            Assert.Equal(new[] { "p1", "e1", "e2", "s1", "s2" }, objects.Select(o => o.RemoteId));
            // Events carry no geometry. A shape's geometry class follows the key under GeoObject:
            // Polyline or Polygon.
            Assert.Equal(new[] { typeof(PointSsaGeoObject), null, null, typeof(PolylineSsaGeoObject), typeof(PolygonSsaGeoObject) },
                         objects.Select(o => o.GeoObject?.GetType()));
            // Pins how the numeric When of an event becomes a DateTime.
            Assert.Equal(new DateTime(2013, 3, 30, 0, 1, 34), ((EventSsaObject)objects[1]).When);

            var details = objects.Select(o => new SSADetailViewModel(o)).ToList();
            // A person's title joins first and last name with the padding around ' Alex ' trimmed.
            // The Report event takes its title from What.Title.
            Assert.Equal(new[] { "Alex Sample", "Emergency", "Broken window", "Escape route", "Closed area" }, details.Select(d => d.ScreenTitle));
            // Panic and Report events get different data sources, while both shapes share one.
            Assert.Equal(new[] { typeof(SsaPersonDataSource), typeof(SsaEmergencyDataSource), typeof(SsaReportDataSource),
                                 typeof(SsaShapeDataSource), typeof(SsaShapeDataSource) }, details.Select(d => d.dataSource.GetType()));
            // Assert.Same: each data source holds the very object it was built from. IndexOf finds
            // the right one because every view model is a distinct instance.
            Assert.All(details, d => Assert.Same(objects[details.IndexOf(d)], d.dataSource.SsaObject));
            var person = (PersonSsaObject)objects[0];
            // Contacts are split by their Type. Single checks that exactly one lands in each list.
            Assert.Equal("alex@garvarel.test", SsaHelper.GetAllEmail(person).Single().Value);
            Assert.Equal("555-0100", SsaHelper.GetAllPhones(person).Single().Value);
        }
    }
}
