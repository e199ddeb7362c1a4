using System.Collections.Generic;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Holds one calendar's id, title and colour together with its converted events.
    /// </summary>
    public class CalendarGroup
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public int Color { get; set; }

        /// <summary>
        /// List of events in a calendar. These Events contain information about start, end and description.
        /// </summary>
        public CalendarEvent[] CalendarEvents { get; set; }
    }
}
