/*
 * Lists Outlook calendar activities for a range of integer dates, newest first, as a lazy
 * sequence. Each date becomes a day window that honours the configured day start shift. The
 * importer fetches that day's events, and they are yielded in descending end time before the loop
 * moves to the earlier day.
 */
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GlobalAppSettings globalAppSettings;

        public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.globalAppSettings = globalAppSettings;
        }

        #region Implementation of IActivityFetcher
        /// <summary>
        /// This runs only when the sequence is enumerated, so the settings snapshot is read at the
        /// first MoveNext. If startDate is greater than endDate, the loop never runs and the
        /// sequence is empty.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var dayStartShiftTimespan = globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();

            for (var date = endDate; date >= startDate; --date)
            {
                // The window runs from this date's shifted start to the next date's shifted start,
                // so consecutive days meet with no gap or overlap. Both casts throw
                // InvalidCastException if the timeline is not an OutlookCalendarTimeline.
                var activities = OutlookCalendarImporter.GetEvents(((OutlookCalendarTimeline) timeline).OutlookCalendars,
                                                                   ((OutlookCalendarTimeline) timeline).UseCategories,
                                                                   () => timelineEntityFactory.Create<Group>(timeline),
                                                                   () => timelineEntityFactory.Create<Activity>(timeline),
                                                                   date.AsStartDateTime(dayStartShiftTimespan),
                                                                   (date + 1).AsStartDateTime(dayStartShiftTimespan),
                                                                   dayStartShiftTimespan);

                foreach (var activity in activities.OrderByDescending(a => a.EndTime))
                    yield return activity;
            }
        }
        #endregion Implementation of IActivityFetcher
    }
}
