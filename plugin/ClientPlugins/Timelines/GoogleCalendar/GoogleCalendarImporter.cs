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

        public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
        {
            return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
                .SelectMany(a =>
                {
                    var dayStartShift = _globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();

                    var group = createGroup();
                    group.DisplayName = a.Title;
                    group.Color = a.Color;
                    group.SourceId = a.Id;
                    group.DisplayKey = group.DisplayName;
                    return a.CalendarEvents.Where(a => !a.IsAllDay && DateTimeHelper.FromUnshiftedDateTime(a.StartTime) < to.AsStartDate(dayStartShift) &&
                                                       DateTimeHelper.FromUnshiftedDateTime(a.EndTime) > from.AsStartDate(dayStartShift)).Select(a =>
                    {
                        var activity = createActivity();
                        activity.Group = group;
                        activity.AdditionalData = a.Description;
                        if (!a.IsAllDay)
                        {
                            activity.StartTime = a.StartTime < from ? from : a.StartTime;
                            activity.EndTime = a.EndTime > to ? to : a.EndTime;
                        }
                        else
                        {
                            activity.StartTime = from;
                            activity.EndTime = to;
                        }

                        activity.SourceId = a.Id;
                        activity.DisplayName = a.Summary + (string.IsNullOrEmpty(a.Location) ? "" : $" ({a.Location})");
                        activity.IsActive = true;
                        return activity;
                    });
                }).ToArray();
        }
    }
}
