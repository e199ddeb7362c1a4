// Host stand-in: the host's helpers: colours, background work, enumerables, day numbers.
using System;
using System.Collections.Generic;
using System.Threading;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class ColorHelper
    {
        /// <summary>The colour as 0xRRGGBB.</summary>
        public static int RgbValuesToColor(byte red, byte green, byte blue) => (red << 16) | (green << 8) | blue;
    }

    public static class ThreadHelper
    {
        /// <summary>Runs the action on the thread pool; an exception is logged.</summary>
        public static void QueueUserWorkItem(Action action) =>
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { action(); }
                catch (Exception e) { ApplicationLog.WriteError(e); }
            });
    }

    public static class EnumerableExtensions
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShift
{
    /// <summary>Day numbers: days since 0001-01-01; a day starts at midnight plus the day start shift.</summary>
    public static class WindowsDayStartShiftHelper
    {
        public static DateTime AsStartDateTime(this int day, TimeSpan dayStartShift) => new DateTime(day * TimeSpan.TicksPerDay).Add(dayStartShift);

        public static int AsDayNumber(this DateTime date) => (int)(date.Date.Ticks / TimeSpan.TicksPerDay);
    }
}
