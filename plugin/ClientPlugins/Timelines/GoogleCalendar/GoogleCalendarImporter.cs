/*
 * Turns the calendars and events returned by the calendar service into timeline activities for a
 * time range. There is one group per calendar, and each event that is not all-day and overlaps the
 * range becomes an activity clipped to that range.
 */
using System;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarImporter
    {
        private readonly GoogleCalendarService _googleCalendarService;
        private readonly GlobalAppSettings _globalAppSettings;

        public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
        {
            _googleCalendarService = googleCalendarService;
            _globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// This method blocks on the service task through Result, so a service failure surfaces
        /// here as an AggregateException. It returns one flat array covering all calendars, and the
        /// Select lambdas run only when ToArray enumerates them.
        /// </summary>
        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(calendar =>
                {
                    // The day-start shift is read from a fresh settings snapshot for each
                    // calendar.
                    var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();

                    // One group is made for each calendar and shared by all of that calendar's
                    // activities. Its DisplayKey copies the calendar title.
                    var group = createGroup();
                    group.DisplayName = calendar.Title;
                    group.Color = calendar.Color;
                    group.SourceId = calendar.Id;
                    group.DisplayKey = group.DisplayName;
                    // This is an overlap test against the range. An event is kept when its
                    // unshifted start falls before the shifted start of to and its unshifted end
                    // falls after the shifted start of from.
                    return calendar.CalendarEvents.Where(calendarEvent => !calendarEvent.IsAllDay && DateTimeHelper.FromUnshiftedDateTime(calendarEvent.StartTime) < to.AsStartDate(dayStartShift) &&
                                                       DateTimeHelper.FromUnshiftedDateTime(calendarEvent.EndTime) > from.AsStartDate(dayStartShift)).Select(calendarEvent =>
                    {
                        var activity = createActivity();
                        activity.Group = group;
                        activity.AdditionalData = calendarEvent.Description;
                        if (!calendarEvent.IsAllDay)
                        {
                            // Times are clipped to the range. For example, an event from 08:00 to
                            // 10:00 with from 09:00 and to 17:00 becomes 09:00 to 10:00.
                            activity.StartTime = calendarEvent.StartTime < from ? from : calendarEvent.StartTime;
                            activity.EndTime = calendarEvent.EndTime > to ? to : calendarEvent.EndTime;
                        }
                        else
                        {
                            activity.StartTime = from;
                            activity.EndTime = to;
                        }

                        activity.SourceId = calendarEvent.Id;
                        // A location is added in parentheses only when present, so summary
                        // "Standup" with location "Room 2" becomes "Standup (Room 2)".
                        activity.DisplayName = calendarEvent.Summary + (string.IsNullOrEmpty(calendarEvent.Location) ? "" : $" ({calendarEvent.Location})");
                        activity.IsActive = true;
                        return activity;
                    });
                }).ToArray();
        }
    }
}
