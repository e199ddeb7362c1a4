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
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;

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

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			ThreadHelper.QueueUserWorkItem(delegate
            {
				var result = new Dictionary<Timeline, DayViewLoadResult>();

				foreach (var timeline in timelinesWithTimestamps.Keys)
				{
					var activities = office365CalendarService.GetRecords(timeline, TimeSpan.FromTicks(fromLocalTime.Ticks).TotalDays - 1, TimeSpan.FromTicks(toLocalTime.Ticks).TotalDays + 1, CancellationToken.None)
						.Where(a => a != null && !(a.StartTime > toLocalTime) && !(a.EndTime < fromLocalTime))
						.Select(a => timelineEntityFactory.Create<Activity>(timeline))
						.ToArray();

					result[timeline] = new DayViewLoadResult(activities, new Folder[0], null);
				}

                onLoadComplete(result, null);
			});
		}
	}
}
