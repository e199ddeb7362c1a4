// Host stand-in: timelines, their entities and types, the registries that calendar plugins fill,
// and the interfaces of day view loaders and activity fetchers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Newtonsoft.Json.Linq;

namespace Finkit.ManicTime.Plugins.Timelines
{
    public class TimelineType
    {
        readonly Func<string> getDefaultDisplayName;

        public TimelineType(PluginSpec spec, string name, Func<string> getDefaultDisplayName)
        {
            Spec = spec;
            Name = name;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public PluginSpec Spec { get; }
        public string Name { get; }
        public bool AllowMultipleInstances { get; private set; }

        public TimelineType WithAllowMultipleInstances(bool allow = true)
        {
            AllowMultipleInstances = allow;
            return this;
        }

        public string GetDefaultDisplayName() => getDefaultDisplayName();
    }

    public class Timeline
    {
        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string TimelineKey { get; set; } = Guid.NewGuid().ToString("N");
        public string DisplayName { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public object Timestamp { get; set; }
        public IDictionary<string, object> Properties { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>The property as T (converted from what is stored), or default.</summary>
        public T GetPropertyValueOrDefault<T>(string name)
        {
            if (!Properties.TryGetValue(name, out var value) || value == null)
                return default;
            if (value is T typed)
                return typed;
            return (value as JToken ?? JToken.FromObject(value)).ToObject<T>();
        }
    }
}

namespace Finkit.ManicTime.Plugins
{
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public Group Group { get; set; }
        public string AdditionalData { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline;
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory) where T : class;
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(IEnumerable<Activity> activities, Folder[] folders, object timestamp = null)
        {
            Activities = activities?.ToArray() ?? Array.Empty<Activity>();
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object Timestamp { get; }
    }

    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, bool matchAdditionalData);
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class SourceType
    {
        public SourceType(string name, Func<string> getDisplayName, int order)
        {
            Name = name;
            Order = order;
        }

        public SourceType(string name, Func<string> getDisplayName, bool allowMultipleInstances)
            : this(name, getDisplayName, 0)
        {
            AllowMultipleInstances = allowMultipleInstances;
        }

        public string Name { get; }
        public int Order { get; }
        public bool AllowMultipleInstances { get; }
        public string HelpTopic { get; private set; }
        public string Icon32Path { get; private set; }
        public Func<string> GetDescription { get; private set; }

        public SourceType WithHelpTopic(string helpTopic) { HelpTopic = helpTopic; return this; }
        public SourceType WithIcon32Path(string path) { Icon32Path = path; return this; }
        public SourceType WithGetDescription(Func<string> getDescription) { GetDescription = getDescription; return this; }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> factory);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher);
    }

    /// <summary>The host's registries of timeline types, source types and their services.</summary>
    public class TimelineRegistry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineFactory, Finkit.ManicTime.Plugins.ITimelineEntityFactory
    {
        public ConcurrentDictionary<string, TimelineType> TimelineTypes { get; } = new ConcurrentDictionary<string, TimelineType>();
        public ConcurrentDictionary<string, Func<Timeline>> TimelineFactories { get; } = new ConcurrentDictionary<string, Func<Timeline>>();
        public ConcurrentDictionary<string, Func<object>> EntityFactories { get; } = new ConcurrentDictionary<string, Func<object>>();
        public ConcurrentDictionary<string, SourceType> SourceTypes { get; } = new ConcurrentDictionary<string, SourceType>();
        public ConcurrentDictionary<string, Func<WizardModel<TimelineEditorWizardState>>> WizardFactories { get; } = new ConcurrentDictionary<string, Func<WizardModel<TimelineEditorWizardState>>>();
        public ConcurrentDictionary<string, IDayViewLoader> DayViewLoaders { get; } = new ConcurrentDictionary<string, IDayViewLoader>();
        public ConcurrentDictionary<string, IActivityFetcher> ActivityFetchers { get; } = new ConcurrentDictionary<string, IActivityFetcher>();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.Name] = timelineType;

        public void RegisterTimelineFactory<T>(string timelineTypeName, Func<T> factory) where T : Timeline => TimelineFactories[timelineTypeName] = factory;

        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> factory) where T : class => EntityFactories[timelineTypeName] = factory;

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.Name] = sourceType;

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<WizardModel<TimelineEditorWizardState>> factory) => WizardFactories[sourceTypeName] = factory;

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader loader) => DayViewLoaders[sourceTypeName] = loader;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher fetcher) => ActivityFetchers[sourceTypeName] = fetcher;

        /// <summary>A new timeline from the factory registered for the timeline type.</summary>
        public Timeline Create(string timelineTypeName, string sourceTypeName)
        {
            if (!TimelineFactories.TryGetValue(timelineTypeName, out var factory))
                throw new InvalidOperationException($"No timeline factory is registered for {timelineTypeName}.");
            var timeline = factory();
            timeline.SourceTypeName = sourceTypeName;
            return timeline;
        }

        /// <summary>An entity of the timeline: from the factory registered for its type where that makes a T.</summary>
        public T Create<T>(Timeline timeline) where T : class
        {
            if (EntityFactories.TryGetValue(timeline.TypeName, out var factory) && factory() is T entity)
                return entity;
            return Activator.CreateInstance<T>();
        }
    }
}
