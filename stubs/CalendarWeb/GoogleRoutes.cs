// The calendar web services stand-in's Google Calendar v3 routes, under /calendar/v3/, from the data's
// "google" section: "tokens" (the access tokens it accepts), "colors" (colour id: { "background" }) and
// "calendars" (the calendar list entries, each with its "events").
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace CalendarWeb
{
    public partial class CalendarWebService
    {
        (int, JToken)? Google(HttpListenerRequest request)
        {
            const string prefix = "/calendar/v3/";
            if (!request.Url.AbsolutePath.StartsWith(prefix) || data["google"] is not JObject google)
                return null;
            if (!google["tokens"].Any(token => "Bearer " + token == request.Headers["Authorization"]))
                return (401, new JObject { ["error"] = "not signed in" });
            var path = request.Url.AbsolutePath.Substring(prefix.Length);
            var calendars = (JArray)google["calendars"];
            if (path == "colors")
                return (200, new JObject { ["calendar"] = google["colors"] });
            if (path == "users/me/calendarList")
                return (200, new JObject { ["items"] = new JArray(calendars.Select(c => new JObject(((JObject)c).Properties().Where(p => p.Name != "events")))) });
            var match = Regex.Match(path, "^calendars/([^/]+)/events$");
            if (!match.Success)
                return null;
            var calendar = calendars.FirstOrDefault(c => (string)c["id"] == Uri.UnescapeDataString(match.Groups[1].Value));
            // An event counts when it ends after timeMin and starts before timeMax.
            DateTimeOffset Moment(JToken time) => DateTimeOffset.Parse((string)(time["dateTime"] ?? time["date"]), CultureInfo.InvariantCulture);
            DateTimeOffset Bound(string name, DateTimeOffset none) => request.QueryString[name] is string text ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture) : none;
            var (min, max) = (Bound("timeMin", DateTimeOffset.MinValue), Bound("timeMax", DateTimeOffset.MaxValue));
            return (200, new JObject { ["items"] = new JArray(calendar["events"].Where(e => Moment(e["end"]) > min && Moment(e["start"]) < max)) });
        }
    }
}
