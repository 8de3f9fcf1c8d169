/*
 * Loads day-view activities on a background task, one timeline at a time, by asking the importer
 * for the events of each timeline's user key and chosen calendars within the requested local time
 * range. Results go back through the callback per timeline rather than all at once, so
 * onLoadComplete runs once for each timeline, each time with a single-entry dictionary, and on a
 * thread-pool thread. A failure for one timeline is reported as a null result with its exception,
 * and the loop moves on to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly GoogleCalendarImporter _googleCalendarImporter;

    public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GoogleCalendarImporter googleCalendarImporter)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _googleCalendarImporter = googleCalendarImporter;
    }

    /// <summary>
    /// Only the dictionary's keys are read; the timestamp values play no part in the load.
    /// </summary>
    public void BeginLoad(Dictionary<Finkit.ManicTime.Plugins.Timelines.Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime, Action<Dictionary<Finkit.ManicTime.Plugins.Timelines.Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        // The task is not awaited, so BeginLoad returns at once and errors can reach the caller
        // only through the callback.
        Task.Run(() =>
        {
            try
            {
                foreach (Finkit.ManicTime.Plugins.Timelines.Timeline timeline in timelinesWithTimestamps.Keys)
                {
                    try
                    {
                        // The casts throw for any timeline that is not a GoogleCalendarTimeline,
                        // which the catch below reports. The factory lambdas capture this
                        // timeline, so every created group and activity belongs to it.
                        onLoadComplete(
                            new[] { timeline }.ToDictionary(
                                t => t,
                                t => new DayViewLoadResult(
                                    _googleCalendarImporter.GetEvents(
                                        ((GoogleCalendarTimeline)t).UserKey,
                                        () => _timelineEntityFactory.Create<Group>(timeline),
                                        () => _timelineEntityFactory.Create<Activity>(timeline),
                                        ((GoogleCalendarTimeline)t).CalendarsToShow,
                                        fromLocalTime,
                                        toLocalTime),
                                    new Finkit.ManicTime.Plugins.Folders.Folder[0],
                                    null)),
                            null);
                    }
                    catch (Exception ex)
                    {
                        // Reports only the failing timeline, so the other timelines still load.
                        onLoadComplete(new[] { timeline }.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only if something escapes the per-timeline handler, such as the callback
                // throwing inside the inner catch; every timeline is then reported with a null
                // result, including ones already reported.
                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(t => t, t => (DayViewLoadResult)null), ex);
            }
        });
    }
}
