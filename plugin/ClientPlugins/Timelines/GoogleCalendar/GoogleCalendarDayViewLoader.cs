/*
 * Loads day-view data for calendar timelines on a worker thread by asking the importer for each
 * timeline's events between the given local times. Each timeline is normally reported on its own
 * through onLoadComplete, with a one-entry dictionary holding either its activities or a null
 * result with the exception. The caller gets results only through this callback, never from the
 * return of BeginLoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory _timelineEntityFactory;
        private readonly GoogleCalendarImporter _googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
        {
            _timelineEntityFactory = timelineEntityFactory;
            _googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            // BeginLoad returns at once, and onLoadComplete runs later on the worker thread.
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (var timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure for one timeline is reported for that timeline alone with a
                        // null result, and the loop goes on to the next key.
                        try
                        {
                            // Each key is cast to GoogleCalendarTimeline, so a timeline of another
                            // type throws and lands in the catch below. The factory lambdas let
                            // the importer create groups and activities bound to this timeline,
                            // and no folders are returned.
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(a => a, a =>
                                    new DayViewLoadResult(
                                        _googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)a).TimelineKey, () => _timelineEntityFactory.Create<Group>(timeline), () => _timelineEntityFactory.Create<Activity>(timeline),
                                            ((GoogleCalendarTimeline)a).CalendarsToShow, fromLocalTime, toLocalTime),
                                        Array.Empty<Folder>())), null);
                        }

                        catch (Exception exception)
                        {
                            onLoadComplete(
                                new[] { timeline }.ToDictionary(a => a, a => null as DayViewLoadResult),
                                exception);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // This is reached only for errors outside the per-timeline handling, and it
                    // reports a null result for every key.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => null as DayViewLoadResult), exception);
                }
            });
        }
    }
}
