using System;
using System.Collections.Concurrent;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public const string GoogleCalendarTimelineSource = GoogleCalendarLoaderPlugin.SourceTypeName;
        public const string GoogleCalendarTimelineSourceType = GoogleCalendarLoaderPlugin.TimelineTypeName;

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public int GroupColor
        {
            get => this.GetPropertyValueOrDefault<int>("groupColor");
            set => ((ConcurrentDictionary<string, object>)Properties)["groupColor"] = value;
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>("calendarsToShow");
            set => ((ConcurrentDictionary<string, object>)Properties)["calendarsToShow"] = value;
        }
    }
}
