// Host stand-in: the host's settings (GlobalAppSettings snapshots), its log and the day-start-shift helper.
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        T Get<T>(string key);
        string DataDir();
    }

    public class GlobalAppSettings
    {
        readonly string dataDir;
        IReadOnlyDictionary<string, JToken> values;
        event Action<IGlobalAppSettingsSnapshot> changed;

        public GlobalAppSettings(string dataDir, IReadOnlyDictionary<string, JToken> values)
        {
            this.dataDir = dataDir;
            this.values = values ?? new Dictionary<string, JToken>();
        }

        public IGlobalAppSettingsSnapshot GetSnapshot(object scope = null, bool cached = false) => new Snapshot(dataDir, values);

        /// <summary>Calls the handler with each new snapshot; a failing handler is logged.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> handler)
        {
            Action<IGlobalAppSettingsSnapshot> safe = s =>
            {
                try { handler(s); }
                catch (Exception e) { Logging.ApplicationLog.WriteError(e); }
            };
            changed += safe;
            return new Subscription(() => changed -= safe);
        }

        /// <summary>Sets one setting and tells the subscribers.</summary>
        public void Update(string key, JToken value)
        {
            values = new Dictionary<string, JToken>(values) { [key] = value };
            changed?.Invoke(GetSnapshot());
        }

        sealed class Subscription : IDisposable
        {
            Action dispose;
            public Subscription(Action dispose) { this.dispose = dispose; }
            public void Dispose() { dispose?.Invoke(); dispose = null; }
        }

        sealed class Snapshot : IGlobalAppSettingsSnapshot
        {
            readonly string dataDir;
            readonly IReadOnlyDictionary<string, JToken> values;

            public Snapshot(string dataDir, IReadOnlyDictionary<string, JToken> values)
            {
                this.dataDir = dataDir;
                this.values = values;
            }

            public T Get<T>(string key) => values.TryGetValue(key, out var value) && value != null ? value.ToObject<T>() : default;

            public string DataDir() => dataDir;
        }
    }
}

namespace Finkit.ManicTime.Shared.DayStartShift
{
    using Finkit.ManicTime.Shared.AppSettings;

    public static class DayStartShiftExtensions
    {
        /// <summary>The setting "DayStartShift" (a time of day such as "04:00"); none is midnight.</summary>
        public static TimeSpan GetDayStartShiftAsTimeSpan(this IGlobalAppSettingsSnapshot snapshot)
        {
            var text = snapshot.Get<string>("DayStartShift");
            return string.IsNullOrEmpty(text) ? TimeSpan.Zero : TimeSpan.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>The host's log, written to standard error.</summary>
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Write("ERROR", exception.ToString());

        public static void WriteError(string message, params object[] args) => Write("ERROR", Format(message, args));

        public static void WriteInfo(string message, params object[] args) => Write("INFO", Format(message, args));

        static string Format(string message, object[] args) =>
            args == null || args.Length == 0 ? message : string.Format(CultureInfo.InvariantCulture, message, args);

        static void Write(string level, string text) => Console.Error.WriteLine($"[{level}] {text}");
    }
}
