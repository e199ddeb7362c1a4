// Plays the host's part: starts the stand-in host on an environment file, creates every
// [Plugin] class and answers the commands read from standard input, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CalendarWeb;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Common.Win32.COM;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json.Linq;

// With no argument the environment file is read from the example folder, relative to the working
// directory.
var host = PluginHost.FromFile(args.Length > 0 ? args[0] : "example/environment.json");
// The calendar web service exists only when the environment has a "calendarWeb" entry; its data
// file path is relative to the host's base directory.
using var calendarWeb = host.Environment["calendarWeb"] is JObject web
    ? new CalendarWebService((int)web["port"], JObject.Parse(File.ReadAllText(Path.Combine(host.BaseDir, (string)web["data"]))))
    : null;
// Windows, Outlook and mailboxes are registered before the plugins are loaded, so plugins find
// them as soon as they are created.
UIAComWrapper.AutomationElement.LoadWindows(host.Environment["windows"]);
if (host.Environment["outlook"] is JObject outlook)
    MarshalEx.RegisterActiveObject("Outlook.Application", new Outlook.Application(outlook["folders"].ToObject<List<Outlook.MAPIFolder>>()));
if (host.Environment["mailboxes"] is JObject mailboxes)
    Exchange365WS.ExchangeServicePortTypeClient.Mailboxes = mailboxes.ToObject<Dictionary<string, Exchange365WS.Mailbox>>();
host.LoadPlugins(Assembly.Load("Plugins"));
foreach (var plugin in host.Plugins)
    Console.WriteLine($"plugin {plugin.Type.FullName}: {plugin.Context.ContentDir}");
// Google calendar timelines: the Calendar v3 client stand-in asks the calendar web service, and the
// environment's tokens per timeline key are stored where the plugin's sign-in reads them, issued now.
if (calendarWeb != null)
    Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_BASE_URI", calendarWeb.BaseAddress + "calendar/v3/");
// Runs only when the environment has "googleTokens". Single throws unless exactly one
// GoogleCalendarLoaderPlugin is loaded. Each token is issued now and lasts 3600 seconds, so it
// stays valid for one hour after start.
foreach (var token in (host.Environment["googleTokens"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
    new FileDataStore(host.Plugins.Single(p => p.Type.Name == "GoogleCalendarLoaderPlugin").Context.ContentDir, true)
        .StoreAsync(token.Name, new TokenResponse { AccessToken = (string)token.Value, TokenType = "Bearer", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();

string line;
while ((line = Console.ReadLine()) != null)
{
    // A quoted run becomes one word without its quotes: document "a b" c gives document, a b, c.
    var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
    if (words.Length == 0)
        continue;
    // Returns null when word i is absent; a non-numeric word makes int.Parse throw, and nothing
    // here catches it.
    int? Number(int i) => words.Length > i ? int.Parse(words[i]) : null;
    switch (words[0])
    {
        case "quit":
            return;
        case "plugins":
            foreach (var text in host.Describe())
                Console.WriteLine(text);
            break;
        // A command with too few words skips its guarded case and is reported as unknown.
        case "document" when words.Length >= 3:
            foreach (var text in host.Document(new ApplicationInfo
                     {
                         ProcessName = words[1], WindowTitle = words[2], ProcessId = Number(3), ProductMajorPart = Number(4), WindowHandle = Number(5) ?? 0
                     }))
                Console.WriteLine(text);
            break;
        case "status" when words.Length >= 2:
            foreach (var text in host.Status(new ActiveProcess { ProcessName = words[1], ProcessId = Number(2), ProductMajorPart = Number(3) }, Number(4) ?? 0))
                Console.WriteLine(text);
            break;
        case "dayview" when words.Length >= 4:
            foreach (var text in host.DayView(words[1], DateTime.Parse(words[2], CultureInfo.InvariantCulture), DateTime.Parse(words[3], CultureInfo.InvariantCulture), TimeSpan.FromSeconds(30)))
                Console.WriteLine(text);
            break;
        case "set" when words.Length >= 3:
            // The JSON value is the raw rest of the line after the key, so it keeps its own quotes
            // and spaces. The key must not also occur earlier in the line, because IndexOf takes
            // the first match.
            host.Settings.Update(words[1], JToken.Parse(line.Substring(line.IndexOf(words[1], StringComparison.Ordinal) + words[1].Length)));
            break;
        case "search" when words.Length >= 4:
            // The fifth word is an optional query; it is null when absent.
            foreach (var text in host.Search(words[1], DateTime.Parse(words[2], CultureInfo.InvariantCulture), DateTime.Parse(words[3], CultureInfo.InvariantCulture), words.Length > 4 ? words[4] : null))
                Console.WriteLine(text);
            break;
        default:
            Console.WriteLine("unknown command: " + line);
            break;
    }
}
