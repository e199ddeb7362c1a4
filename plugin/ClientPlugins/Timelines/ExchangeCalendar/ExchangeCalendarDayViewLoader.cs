/*
 * Loads Exchange calendar activities for the day view on a pool thread and reports them through a
 * callback. For each requested timeline it sets credentials, imports events for the local time
 * window, keeps those that overlap the window and stores them in a per-timeline result. The
 * callback receives either the full results or the results gathered so far together with the
 * exception that stopped the load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ClientPlugins.Timelines.ExchangeCalendar;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
	public class ExchangeCalendarDayViewLoader : IDayViewLoader
	{
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly Office365Credentials credentials;
		private readonly Office365CalendarService office365CalendarService;
		private readonly IPE iIpe;
		private readonly GlobalAppSettings globalAppSettings;

		public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe, GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.credentials = credentials;
			office365CalendarService = office365CalenderService;
			this.iIpe = iIpe;
            this.globalAppSettings = globalAppSettings;
		}

		/// <summary>
		/// Only the keys of timelinesWithTimestamps are used. onLoadComplete runs on the worker
		/// thread, exactly once per call.
		/// </summary>
		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			ThreadHelper.QueueUserWorkItem(delegate
            {
				var result = new Dictionary<Timeline, DayViewLoadResult>();

				try
				{
					// The shift is read once and shared by every timeline in this load.
					var dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShiftAsTimeSpan();
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						var exchangeCalendarTimeline = (ExchangeCalendarTimeline)timeline;
						// Credentials are set again for each timeline, right before its import,
						// because each timeline carries its own options.
						credentials.SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
						var activities = ExchangeCalendarImporter.GetEvents(exchangeCalendarTimeline, () => timelineEntityFactory.Create<Group>(timeline), () => timelineEntityFactory.Create<Activity>(timeline), fromLocalTime, toLocalTime, office365CalendarService, iIpe.Decrypt, dayStartShift)
							.Where(a => a != null && !(a.StartTime > toLocalTime) && !(a.EndTime < fromLocalTime))
							.ToArray();

						// No folders are produced for this timeline type.
						result[timeline] = new DayViewLoadResult(activities, new Folder[0], null);
					}
				}
				catch (Exception e)
				{
					// Timelines imported before the failure stay in result. The return keeps the
					// success callback below from also firing.
					ApplicationLog.WriteError(e);
					onLoadComplete(result, e);
					return;
				}

                // Reached only when every timeline loaded without an exception.
                onLoadComplete(result, null);
			});
		}
	}
}
