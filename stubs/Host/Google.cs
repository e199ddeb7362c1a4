// Host stand-in: what the Google calendar timeline uses besides the timeline parts: the error
// display, colour text and day start times.
using System;
using System.Globalization;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Client.Main.Views
{
    public enum MessageButtons
    {
        Ok,
        Cancel
    }

    public static class ViewHelper
    {
        /// <summary>Shows the error to the user; here it goes to the log.</summary>
        public static void ShowError(object windowHost, Exception error)
        {
            if (error != null)
                ApplicationLog.WriteError(error);
        }
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorTextExtensions
    {
        /// <summary>"#RRGGBB" as 0xRRGGBB.</summary>
        public static int ToRgb(this string color) => int.Parse(color.TrimStart('#'), NumberStyles.HexNumber, CultureInfo.InvariantCulture) & 0xFFFFFF;

        /// <summary>"#RRGGBB" as 0xFFRRGGBB (opaque).</summary>
        public static int ToArgb(this string color) => unchecked((int)0xFF000000) | color.ToRgb();
    }
}

namespace Finkit.ManicTime.Common
{
    public static class DateTimeHelper
    {
        /// <summary>A wall-clock time as received (local, or UTC turned local) as the host's local time.</summary>
        public static DateTime FromUnshiftedDateTime(DateTime dateTime) =>
            dateTime.Kind == DateTimeKind.Utc ? dateTime.ToLocalTime() : dateTime;
    }
}

namespace Finkit.ManicTime.Shared.DayStartShift
{
    public static class StartDateExtensions
    {
        /// <summary>The start of the day that the time lies in: midnight plus the day start shift, the day before if the time is earlier.</summary>
        public static DateTime AsStartDate(this DateTime dateTime, TimeSpan dayStartShift) => (dateTime - dayStartShift).Date + dayStartShift;
    }
}
