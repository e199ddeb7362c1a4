/*
 * Registers everything the host needs for the Exchange calendar timeline type, all inside the
 * constructor. This covers the timeline type and its instance factory, the entity factory, the
 * add-timeline view model, a day view loader, the source type and an activity fetcher. Every
 * registration is keyed by the same type-name string, so the pieces only find each other if that
 * string matches. The constructor finishes by registering the three Office 365 service types with
 * the service registry.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Ioc;
using Finkit.ManicTime.Shared.ObjectBuilding;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    [Plugin]
    public class ExchangeCalendarLoaderPlugin
    {
        private readonly ITranslator translator;
        private const string PluginNameTranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

        public ExchangeCalendarLoaderPlugin(IServiceLocator serviceLocator, ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, IObjectBuilder objectBuilder, PluginContext pluginContext, IServiceRegistry serviceRegistry)
        {
            // This must stay equal to ExchangeCalendarLoaderPluginConstants.TimelineTypeName,
            // since every registry lookup below uses it as the key.
            const string TimelineTypeName = "ManicTime/ExchangeCalendar";

            this.translator = translator;

            // The display name is a lambda, so the translation is looked up each time it is
            // needed. WithAllowMultipleInstances lets several timelines of this type coexist.
            var timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation("ManicTime.ExchangeCalendar.TimelineTypeDefaultDisplayName"))
                .WithAllowMultipleInstances();

            timelineTypeRegistry.RegisterTimeline(timelineType);

            // Each new timeline takes its default display name from the registered timeline type.
            timelineTypeRegistry.RegisterTimelineFactory<ExchangeCalendarTimeline>(TimelineTypeName, () => new ExchangeCalendarTimeline(timelineType, TimelineTypeName, "Task Tracking with Products", x => x.TimelineType.GetDefaultDisplayName()));

            timelineTypeRegistry.RegisterTimelineEntityFactory(TimelineTypeName, () => new SingleGroupActivity());

            // Passing the GetInstance method group means the view model is resolved from the
            // service locator on every invocation of the factory.
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(TimelineTypeName, serviceLocator.GetInstance<AddExchangeCalendarSourceTimelineViewModel>);

            // The loader is built once, and that single instance serves every timeline of this
            // type.
            var dayViewLoader = objectBuilder.Build<ExchangeCalendarDayViewLoader>();
            sourceTypeRegistry.RegisterDayViewLoader(TimelineTypeName, dayViewLoader);

            var sourceType = new SourceType(TimelineTypeName, () => translator.GetTranslation(PluginNameTranslationKey), 1)
                .WithHelpTopic(WebTopics.HelpAddExchangeTimeline)
                .WithIcon32Path("Images/task-tracking-connection.ico")
                .WithGetDescription(() => translator.GetTranslation("ManicTime.ExchangeCalendar.Description"));

            sourceTypeRegistry.RegisterSourceType(sourceType);

            sourceTypeRegistry.RegisterActivityFetcher(TimelineTypeName, objectBuilder.Build<ExchangeCalendarActivityFetcher>());

            serviceRegistry.RegisterInstance<Office365Credentials>();
            serviceRegistry.RegisterInstance<Office365CalendarService>();
            serviceRegistry.RegisterInstance<Office365Authentication>();
        }
    }
}
