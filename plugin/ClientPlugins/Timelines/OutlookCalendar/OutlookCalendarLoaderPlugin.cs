/*
 * Wires the Outlook calendar timeline into the host when the plugin loads, doing all its work in
 * the constructor through registries it receives. It first builds and registers the timeline type,
 * then keys the add-timeline wizard, activity fetcher, source description and day-view loader
 * under the source type name. Finally it registers factories that create the timeline and its
 * SingleGroupActivity entities. The timeline factory reuses the same TimelineType instance
 * registered at the start.
 */
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.ObjectBuilding;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    [Plugin]
    public class OutlookCalendarLoaderPlugin
    {
        private readonly ITranslator translator;

        private const string PluginName = "ManicTime.Plugin.OutlookCalendar.Name";

        public OutlookCalendarLoaderPlugin(
            IServiceLocator serviceLocator,
            ITranslator translator,
            ITimelineTypeRegistry timelineTypeRegistry,
            ISourceTypeRegistry sourceTypeRegistry,
            IObjectBuilder objectBuilder,
            PluginContext pluginContext)
        {
            this.translator = translator;

            // The display name is passed as a lambda, so the translation is looked up when the
            // name is requested, not here; WithAllowMultipleInstances lets more than one such
            // timeline exist.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(PluginName))
                .WithAllowMultipleInstances();

            timelineTypeRegistry.RegisterTimeline(timelineType);

            // The method group is handed over as a delegate, so the wizard view model is resolved
            // from the locator each time the registry calls it, not now.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, serviceLocator.GetInstance<AddOutlookCalendarSourceTimelineViewModel>);
            // Unlike the wizard view model, the fetcher here and the day-view loader below are
            // each built once and that single instance is registered.
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, objectBuilder.Build<OutlookCalendarActivityFetcher>());
            sourceTypeRegistry.RegisterSourceType(
                new SourceType(SourceTypeName, () => translator.GetTranslation("UI.ManicTime.AddInternetCalendarDataSourceViewModel.Title"), 1000)
                    .WithHelpTopic(WebTopics.HelpAddOutlookTimeline)
                    .WithIcon32Path("Resources/Images/Calendar.png")
                    .WithGetDescription(() => translator.GetTranslation("Client.Plugin.OutlookCalendar.SourceTypeDescription"))
            );
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, objectBuilder.Build<OutlookCalendarDayViewLoader>());

            timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () =>
            {
                // The factory closes over the local timelineType, so every timeline it creates
                // shares one type object; the same name string is passed as both the type name and
                // the generic type name.
                return new OutlookCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, (timeline) =>
                {
                    return timeline.TimelineType.GetDefaultDisplayName();
                });
            });

            // Register a factory, so that manictime can instantiate SingleGroupActivity from plugin.
            timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(TimelineTypeName, () => new SingleGroupActivity());
        }

        /// <summary>
        /// SourceTypeName and TimelineTypeName hold the same string but key separate registries, so
        /// both must change together to keep the pairing.
        /// </summary>
        public const string SourceTypeName = "ManicTime/OutlookCalendar";

        public const string TimelineTypeName = "ManicTime/OutlookCalendar";
    }
}
