/*
 * Fetches the activities of an Exchange calendar timeline for a range of day numbers and returns
 * them ordered by end time. The day start shift is read from the global settings. Credentials are
 * taken from the timeline's options, and then ExchangeCalendarImporter is asked for the events.
 * Because the method uses yield, none of this work starts until the caller begins enumerating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class ExchangeCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly Office365Credentials credentials;
        private readonly Office365CalendarService office365CalendarService;
        private readonly IPE iIpe;
        private readonly GlobalAppSettings globalAppSettings;

        public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.credentials = credentials;
            office365CalendarService = office365CalenderService;
            this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;
        }

        /// <summary>
        /// The range covers whole days. Both startDate and endDate are included, because the upper
        /// bound is the shifted start of the day after endDate.
        /// </summary>
        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
        {
            var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();
            // The cast throws InvalidCastException for any timeline that is not an
            // ExchangeCalendarTimeline. Credentials are set before the import so that the fetch
            // uses this timeline's options.
            credentials.SetGlobalCredentialsFromTimelineOptions((ExchangeCalendarTimeline)timeline);
            // The factories create Group and Activity entities bound to this timeline.
            // iIpe.Decrypt is passed as a delegate, so the importer decides when to call it.
            var activities = from record in ExchangeCalendarImporter.GetEvents((ExchangeCalendarTimeline)timeline, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline),
                    startDate.AsStartDateTime(dayStartShift), (endDate + 1).AsStartDateTime(dayStartShift), office365CalendarService, iIpe.Decrypt, dayStartShift)
                orderby record.EndTime
                select record;

            foreach (var activity in activities)
            {
                yield return activity;
            }
        }
    }
}
