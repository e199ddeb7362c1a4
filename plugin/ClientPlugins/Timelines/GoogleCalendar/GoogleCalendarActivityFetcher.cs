/*
 * Returns calendar events for a range of day numbers, newest day first, by asking the importer for
 * one day at a time and sorting each day's events by end time, latest first. The importer gets
 * factory callbacks bound to the timeline for the groups and activities it builds, and each day's
 * window is moved by the global day-start shift.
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

namespace ClientPlugins.Timelines.GoogleCalendar
{
	public class GoogleCalendarActivityFetcher : IActivityFetcher
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GoogleCalendarImporter googleCalendarImporter;
		private readonly GlobalAppSettings globalAppSettings;

		public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.googleCalendarImporter = googleCalendarImporter;
			this.globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData)
		{
			// Read once, before the loop, so every day in the range uses the same shift.
			var dayStartShift = globalAppSettings.GetSnapshot(null, true).GetDayStartShiftAsTimeSpan();
			var date = endDate;
			// Both ends are inclusive: endDate 5 and startDate 3 query days 5, 4 and 3, and
			// nothing is returned if startDate exceeds endDate.
			while (date >= startDate)
			{
				// The window runs from this day's shifted start to the next day's shifted start;
				// the cast throws if the timeline is not a GoogleCalendarTimeline.
				var events = googleCalendarImporter.GetEvents(
					((GoogleCalendarTimeline)timeline).TimelineKey,
					() => timelineEntityFactory.Create<Group>(timeline),
					() => timelineEntityFactory.Create<Activity>(timeline),
					((GoogleCalendarTimeline)timeline).CalendarsToShow,
					WindowsDayStartShiftHelper.AsStartDateTime(date, dayStartShift),
					WindowsDayStartShiftHelper.AsStartDateTime(date + 1, dayStartShift));
				
				foreach (var item in events.OrderByDescending(a => a.EndTime))
				{
					yield return item;
				}
				
				date--;
			}
		}
	}
}
