using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CalendarWeb;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Views;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Plugins.Tests
{
    public class GoogleCalendarTests
    {
        /// <summary>
        /// One service and one port are shared by every test in the class. Only the token "good" is
        /// accepted. Colours come from colorId and are shown upper-cased: #a4bdfc becomes #A4BDFC.
        /// </summary>
        static readonly CalendarWebService Web = new CalendarWebService(FreePort(), JObject.Parse(@"{ 'google': { 'tokens': [ 'good' ],
            'colors': { '1': { 'background': '#a4bdfc' }, '2': { 'background': '#46d6db' } },
            'calendars': [
              { 'id': 'work', 'summary': 'Work', 'colorId': '1', 'events': [
                { 'id': 'a', 'summary': 'Standup', 'location': 'Room 4', 'start': { 'dateTime': '2026-12-14T09:00:00' }, 'end': { 'dateTime': '2026-12-14T09:15:00' } },
                { 'id': 'b', 'summary': 'Deploy', 'start': { 'dateTime': '2026-12-14T22:00:00' }, 'end': { 'dateTime': '2026-12-15T02:00:00' } },
                { 'id': 'c', 'summary': 'Holiday', 'start': { 'date': '2026-12-14' }, 'end': { 'date': '2026-12-15' } },
                { 'id': 'd', 'summary': 'Planning', 'start': { 'dateTime': '2026-12-16T10:00:00' }, 'end': { 'dateTime': '2026-12-16T11:00:00' } } ] },
              { 'id': 'home', 'summary': 'Home', 'colorId': '2', 'events': [
                { 'id': 'e', 'summary': 'Dentist', 'start': { 'dateTime': '2026-12-14T12:00:00' }, 'end': { 'dateTime': '2026-12-14T13:00:00' } } ] } ] } }"));

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The host with timeline "t" showing the calendars, its key's token stored as the plugin's sign-in reads it.</summary>
        static PluginHost Start(string token, params string[] calendars)
        {
            // A process-wide variable that points the plugin's calendar requests at the local
            // service.
            Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", Web.BaseAddress + "calendar/v3/");
            var host = TestHost.Start(JObject.FromObject(new { timelines = new { t = new { type = "GoogleCalendar", properties = new { calendarsToShow = calendars } } } }));
            // The token is stored under key "t", the timeline's name. It was issued now and
            // expires in 3600 s, so it is still valid during the test.
            new FileDataStore(host.Plugins.Single(p => p.Type.Name == "GoogleCalendarLoaderPlugin").Context.ContentDir, true)
                .StoreAsync("t", new TokenResponse { AccessToken = token, TokenType = "Bearer", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
            return host;
        }

        /// <summary>
        /// The date-only Holiday and Planning on the 16th are left out, and Deploy is cut at
        /// midnight. A calendar the service does not list gives no lines.
        /// </summary>
        [Theory]
        [InlineData("work,home", "2026-12-14 09:00 | 2026-12-14 09:15 | Work #A4BDFC | Standup (Room 4);2026-12-14 22:00 | 2026-12-15 00:00 | Work #A4BDFC | Deploy;2026-12-14 12:00 | 2026-12-14 13:00 | Home #46D6DB | Dentist")]
        [InlineData("gone", "")]
        public void TheDayViewShowsTheDaysTimedEventsOfTheChosenListedCalendars(string calendars, string expected)
        {
            var lines = Start("good", calendars.Split(',')).DayView("t", new DateTime(2026, 12, 14), new DateTime(2026, 12, 15), TimeSpan.FromSeconds(30));

            Assert.Equal(expected, string.Join(";", lines));
        }

        [Fact]
        public void ATokenTheServiceRefusesGivesTheError()
        {
            var lines = Start("stale", "work").DayView("t", new DateTime(2026, 12, 14), new DateTime(2026, 12, 15), TimeSpan.FromSeconds(30));

            Assert.Contains("Unauthorized", Assert.Single(lines));
        }

        [Fact]
        public void TheFetcherListsTheEventsDayByDayFromTheLastDay()
        {
            var lines = Start("good", "work").Search("t", new DateTime(2026, 12, 14), new DateTime(2026, 12, 16), null);

            // Days are listed from the last one back. Deploy appears once for each of the two days
            // it touches, and the date-only Holiday never appears.
            Assert.Equal(new[] { "Planning", "Deploy", "Deploy", "Standup (Room 4)" }, lines.Select(l => l.Split(" | ")[3]));
        }

        [Fact]
        public void TheWizardEditingATimelineWhoseCalendarsCannotBeListedShowsTheError()
        {
            var host = Start("stale", "work");
            var wizard = (AddGoogleCalendarTimelineViewModel)host.Timelines.WizardFactories[GoogleCalendarLoaderPlugin.TimelineTypeName]();
            wizard.State = new TimelineEditorWizardState { EditedTimeline = host.CreateTimeline("t") };

            wizard.OnViewLoaded(false);

            // The wizard lists the calendars in the background, so the test waits up to 30 s for
            // the error.
            Assert.True(SpinWait.SpinUntil(() => wizard.Error != null, TimeSpan.FromSeconds(30)));
            Assert.Contains("Unauthorized", wizard.Error.Message);
            Assert.False(wizard.ConnectionSuccessful);
        }
    }
}
