using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common.Win32.COM;
using Newtonsoft.Json.Linq;
using Outlook;
using Xunit;

namespace Plugins.Tests
{
    public class OutlookCalendarTests
    {
        const string Type = OutlookCalendarLoaderPlugin.TimelineTypeName;

        static PluginHost Start(string calendarId = "CAL-1", bool useCategories = false)
        {
            // The stub is registered as the running "Outlook.Application". Only the folders with
            // DefaultItemType 1 are calendars; the Inbox has 0.
            MarshalEx.RegisterActiveObject("Outlook.Application", new Application(new List<MAPIFolder>
            {
                new MAPIFolder
                {
                    Name = "Mailbox", EntryID = "STORE", Folders =
                    {
                        new MAPIFolder { Name = "Inbox", EntryID = "INBOX" },
                        new MAPIFolder { Name = "Calendar", EntryID = "CAL-1", DefaultItemType = 1, Items =
                        {
                            Item("Standup", "12-14 09:00", "12-14 09:30", location: "Room 1"),
                            Item("Holiday", "12-14 00:00", "12-15 00:00", allDay: true),
                            Item("Deploy", "12-14 23:00", "12-15 01:00"),
                            Item("Review", "12-14 14:00", "12-14 15:00", categories: "Work, Red"),
                            Item("Planning", "12-13 10:00", "12-13 11:00")
                        } },
                        new MAPIFolder { Name = "Team", EntryID = "CAL-2", DefaultItemType = 1, Items = { Item("Lunch", "12-14 12:00", "12-14 13:00") } }
                    }
                }
            }));
            // The colour 0x3366CC shows as #3366CC. The id picks the folder through
            // GetFolderFromID, so an unknown id like "CAL-9" throws COMException.
            var calendars = new JArray(new JObject { ["Name"] = "Calendar", ["Color"] = 0x3366CC, ["OutlookCalendarId"] = calendarId });
            return TestHost.Start(new JObject
            {
                ["timelines"] = new JObject { ["t"] = new JObject { ["type"] = Type, ["properties"] = new JObject { ["OutlookCalendars"] = calendars, ["UseCategories"] = useCategories } } }
            });
        }

        /// <summary>
        /// The year is prefixed: "12-14 09:00" becomes 2026-12-14 09:00. The subject doubles as the
        /// EntryID, so subjects must stay unique.
        /// </summary>
        static AppointmentItem Item(string subject, string start, string end, string location = null, string categories = null, bool allDay = false) =>
            new AppointmentItem
            {
                EntryID = subject, Subject = subject, Location = location, Categories = categories, AllDayEvent = allDay,
                Start = DateTime.Parse("2026-" + start), End = DateTime.Parse("2026-" + end)
            };

        static readonly DateTime Day = new DateTime(2026, 12, 14);

        [Theory]
        [InlineData(false, "Review")]
        [InlineData(true, "Review (Tags: Work, Red)")]
        public void TheDayViewShowsTheChosenCalendarsDayClampedUnderItsGroup(bool useCategories, string review)
        {
            var lines = Start(useCategories: useCategories).DayView("t", Day, Day.AddDays(1), TimeSpan.FromSeconds(30));

            // Planning on the 13th and Team's Lunch are left out, and Deploy is cut at midnight.
            // Review's tags appear only with UseCategories.
            Assert.Equal(new[]
            {
                "2026-12-14 00:00 | 2026-12-15 00:00 | Calendar #3366CC | Holiday (inactive)",
                "2026-12-14 09:00 | 2026-12-14 09:30 | Calendar #3366CC | Standup (Location: Room 1)",
                "2026-12-14 14:00 | 2026-12-14 15:00 | Calendar #3366CC | " + review,
                "2026-12-14 23:00 | 2026-12-15 00:00 | Calendar #3366CC | Deploy"
            }, lines);
        }

        [Fact]
        public void TheFetcherListsTheDaysNewestFirst()
        {
            var lines = Start().Search("t", Day.AddDays(-1), Day.AddDays(1), null);

            // The first line is Deploy's part after midnight on the 15th, and Planning on the 13th
            // comes last.
            Assert.Equal(new[] { "Deploy", "Holiday (inactive)", "Deploy", "Review", "Standup (Location: Room 1)", "Planning" }, lines.Select(l => l.Split(" | ")[3]));
            Assert.StartsWith("2026-12-15 00:00 | 2026-12-15 01:00", lines.First());
        }

        [Fact]
        public void ACalendarMissingFromOutlookGivesTheLoadersError()
        {
            Assert.Equal(new[] { "error COMException: The operation failed. An object could not be found." },
                Start("CAL-9").DayView("t", Day, Day.AddDays(1), TimeSpan.FromSeconds(30)));
        }

        [Fact]
        public void TheWizardListsTheCalendarFoldersAndChecksTheEditedTimelines()
        {
            // The edited timeline uses CAL-2, so Team is checked and Calendar is not.
            var host = Start("CAL-2");
            var wizard = (AddOutlookCalendarSourceTimelineViewModel)host.Timelines.WizardFactories[Type]();
            wizard.State = new TimelineEditorWizardState { EditedTimeline = host.CreateTimeline("t") };

            wizard.OnViewLoaded(false);

            Assert.Equal(new[] { "Calendar CAL-1 False", "Team CAL-2 True" },
                wizard.OutlookCalendars.Select(c => $"{c.OutlookCalendarFolder.Name} {c.OutlookCalendarFolder.Id} {c.IsChecked}"));
            Assert.True(wizard.MultipleCalendars);
        }
    }
}
