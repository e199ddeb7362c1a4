using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using CalendarWeb;
using Exchange365WS;
using Finkit.ManicTime.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Plugins.Tests
{
    public class ExchangeCalendarTests : IDisposable
    {
        // UTC times near noon: turned local, on the same day in the zones from UTC-10 to UTC+11; "On call" covers that day.
        const string Events = @"[
 { Id: 'e1', Subject: 'Standup', IsAllDay: false, Location: { DisplayName: 'Room 1' }, Categories: [ 'Team' ], Start: { DateTime: '2026-12-14T12:00:00' }, End: { DateTime: '2026-12-14T12:15:00' } },
 { Id: 'e2', Subject: 'On call', IsAllDay: false, Location: { DisplayName: '' }, Categories: [], Start: { DateTime: '2026-12-13T12:00:00' }, End: { DateTime: '2026-12-15T12:00:00' } },
 { Id: 'e3', Subject: 'Conference', IsAllDay: true, Location: { DisplayName: 'Hall' }, Categories: [ 'Travel', 'Work' ], Start: { DateTime: '2026-12-14T00:00:00' }, End: { DateTime: '2026-12-16T00:00:00' } },
 { Id: 'e4', Subject: 'Offsite', IsAllDay: true, Location: { DisplayName: '' }, Categories: [], Start: { DateTime: '2026-12-13T00:00:00' }, End: { DateTime: '2026-12-15T00:00:00' } },
 { Id: 'e5', Subject: 'Review', IsAllDay: false, Location: { DisplayName: 'Room 3' }, Categories: [], Start: { DateTime: '2026-12-15T12:00:00' }, End: { DateTime: '2026-12-15T13:00:00' } } ]";

        readonly CalendarWebService web;
        readonly int port;

        public ExchangeCalendarTests()
        {
            // Port 0 lets the system pick a free loopback port. The listener is stopped so the
            // calendar service can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The Office365 events are served only for "token-ann"; "token-eve" is unknown and
            // gets Unauthorized.
            web = new CalendarWebService(port, new JObject { ["office365"] = new JObject { ["token-ann"] = JArray.Parse(Events) } });
            // Mailboxes is static and shared by every test. The Exchange timeline's stored
            // password must decrypt to this one; WrongPassword's must not.
            ExchangeServicePortTypeClient.Mailboxes = new Dictionary<string, Mailbox>
            {
                ["bob@example.com"] = new Mailbox
                {
                    Password = "s3cret",
                    Items = new[]
                    {
                        Item("m1", "Planning", "2026-12-14T10:00:00", "2026-12-14T11:30:00", location: "Room 2", categories: new[] { "Project" }),
                        Item("m2", "Holiday", "2026-12-14T00:00:00", "2026-12-15T00:00:00", allDay: true),
                        Item("m3", "Dinner", "2026-12-14T23:00:00", "2026-12-15T01:00:00"),
                        Item("m4", "Retro", "2026-12-16T09:00:00", "2026-12-16T10:00:00"),
                    }
                }
            };
        }

        public void Dispose() => web.Dispose();

        /// <summary>
        /// "Z" marks the text as UTC, so it converts to local time: "2026-12-14T12:00" at UTC+2
        /// gives "2026-12-14 14:00".
        /// </summary>
        static string Local(string utc) => DateTime.Parse(utc + "Z").ToString("yyyy-MM-dd HH:mm");

        // Written in local time (an all-day event starts at local midnight), stored in UTC.
        static CalendarItemType Item(string id, string subject, string start, string end, bool allDay = false, string location = null, string[] categories = null) =>
            new CalendarItemType { ItemId = new ItemIdType { Id = id }, Subject = subject, Start = DateTime.Parse(start).ToUniversalTime(), End = DateTime.Parse(end).ToUniversalTime(), IsAllDayEvent = allDay, Location = location, Categories = categories };

        PluginHost Start(string dayStartShift = "00:00") => TestHost.Start(JObject.Parse($@"{{
  settings: {{ DayStartShift: '{dayStartShift}', Office365CalendarAddress: 'http://127.0.0.1:{port}/api/v2.0/' }},
  timelines: {{
    Office365: {{ type: 'ExchangeCalendar', properties: {{ AccessToken: 'token-ann', ValidUntilUtc: '2099-01-01T00:00:00Z' }} }},
    BadToken: {{ type: 'ExchangeCalendar', properties: {{ AccessToken: 'token-eve', ValidUntilUtc: '2099-01-01T00:00:00Z' }} }},
    Exchange: {{ type: 'ExchangeCalendar', properties: {{ username: 'bob@example.com', password: 'czNjcmV0' }} }},
    WrongPassword: {{ type: 'ExchangeCalendar', properties: {{ username: 'bob@example.com', password: 'd3Jvbmc=' }} }},
    NoCredentials: {{ type: 'ExchangeCalendar' }} }} }}"));

        /// <summary>
        /// One day, 2026-12-14 to 2026-12-15, with a 30-second limit.
        /// </summary>
        static string[] DayView(PluginHost host, string timeline) =>
            host.DayView(timeline, new DateTime(2026, 12, 14), new DateTime(2026, 12, 15), TimeSpan.FromSeconds(30)).ToArray();

        [Fact]
        public void AnOffice365TimelineShowsTheDaysEventsWithItsStoredToken()
        {
            // "On call" spans three days and is clamped to the whole day. The all-day Conference
            // is clamped too and marked inactive.
            Assert.Equal(new[]
            {
                $"{Local("2026-12-14T12:00")} | {Local("2026-12-14T12:15")} | ExchangeCalendarKey #F33633 | Standup (Location: Room 1) (Tags: Team)",
                "2026-12-14 00:00 | 2026-12-15 00:00 | ExchangeCalendarKey #F33633 | On call",
                "2026-12-14 00:00 | 2026-12-15 00:00 | ExchangeCalendarKey #F33633 | Conference (Location: Hall) (Tags: Travel, Work) (inactive)",
            }, DayView(Start(), "Office365"));
        }

        [Fact]
        public void ALegacyTimelineShowsItsMailboxsEventsWithTheDecryptedPassword()
        {
            // Dinner is cut at midnight, and Retro on the 16th is left out. The all-day Holiday
            // comes first and is marked inactive.
            Assert.Equal(new[]
            {
                "2026-12-14 00:00 | 2026-12-15 00:00 | ExchangeCalendarKey #F33633 | Holiday (inactive)",
                "2026-12-14 10:00 | 2026-12-14 11:30 | ExchangeCalendarKey #F33633 | Planning (Location: Room 2) (Tags: Project)",
                "2026-12-14 23:00 | 2026-12-15 00:00 | ExchangeCalendarKey #F33633 | Dinner",
            }, DayView(Start(), "Exchange"));
        }

        [Fact]
        public void TheActivityFetcherEnumeratesTheRangeOfShiftedDaysByEndTime()
        {
            // With days starting at 02:00, clamping uses the shifted bounds: the Conference, 12-14
            // to 12-16, shows from 02:00 to 02:00.
            var lines = Start("02:00").Search("Office365", new DateTime(2026, 12, 14), new DateTime(2026, 12, 15), null);

            Assert.Equal(new[]
            {
                $"{Local("2026-12-14T12:00")} | {Local("2026-12-14T12:15")} | ExchangeCalendarKey #F33633 | Standup (Location: Room 1) (Tags: Team)",
                $"2026-12-14 02:00 | {Local("2026-12-15T12:00")} | ExchangeCalendarKey #F33633 | On call",
                $"{Local("2026-12-15T12:00")} | {Local("2026-12-15T13:00")} | ExchangeCalendarKey #F33633 | Review (Location: Room 3)",
                "2026-12-14 02:00 | 2026-12-16 02:00 | ExchangeCalendarKey #F33633 | Conference (Location: Hall) (Tags: Travel, Work) (inactive)",
            }, lines);
        }

        [Theory]
        [InlineData("NoCredentials", "error Exception: Cannot done")]
        [InlineData("WrongPassword", "error Exception: Response error ErrorAccessDenied")]
        [InlineData("BadToken", "error AggregateException: One or more errors occurred. (Unauthorized")]
        public void ATimelineThatCannotSignInGivesTheError(string timeline, string error)
        {
            // Each failure comes back as the only line of the day view.
            Assert.StartsWith(error, Assert.Single(DayView(Start(), timeline)));
        }
    }
}
