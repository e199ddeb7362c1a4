/*
 * Registers a Google Calendar timeline source with the host when the plugin is constructed. It
 * creates a calendar service rooted at the plugin's content directory and registers it and an
 * importer as services. It then registers a timeline type with timeline and entity factories, a
 * day-view loader, an add-timeline view model factory, the source type itself and an activity
 * fetcher. Every registration is keyed by the same SourceTypeName string, which is what ties them
 * together.
 */
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Shared.Ioc;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarLoaderPlugin
    {
        public GoogleCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            GoogleCalendarService googleCalendarService = new GoogleCalendarService(pluginContext.ContentDir);
            serviceRegistry.RegisterInstance(googleCalendarService);

            serviceRegistry.RegisterInstance<GoogleCalendarImporter>();

            // Built once here; this same loader instance is the one registered for the day view
            // below.
            GoogleCalendarDayViewLoader viewLoader = objectBuilder.Build<GoogleCalendarDayViewLoader>();

            // The display name is a delegate, so the translation is looked up each time it is read
            // rather than fixed now.
            TimelineType timelineType = new TimelineType(pluginContext.Spec, SourceTypeName, () => translator.GetTranslation(DisplayNameKey))
                .WithAllowMultipleInstances(true);
            timelineTypeRegistry.RegisterTimeline(timelineType);
            // Each call yields a new timeline whose display name falls back to the timeline type's
            // default display name.
            timelineTypeRegistry.RegisterTimelineFactory(SourceTypeName, () => 
                new GoogleCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, tl => tl.TimelineType.GetDefaultDisplayName()));

            timelineTypeRegistry.RegisterTimelineEntityFactory(SourceTypeName, () => new SingleGroupActivity());

            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, viewLoader);
            // The view model is resolved from the service locator on every call, not cached.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, () => serviceLocator.GetInstance<AddGoogleCalendarTimelineViewModel>());
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(DisplayNameKey), true)
                .WithHelpTopic(WebTopics.HelpAddGoogleTimeline)
                .WithIcon32Path("Resources/GoogleCalendar.ico")
                .WithGetDescription(() => translator.GetTranslation(DisplayNameKey))
            );
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, objectBuilder.Build<GoogleCalendarActivityFetcher>());
        }

        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        /// <summary>
        /// Holds the same value as SourceTypeName, so the source and timeline type names match.
        /// </summary>
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";

        /// <summary>
        /// Translation key used for both the source's display name and its description.
        /// </summary>
        private const string DisplayNameKey = "ManicTime.Plugin.GoogleCalendar.Name";
    }
}
