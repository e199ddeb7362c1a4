/*
 * Turns calendar entries into activities for a time range, reading them from one of two services,
 * depending on what the timeline stores. GetEvents uses the username/password service when both
 * properties exist. Otherwise it uses the Office 365 service when an access token is set. If
 * neither applies, it throws. Each GetActivities overload handles one item type with the same
 * rules. It puts every activity in a single new group, drops all-day items that don't start on the
 * requested day, and clips timed items to the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Plugins;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public static class ExchangeCalendarImporter
    {
        public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
        {
            // A stored password with no username falls through to the access-token check rather
            // than failing here.
            if (timeline.Properties.TryGetValue("password", out var password))
            {
                if (timeline.Properties.TryGetValue("username", out var username))
                {
                    // Property values are cast to string, and the password is decrypted through
                    // the caller's delegate before the request.
                    var calendarItems = ExchangeCalendarService.GetCalendarItems((string)username, decryptPassword((string)password), from, to);
                    return GetActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
                }
            }

            if (timeline.AccessToken != null)
            {
                // Result blocks the calling thread until the asynchronous request finishes, and
                // any failure surfaces wrapped in an AggregateException.
                var office365Items = office365CalenderService.GetCalendarItems(from, to, timeline).Result;
                return GetActivities(getNewActivity, getNewGroup, office365Items, from, to, dayStartShift);
            }

            throw new Exception("Cannot done");
        }

        private static Activity[] GetActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, Office365CalendarItem[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var activities = new List<Activity>();
            // One group is created per call and shared by every activity returned, so all items
            // show under the same key and colour.
            var group = getNewGroup();
            group.SourceId = "ExchangeCalendarKey";
            group.DisplayName = "ExchangeCalendarKey";
            group.DisplayKey = group.DisplayName;
            // The colour is RGB (243, 54, 51).
            group.Color = ColorHelper.RgbValuesToColor(0xf3, 0x36, 0x33);

            for (var i = 0; i < calendarItems.Length; i++)
            {
                var item = calendarItems[i];
                // An all-day item is kept only when its start equals the value GetShiftedTime
                // gives for from. Here the Office 365 start is compared as is, while the legacy
                // overload converts its start to local time first.
                if (item.isAllDay && from.GetShiftedTime(dayStartShift) != item.start.dateTime)
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.SourceId = item.id;
                // For example, subject "Standup", location "Room 1" and categories ["A","B"] give
                // "Standup (Location: Room 1) (Tags: A, B)". An empty location or an empty tag
                // list adds nothing.
                activity.DisplayName = item.subject + (!string.IsNullOrEmpty(item.location.displayName) ? $" (Location: {item.location.displayName})" : "") + (item.categories != null && item.categories.Count > 0 ? $" (Tags: {string.Join(", ", item.categories)})" : "");
                activity.Group = group;
                // AdditionalData keeps the bare subject, without the location and tag suffixes.
                activity.AdditionalData = item.subject;

                if (!item.isAllDay)
                {
                    // Times are clipped to the range. With from 9:00, to 9:45 and an item from
                    // 8:30 to 10:00, the activity runs from 9:00 to 9:45.
                    activity.StartTime = from > item.start.dateTime.ToLocalTime() ? from : item.start.dateTime.ToLocalTime();
                    activity.EndTime = to < item.end.dateTime.ToLocalTime() ? to : item.end.dateTime.ToLocalTime();
                }
                else
                {
                    // All-day items span the whole requested range and are marked inactive instead
                    // of using their own times.
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }

                activities.Add(activity);
            }

            return activities.ToArray();
        }


        /// <summary>
        /// This mirrors the Office 365 overload for legacy items. The id comes from ItemId.Id, and
        /// the categories are an array.
        /// </summary>
        private static Activity[] GetActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] calendarItems, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            var activities = new List<Activity>();
            var group = getNewGroup();
            group.SourceId = "ExchangeCalendarKey";
            group.DisplayName = "ExchangeCalendarKey";
            group.DisplayKey = group.DisplayName;
            group.Color = ColorHelper.RgbValuesToColor(0xf3, 0x36, 0x33);

            for (var i = 0; i < calendarItems.Length; i++)
            {
                var item = calendarItems[i];
                if (item.IsAllDayEvent && from.GetShiftedTime(dayStartShift) != item.Start.ToLocalTime())
                {
                    continue;
                }

                var activity = getNewActivity();
                activity.SourceId = item.ItemId.Id;
                activity.DisplayName = item.Subject +
                                        (!string.IsNullOrEmpty(item.Location) ? $" (Location: {item.Location})" : "") +
                                        (item.Categories != null && item.Categories.Length > 0 ? $" (Tags: {string.Join(", ", item.Categories)})" : "");
                activity.Group = group;
                activity.AdditionalData = item.Subject;

                if (!item.IsAllDayEvent)
                {
                    activity.StartTime = from > item.Start.ToLocalTime() ? from : item.Start.ToLocalTime();
                    activity.EndTime = to < item.End.ToLocalTime() ? to : item.End.ToLocalTime();
                }
                else
                {
                    activity.StartTime = from;
                    activity.EndTime = to;
                    activity.IsActive = false;
                }

                activities.Add(activity);
            }

            return activities.ToArray();
        }
    }
}
