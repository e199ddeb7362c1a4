/*
 * Timeline subclass whose settings live in the base Properties dictionary under keys taken from
 * nameof, giving them typed accessors with defaults.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;
using System.Collections.Generic;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarTimeline : Timeline
    {
        public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }

        public List<OutlookCalendar> OutlookCalendars
        {
            get
            {
                // On the first read the new empty list is stored back through the setter, so later
                // reads return that same list and changes to it stay on the timeline.
                return GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ?? (OutlookCalendars = new List<OutlookCalendar>());
            }
            set => Properties[nameof(OutlookCalendars)] = value;
        }

        public bool UseCategories
        {
            // Reads as nullable bool so a missing key yields null; false is then written back and
            // returned.
            get => GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = false);
            set => Properties[nameof(UseCategories)] = value;
        }
    }
}
