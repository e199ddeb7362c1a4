/*
 * Loads Outlook calendar events for the day view on a queued work item and reports the results
 * through a callback. Each timeline is loaded and reported separately with a one-entry dictionary,
 * so a failing calendar does not stop the others. A failure is logged first and then reported as a
 * null result together with the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// Returns without waiting for the load; onLoadComplete is invoked later from the queued
        /// work item, once for each timeline rather than once in total. Only the dictionary's keys
        /// are used, and its timestamp values are never read.
        /// </summary>
        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        try
                        {
                            var outlookCalendarTimeline = (OutlookCalendarTimeline) timeline;
                            // The events cover exactly fromLocalTime to toLocalTime and come with
                            // an empty folder list; the day start shift is read from a fresh
                            // settings snapshot for each timeline.
                            onLoadComplete(new[] {timeline}.ToDictionary(a => a, _ => new DayViewLoadResult(OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), fromLocalTime, toLocalTime, globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan()), new Folder[0], null)), null);
                        }
                        catch (Exception e)
                        {
                            ApplicationLog.WriteError(e);

                            onLoadComplete(new[] {timeline}.ToDictionary(a => a, _ => (DayViewLoadResult) null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);

                    // Reports every timeline with a null result when an error escapes the
                    // per-timeline handling.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, _ => (DayViewLoadResult) null), e);
                }
            });
        }
    }
}
