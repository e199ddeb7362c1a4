// Calendar web services stand-in: the Office 365 calendar view (GET .../me/calendarview). The data
// file's "office365" object maps each bearer token to its calendar's events, written as the service
// returns them ({ "Id", "Subject", "IsAllDay", "Location": { "DisplayName" }, "Categories",
// "Start": { "DateTime" }, "End": { "DateTime" } }).
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace CalendarWeb
{
    public partial class CalendarWebService
    {
        /// <summary>The events that overlap startDateTime..endDateTime, with Id and the $select fields; 401 without a known bearer token.</summary>
        (int Status, JToken Body)? Office365CalendarView(HttpListenerRequest request)
        {
            if (request.HttpMethod != "GET" || !request.Url.AbsolutePath.EndsWith("/me/calendarview", StringComparison.OrdinalIgnoreCase))
                return null;
            var authorization = request.Headers["Authorization"] ?? "";
            var token = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(7) : null;
            if (token == null || !(data["office365"]?[token] is JArray events))
                return (401, new JObject { ["error"] = new JObject { ["code"] = "InvalidAuthenticationToken", ["message"] = "Access token is empty or not valid." } });
            var start = DateTime.Parse(request.QueryString["startDateTime"], CultureInfo.InvariantCulture);
            var end = DateTime.Parse(request.QueryString["endDateTime"], CultureInfo.InvariantCulture);
            var select = request.QueryString["$select"]?.Split(',');
            var value = events.OfType<JObject>()
                .Where(e => (DateTime)e["Start"]["DateTime"] < end && (DateTime)e["End"]["DateTime"] > start)
                .Select(e => select == null ? e : new JObject(e.Properties().Where(p => p.Name == "Id" || select.Contains(p.Name, StringComparer.OrdinalIgnoreCase))));
            return (200, new JObject { ["value"] = new JArray(value) });
        }
    }
}
