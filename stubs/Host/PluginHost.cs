// Host stand-in: the plain host. It reads the environment file, fills the container, creates
// every [Plugin] class of an assembly through the object builder and answers the tracker's questions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShift;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Client
{
    public class PluginHost
    {
        public PluginHost(JObject environment, string baseDir)
        {
            Environment = environment;
            BaseDir = baseDir;
            DataDir = Path.GetFullPath(Path.Combine(baseDir, (string)environment["dataDir"] ?? "data"));
            Directory.CreateDirectory(DataDir);
            var settings = (environment["settings"] as JObject)?.Properties().ToDictionary(p => p.Name, p => p.Value)
                           ?? new Dictionary<string, JToken>();
            Settings = new GlobalAppSettings(DataDir, settings);
            Container.RegisterInstance(Settings);
            Container.RegisterInstance(LoggerFactory.Create(b => b.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace)));
            Container.RegisterInstance<ITimelineTypeRegistry>(Timelines);
            Container.RegisterInstance<ISourceTypeRegistry>(Timelines);
            Container.RegisterInstance<ITimelineFactory>(Timelines);
            Container.RegisterInstance<ITimelineEntityFactory>(Timelines);
            Container.RegisterInstance<ITranslator>(new Translator());
            global::ManicTime.Client.Tracker.Win.WindowsFunctions.LoadWindows(environment["windows"]);
        }

        /// <summary>The host for an environment file; relative paths in it are taken from its folder.</summary>
        public static PluginHost FromFile(string path) =>
            new PluginHost(JObject.Parse(File.ReadAllText(path)), Path.GetDirectoryName(Path.GetFullPath(path)));

        public JObject Environment { get; }
        public string BaseDir { get; }
        public string DataDir { get; }
        public GlobalAppSettings Settings { get; }
        public Container Container { get; } = new Container();
        public TimelineRegistry Timelines { get; } = new TimelineRegistry();
        public List<(Type Type, PluginContext Context, object Instance)> Plugins { get; } = new List<(Type, PluginContext, object)>();

        /// <summary>Creates every [Plugin] class of the assembly, each with its own PluginContext.</summary>
        public void LoadPlugins(Assembly assembly)
        {
            var assemblyDir = Path.GetDirectoryName(assembly.Location);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray(); // the WPF views can't load here
            }
            foreach (var type in types.Where(t => t.GetCustomAttribute<PluginAttribute>() != null).OrderBy(t => t.FullName))
            {
                var name = type.Namespace ?? type.Name;
                var context = new PluginContext(new PluginSpec(name), Path.Combine(DataDir, "Plugins", name), assemblyDir);
                Directory.CreateDirectory(context.ContentDir);
                try
                {
                    Plugins.Add((type, context, Container.Resolve(type, new object[] { context })));
                }
                catch (Exception e)
                {
                    ApplicationLog.WriteError(e);
                    Plugins.Add((type, context, null));
                }
            }
        }

        /// <summary>What the plugins registered, a line a service.</summary>
        public IEnumerable<string> Describe()
        {
            foreach (var retriever in Ordered(Container.GetAllInstances<IDocumentRetreiver>()))
                yield return "document retriever: " + retriever.GetType().FullName;
            foreach (var provider in Container.GetAllInstances<IApplicationStatusProvider>())
                yield return "status provider: " + provider.GetType().FullName;
            foreach (var name in Timelines.TimelineTypes.Keys.OrderBy(n => n))
                yield return "timeline type: " + name + (Timelines.TimelineFactories.ContainsKey(name) ? " (factory)" : "") + (Timelines.EntityFactories.ContainsKey(name) ? " (entity factory)" : "");
            foreach (var name in Timelines.SourceTypes.Keys.OrderBy(n => n))
                yield return "source type: " + name;
            foreach (var (name, loader) in Timelines.DayViewLoaders.OrderBy(p => p.Key))
                yield return $"day view loader: {name}: {loader.GetType().FullName}";
            foreach (var (name, fetcher) in Timelines.ActivityFetchers.OrderBy(p => p.Key))
                yield return $"activity fetcher: {name}: {fetcher.GetType().FullName}";
            foreach (var name in Timelines.WizardFactories.Keys.OrderBy(n => n))
                yield return "add-timeline wizard: " + name;
        }

        /// <summary>The environment's timeline of that name, made by the factory its type registered, with its properties.</summary>
        public Timeline CreateTimeline(string name)
        {
            var section = Environment["timelines"]?[name] as JObject ?? throw new ArgumentException($"The environment has no timeline {name}.");
            var typeName = Registered(Timelines.TimelineFactories.Keys, (string)section["type"]);
            var timeline = Timelines.Create(typeName, Registered(Timelines.SourceTypes.Keys, (string)section["sourceType"]) ?? typeName);
            timeline.DisplayName = name;
            timeline.TimelineKey = name;
            foreach (var property in (section["properties"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                timeline.Properties[property.Name] = property.Value is JValue value ? value.Value : property.Value;
            return timeline;
        }

        /// <summary>The registered name that is the given one or ends in "/" and it (the part after the prefix).</summary>
        static string Registered(IEnumerable<string> names, string name) =>
            name == null ? null : names.FirstOrDefault(n => n == name || n.EndsWith("/" + name, StringComparison.Ordinal)) ?? name;

        /// <summary>The day view loader's activities for the timeline, a line each, or its error.</summary>
        public IEnumerable<string> DayView(string name, DateTime from, DateTime to, TimeSpan timeLimit)
        {
            var timeline = CreateTimeline(name);
            if (!Timelines.DayViewLoaders.TryGetValue(timeline.SourceTypeName, out var loader))
                return new[] { "no day view loader for " + timeline.SourceTypeName };
            var done = new System.Threading.Tasks.TaskCompletionSource<(Dictionary<Timeline, DayViewLoadResult>, Exception)>();
            loader.BeginLoad(new Dictionary<Timeline, object> { [timeline] = null }, from, to, (result, error) => done.TrySetResult((result, error)));
            if (!done.Task.Wait(timeLimit))
                return new[] { "timed out" };
            var (results, exception) = done.Task.Result;
            if (exception != null)
                return new[] { $"error {exception.GetType().Name}: {exception.Message}" };
            results.TryGetValue(timeline, out var loaded);
            return (loaded?.Activities ?? Array.Empty<Activity>()).Select(Line);
        }

        /// <summary>The activity fetcher's activities for the timeline from one day to another, a line each, or its error.</summary>
        public IEnumerable<string> Search(string name, DateTime fromDate, DateTime toDate, string query)
        {
            var timeline = CreateTimeline(name);
            if (!Timelines.ActivityFetchers.TryGetValue(timeline.SourceTypeName, out var fetcher))
                return new[] { "no activity fetcher for " + timeline.SourceTypeName };
            var lines = new List<string>();
            try
            {
                foreach (var activity in fetcher.Enumerate(timeline, fromDate.AsDayNumber(), toDate.AsDayNumber(), query, false))
                    lines.Add(Line(activity));
            }
            catch (Exception e)
            {
                var error = e is AggregateException a ? a.InnerException : e;
                lines.Add($"error {error.GetType().Name}: {error.Message}");
            }
            return lines;
        }

        static string Line(Activity a) =>
            $"{a.StartTime:yyyy-MM-dd HH:mm} | {a.EndTime:yyyy-MM-dd HH:mm} | {a.Group?.DisplayName} #{a.Group?.Color:X6} | {a.DisplayName}{(a.IsActive ? "" : " (inactive)")}";

        /// <summary>Every document retriever's answer, in CallOrder.</summary>
        public IEnumerable<string> Document(ApplicationInfo application)
        {
            foreach (var retriever in Ordered(Container.GetAllInstances<IDocumentRetreiver>()))
            {
                string line;
                try
                {
                    var document = retriever.GetDocument(application);
                    line = document == null ? "none" : $"{document.DocumentType} | {document.DocumentGroupName} | {document.DocumentName}";
                }
                catch (Exception e)
                {
                    line = $"error {e.GetType().Name}: {e.Message}";
                }
                yield return $"{retriever.GetType().Name}: {line}";
            }
        }

        /// <summary>Every status provider's answer.</summary>
        public IEnumerable<string> Status(ActiveProcess process, nint windowHandle)
        {
            foreach (var provider in Container.GetAllInstances<IApplicationStatusProvider>())
            {
                string line;
                try
                {
                    line = provider.GetApplicationStatus(process, windowHandle)?.ToString() ?? "none";
                }
                catch (Exception e)
                {
                    line = $"error {e.GetType().Name}: {e.Message}";
                }
                yield return $"{provider.GetType().Name}: {line}";
            }
        }

        static IEnumerable<IDocumentRetreiver> Ordered(IEnumerable<IDocumentRetreiver> retrievers) =>
            retrievers.OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0);
    }
}
