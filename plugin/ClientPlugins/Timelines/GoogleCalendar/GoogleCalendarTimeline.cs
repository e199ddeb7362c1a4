/*
 * Defines a Timeline subclass that stores two Google Calendar settings in the inherited Properties
 * dictionary under string keys. Reads go through GetPropertyValueOrDefault while writes assign
 * directly into Properties, so each getter and setter pair must use the same key.
 */
using System;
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
            get => GetPropertyValueOrDefault<int>("groupColor");
            set => Properties["groupColor"] = value;
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>("calendarsToShow");
            // The key must match the getter's "calendarsToShow" exactly, or values written here
            // would never be read back.
            set => Properties["calendarsToShow"] = value;
        }
    }
}
