using System;
using System.Collections.Generic;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShift;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    /// <summary>Reads the calendar folders and appointments of the running Outlook through late-bound calls.</summary>
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// Folders whose default item type is the appointment value are treated as calendars.
        /// </summary>
        private const int OlAppointmentItem = 1;

        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            var calendarFolders = new List<OutlookCalendarFolder>();
            AddCalendarFolders(GetNamespace().Folders, calendarFolders);
            return calendarFolders;
        }

        /// <summary>
        /// Recurses through every subfolder, so calendars nested at any depth are found.
        /// </summary>
        private static void AddCalendarFolders(dynamic folders, List<OutlookCalendarFolder> calendarFolders)
        {
            foreach (var folder in folders)
            {
                if ((int)folder.DefaultItemType == OlAppointmentItem)
                    calendarFolders.Add(new OutlookCalendarFolder { Name = (string)folder.Name, Id = (string)folder.EntryID });
                AddCalendarFolders(folder.Folders, calendarFolders);
            }
        }

        public static Activity[] GetEvents(List<OutlookCalendar> calendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var session = GetNamespace();
            var activities = new List<Activity>();
            foreach (var calendar in calendars)
            {
                var group = getNewGroup();
                group.SourceId = calendar.OutlookCalendarId;
                group.DisplayName = calendar.Name;
                group.DisplayKey = group.DisplayName;
                group.Color = calendar.Color;

                var items = session.GetFolderFromID(calendar.OutlookCalendarId).Items;
                // Items are sorted by start before recurrences are enabled, so that recurring
                // appointments come back as individual occurrences.
                items.Sort("[Start]");
                items.IncludeRecurrences = true;
                // Overlap filter: keeps items that start before to and end after from. Both bounds
                // are formatted with the current culture's short date and time pattern.
                foreach (var item in items.Restrict($"[Start] < '{to:g}' AND [End] > '{from:g}'"))
                {
                    DateTime start = item.Start;
                    DateTime end = item.End;
                    bool isAllDay = item.AllDayEvent;
                    // An all-day item is kept only if it starts exactly at the shifted start of
                    // from. A multi-day all-day item that began on an earlier day is skipped.
                    if (isAllDay && from.GetShiftedTime(dayStartShift) != start)
                        continue;

                    string subject = item.Subject;
                    string location = item.Location;
                    string categories = item.Categories;
                    var activity = getNewActivity();
                    activity.SourceId = item.EntryID;
                    activity.DisplayName = subject +
                                           (!string.IsNullOrEmpty(location) ? $" (Location: {location})" : "") +
                                           (useCategories && !string.IsNullOrEmpty(categories) ? $" (Tags: {categories})" : "");
                    activity.Group = group;
                    activity.AdditionalData = subject;

                    // Timed items are clipped to the range. All-day items span the whole range and
                    // are marked inactive.
                    if (!isAllDay)
                    {
                        activity.StartTime = from > start ? from : start;
                        activity.EndTime = to < end ? to : end;
                    }
                    else
                    {
                        activity.StartTime = from;
                        activity.EndTime = to;
                        activity.IsActive = false;
                    }

                    activities.Add(activity);
                }
            }

            return activities.ToArray();
        }

        /// <summary>
        /// Attaches to an already running Outlook through late-bound calls and does not start one.
        /// </summary>
        private static dynamic GetNamespace() => ((dynamic)MarshalEx.GetActiveObject("Outlook.Application")).GetNamespace("MAPI");
    }
}
