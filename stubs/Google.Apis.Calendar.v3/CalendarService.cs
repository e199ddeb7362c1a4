// Stand-in for Google.Apis.Calendar.v3, the Google Calendar v3 client, which no registry here serves:
// the members that the Google calendar timeline calls. Its requests go through the served Google.Apis
// core (BaseClientService, ClientServiceRequest). The address is Google's unless the environment
// variable GOOGLE_CALENDAR_BASE_URI names another (the calendar web services stand-in on this machine).
using System;
using System.Collections.Generic;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService : BaseClientService
    {
        public CalendarService(Initializer initializer) : base(initializer)
        {
            Colors = new ColorsResource(this);
            CalendarList = new CalendarListResource(this);
            Events = new EventsResource(this);
        }

        public override string Name => "calendar";
        public override string BaseUri => BaseUriOverride ?? Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI") ?? "https://www.googleapis.com/calendar/v3/";
        public override string BasePath => "calendar/v3/";
        /// <summary>
        /// Null here, whereas the real service names a batch address, so batched requests cannot be
        /// built.
        /// </summary>
        public override string BatchUri => null;
        public override string BatchPath => null;
        public override IList<string> Features => Array.Empty<string>();

        public ColorsResource Colors { get; }
        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    /// <summary>A GET request of the service on a path relative to its address.</summary>
    public class CalendarRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        readonly string restPath;

        public CalendarRequest(IClientService service, string restPath) : base(service)
        {
            this.restPath = restPath;
            InitParameters();
        }

        public override string MethodName => restPath;
        public override string HttpMethod => "GET";
        public override string RestPath => restPath;

        /// <summary>
        /// Only the path parameter is marked required, as in the real request.
        /// </summary>
        protected void AddParameter(string name, string type) =>
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = type == "path", ParameterType = type });
    }

    public class ColorsResource
    {
        readonly IClientService service;
        public ColorsResource(IClientService service) { this.service = service; }
        public CalendarRequest<Data.Colors> Get() => new CalendarRequest<Data.Colors>(service, "colors");
    }

    public class CalendarListResource
    {
        readonly IClientService service;
        public CalendarListResource(IClientService service) { this.service = service; }
        public CalendarRequest<Data.CalendarList> List() => new CalendarRequest<Data.CalendarList>(service, "users/me/calendarList");
    }

    public class EventsResource
    {
        readonly IClientService service;
        public EventsResource(IClientService service) { this.service = service; }
        public ListRequest List(string calendarId) => new ListRequest(service, calendarId);

        /// <summary>The events of a calendar that end after TimeMin and start before TimeMax.</summary>
        public class ListRequest : CalendarRequest<Data.Events>
        {
            public ListRequest(IClientService service, string calendarId) : base(service, "calendars/{calendarId}/events")
            {
                CalendarId = calendarId;
                AddParameter("calendarId", "path");
                AddParameter("timeMin", "query");
                AddParameter("timeMax", "query");
                AddParameter("singleEvents", "query");
            }

            [RequestParameter("calendarId", RequestParameterType.Path)]
            public string CalendarId { get; }

            [RequestParameter("timeMin", RequestParameterType.Query)]
            public DateTime? TimeMin { get; set; }

            [RequestParameter("timeMax", RequestParameterType.Query)]
            public DateTime? TimeMax { get; set; }

            [RequestParameter("singleEvents", RequestParameterType.Query)]
            public bool? SingleEvents { get; set; }
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class Colors
    {
        /// <summary>The calendar colours by colour id.</summary>
        [JsonProperty("calendar")] public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        /// <summary>The background colour, "#rrggbb".</summary>
        [JsonProperty("background")] public string Background { get; set; }
    }

    public class CalendarList
    {
        [JsonProperty("items")] public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("colorId")] public string ColorId { get; set; }
        [JsonProperty("backgroundColor")] public string BackgroundColor { get; set; }
    }

    /// <summary>
    /// Unlike the real type, this has no NextPageToken, so a caller only ever reads the first page
    /// of events.
    /// </summary>
    public class Events
    {
        [JsonProperty("items")] public IList<Event> Items { get; set; }
    }

    public class Event
    {
        [JsonProperty("id")] public string Id { get; set; }
        [JsonProperty("summary")] public string Summary { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("location")] public string Location { get; set; }
        [JsonProperty("start")] public EventDateTime Start { get; set; }
        [JsonProperty("end")] public EventDateTime End { get; set; }
    }

    /// <summary>A timed event's moment (RFC 3339, read as local time) or an all-day event's date ("yyyy-MM-dd").</summary>
    public class EventDateTime
    {
        [JsonProperty("date")] public string Date { get; set; }
        [JsonProperty("dateTime")] public string DateTimeRaw { get; set; }
        [JsonIgnore] public DateTime? DateTime => Utilities.GetDateTimeFromString(DateTimeRaw);
    }
}
