/*
 * Tests the event detail screen: paging between alerts from its pager view model, and the row
 * layout that EventDetailsDataSourceFactory builds for an alert and for each kind of event the
 * user creates. Both tests start by connecting a new user through Session. The alert test also
 * waits for the alerts on the home screen, because the pager is opened on an event already in the
 * list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GarvaRel.Shared.Model;
using GarvaRel.Shared.Model.Event;
using GarvaRel.Shared.Utils;
using GarvaRel.Shared.ViewModel;
using GarvaRel.Shared.ViewModel.CellsViewModel;
using GarvaRel.Stubs.Platform;
using Xunit;

namespace GarvaRel.Tests
{
    // The event details pager and the rows of each kind of event.
    public class EventDetailTests
    {
        [Fact]
        public async Task AnAlertOpensWithItsRowsAndThePagerMovesToTheNextEvent()
        {
            await Session.ConnectNewUserAsync();
            var published = AlertSession.Publish("Flood warning");
            var home = AlertSession.OpenHome();
            await AlertSession.WaitForAlertAsync(home, published.Title);
            // Both alerts must be on home first, so the pager holds two events and the drill has a
            // neighbour to move to.
            var drill = await AlertSession.WaitForAlertAsync(home, "Fire drill in building A");

            EventDetailViewModel pager = null;
            // WaitForCallbackAsync hands the action a callback and returns what that callback
            // receives; here that is the event the pager opens after moving.
            var loaded = await AlertSession.WaitForCallbackAsync<IEvent>(load =>
            {
                // The second constructor argument is called with the event to open, so the event
                // reached by paging is passed to load.
                pager = Screen.Attach(new EventDetailViewModel(() => { }, (ev, api) => load(ev), drill.Id, drill.Type));
                Assert.Same(drill, pager.CurrentEvent);
                // The drill's place in the list is not fixed, so the pager moves whichever way is
                // enabled; either way it lands on the published alert.
                if (pager.IsDownButtonEnabled) pager.GetNextEvent(); else pager.GetPrevEvent();
            }, "the other event");
            var rows = EventDetailsDataSourceFactory.DataSourceFactory(drill).Rows;

            Assert.Equal(published.Title, ((Alert)loaded).Title);
            // CurrentPosition is zero-based, so the title shows it plus one out of the two alerts,
            // for example 2 of 2 when the pager sits on the second.
            Assert.Equal(string.Format(Res.strings.of_format, pager.CurrentPosition + 1, 2), pager.ActionBarTitle);
            // The drill alert's layout: a header, category and one-liner, two disclosure rows, a
            // subtitle, then one attachment row per attachment.
            Assert.Equal(new[] { GeneralRowType.HeaderCell, GeneralRowType.CategoryCell, GeneralRowType.OneLinerCell, GeneralRowType.DisclosureCell,
                                 GeneralRowType.DisclosureCell, GeneralRowType.SubTitleCell, GeneralRowType.AlertAttachmentCell, GeneralRowType.AlertAttachmentCell },
                         rows.Select(r => r.RowType));
            // The two disclosure rows open a map and a URL, in that order.
            Assert.Equal(new[] { DisclosureCellViewModel.DisclosureRowType.Map, DisclosureCellViewModel.DisclosureRowType.Url },
                         rows.OfType<DisclosureCellViewModel>().Select(r => r.DisclosureType));
            Assert.Equal("assembly-point.png", rows.OfType<AlertAttachmentViewModel>().First().AttachmentFromAlert.MainFileName);
            home.OnPause();
        }

        [Fact]
        public async Task TheUsersOwnEventsOpenWithTheirRows()
        {
            await Session.ConnectNewUserAsync();
            var connection = OrganizationConnection.Instance;
            var categories = connection.EventCategories;
            // Each event wraps a Report in the organization's matching category; the report takes
            // the first report category the configuration offers.
            var report = new ReportEvent(connection.OrganizationId, new Report(categories.Reports.First(), "A broken window"));
            var emergency = new EmergencyEvent(connection.OrganizationId, new Report(categories.Panic, "", null) { Title = Res.strings.emergency }, false);
            var checkin = new CheckinEvent(connection.OrganizationId, new Report(categories.Checkin, string.Empty) { Title = Res.strings.checked_in });
            var tracking = new TrackingEvent(connection.OrganizationId, TimeSpan.FromMinutes(30));
            foreach (var ev in new OrganizationRelatedEvent[] { report, emergency, checkin, tracking })
            {
                await connection.Events.AddEvent(ev);
            }

            // The pager opens directly on the emergency by its id and type, with callbacks that do
            // nothing.
            var pager = Screen.Attach(new EventDetailViewModel(() => { }, (ev, api) => { }, emergency.Id, EventType.Emergency));

            Assert.Equal(Res.strings.emergency, pager.CurrentEventBackButtonTitle);
            Assert.Equal(new[] { GeneralRowType.HeaderCell, GeneralRowType.OneLinerCell, GeneralRowType.MapCell }, RowTypes(report));
            Assert.Equal(new[] { GeneralRowType.HeaderCell, GeneralRowType.OneLinerCell, GeneralRowType.MapCell }, RowTypes(emergency));
            // Unlike the others, a check-in has no one-liner row between its header and its map.
            Assert.Equal(new[] { GeneralRowType.HeaderCell, GeneralRowType.MapCell }, RowTypes(checkin));
            Assert.Equal(new[] { GeneralRowType.HeaderCell, GeneralRowType.OneLinerCell, GeneralRowType.MapCell }, RowTypes(tracking));
        }

        /// <summary>
        /// Flattens the rows to an array so Assert.Equal compares the sequence of row types element
        /// by element.
        /// </summary>
        private static GeneralRowType[] RowTypes(IEvent ev)
        {
            return EventDetailsDataSourceFactory.DataSourceFactory(ev).Rows.Select(r => r.RowType).ToArray();
        }
    }
}
