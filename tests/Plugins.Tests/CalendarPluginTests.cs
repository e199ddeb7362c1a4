using System;
using System.Linq;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.OutlookCalendar;
using Xunit;

namespace Plugins.Tests
{
    public class CalendarPluginTests
    {
        [Theory]
        [InlineData(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, typeof(ExchangeCalendarDayViewLoader), typeof(ExchangeCalendarActivityFetcher))]
        [InlineData(GoogleCalendarLoaderPlugin.TimelineTypeName, typeof(GoogleCalendarDayViewLoader), typeof(GoogleCalendarActivityFetcher))]
        [InlineData(OutlookCalendarLoaderPlugin.TimelineTypeName, typeof(OutlookCalendarDayViewLoader), typeof(OutlookCalendarActivityFetcher))]
        public void EachCalendarPluginRegistersItsTimelineTypeSourceTypeAndServices(string type, Type loader, Type fetcher)
        {
            var registered = TestHost.Start().Describe().ToList();

            // The timeline type must carry both factory marks. The loader and fetcher lines name
            // the concrete class by its full name under that type.
            Assert.Contains($"timeline type: {type} (factory) (entity factory)", registered);
            Assert.Contains("source type: " + type, registered);
            Assert.Contains($"day view loader: {type}: {loader.FullName}", registered);
            Assert.Contains($"activity fetcher: {type}: {fetcher.FullName}", registered);
            Assert.Contains("add-timeline wizard: " + type, registered);
        }
    }
}
