using Google.Apis.Calendar.v3.Data;
using System;
using System.Globalization;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    /// <summary>
    /// Plugin-side copy of a Google Calendar event, with all-day and timed events brought to one
    /// DateTime shape.
    /// </summary>
    public class CalendarEvent
    {
        /// <summary>
        /// Calendar Event Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Calendar Event Start Time
        /// </summary>
        public DateTime StartTime { get; set; }

        /// <summary>
        /// Calendar Event End Time
        /// </summary>
        public DateTime EndTime { get; set; }

        /// <summary>
        /// Calendar Event Title
        /// </summary>
        public string Summary { get; set; }

        /// <summary>
        /// Calendar Event Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Calendar Event Location
        /// </summary>
        public string Location { get; set; }

        /// <summary>
        /// Calendar Event is all day
        /// </summary>
        public bool IsAllDay { get; set; }

        /// <summary>
        /// Converts a google Event to a Calendar event
        /// </summary>
        public static CalendarEvent FromGoogleEvent(Event googleEvent)
        {
            // An event counts as all-day only when its start has no DateTime. Google then sends
            // Start.Date as a date-only string. Start and End must both be non-null.
            var calendarEvent = new CalendarEvent
            {
                Id = googleEvent.Id,
                Summary = googleEvent.Summary,
                Description = googleEvent.Description,
                Location = googleEvent.Location,
                IsAllDay = googleEvent.Start.DateTime == null
            };

            // Date-only values are parsed as midnight with Kind Unspecified. Any other format
            // throws FormatException. For all-day events Google's end date is exclusive, so a
            // one-day event ends at midnight of the next day.
            calendarEvent.StartTime = (googleEvent.Start.DateTime != null) ? googleEvent.Start.DateTime.Value : DateTime.ParseExact(googleEvent.Start.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            calendarEvent.EndTime = (googleEvent.End.DateTime != null) ? googleEvent.End.DateTime.Value : DateTime.ParseExact(googleEvent.End.Date, "yyyy-MM-dd", CultureInfo.InvariantCulture);

            return calendarEvent;
        }
    }
}
