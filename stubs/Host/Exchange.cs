// Host stand-in: what the Exchange calendar timelines use: the password protection (IPE), the
// timeline messaging client, the JSON settings and the text and time helpers.
// IPE's protection here is plain Base64 of the UTF-8 text: reversible and NOT security. A password
// is written into a timeline as Convert.ToBase64String(Encoding.UTF8.GetBytes(password)).
using System;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Finkit.ManicTime.Plugins.Timelines;
using Newtonsoft.Json;

namespace Finkit.ManicTime.Common.Servers.Repositories
{
    /// <summary>The host's password protection.</summary>
    public class IPE
    {
        /// <summary>The text that the protection was given.</summary>
        public string Decrypt(string protectedText) => Encoding.UTF8.GetString(Convert.FromBase64String(protectedText));
    }
}

namespace Finkit.ManicTime.Client.Timelines.Messaging
{
    /// <summary>Saves timelines for the host: each saved timeline gets a new timestamp.</summary>
    public class TimelinesMessageClient
    {
        long lastTimestamp;

        public Task<Timeline> SaveTimeline(Timeline timeline, CancellationToken cancellationToken)
        {
            timeline.Timestamp = Interlocked.Increment(ref lastTimestamp);
            return Task.FromResult(timeline);
        }
    }
}

namespace Finkit.ManicTime.Shared.Json
{
    public static class JsonSettings
    {
        public static JsonSerializerSettings Default { get; } = new JsonSerializerSettings { Culture = CultureInfo.InvariantCulture };
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class FormatExtensions
    {
        /// <summary>string.Format in the invariant culture; a format that doesn't fit its arguments comes back as it is.</summary>
        public static string SafeFormat(this string format, params object[] args)
        {
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format;
            }
        }

        /// <summary>The time as ISO 8601 text (round-trip form).</summary>
        public static string FormatIso8601(this DateTime time) => time.ToString("o", CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Shared.DayStartShift
{
    public static class ShiftedTimeExtensions
    {
        /// <summary>The time moved back by the day start shift: a day's start time gives that day's midnight.</summary>
        public static DateTime GetShiftedTime(this DateTime time, TimeSpan dayStartShift) => time - dayStartShift;
    }
}
