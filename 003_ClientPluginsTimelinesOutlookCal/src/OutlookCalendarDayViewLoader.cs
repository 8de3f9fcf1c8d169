/*
 * Loads Outlook calendar events for the day view on a thread-pool task, so BeginLoad returns
 * before any import runs. Each timeline is cast to OutlookCalendarTimeline and imported separately
 * for the given local time window. onLoadComplete receives a one-entry dictionary per timeline and
 * is called from the background thread, not the caller's. Failures are logged and reported as a
 * null result together with the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarDayViewLoader: IDayViewLoader
    {
        readonly ITimelineEntityFactory m_timelineEntityFactory;
        readonly GlobalAppSettings m_GlobalAppSettings;

        public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
        {
            this.m_timelineEntityFactory = timelineEntityFactory;
            m_GlobalAppSettings = globalAppSettings;
        }

         public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
                              Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
            {
                Task.Run(() =>
                {
                    try
                    {
                        foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                        {
                            try
                            {
                                OutlookCalendarTimeline outlookTimeline = (OutlookCalendarTimeline)timeline;

                                // ToDictionary runs the value lambda immediately, so import errors
                                // surface inside this try. The result carries the events, an empty
                                // folder array and null.
                                onLoadComplete(new[] { timeline }.ToDictionary(a => a, a =>
                                {
                                    var dayStartShift = m_GlobalAppSettings.GetStubHelper(null, false).Value;
                                    return new DayViewLoadResult(OutlookCalendarImporter.GetEvents(
                                        outlookTimeline.OutlookCalendars,
                                        outlookTimeline.UseCategories,
                                        () => m_timelineEntityFactory.Create<Group>(outlookTimeline),
                                        () => m_timelineEntityFactory.Create<Activity>(outlookTimeline),
                                        fromLocalTime,
                                        toLocalTime,
                                        dayStartShift), new Folder[0], null);
                                }), null);
                            }
                            catch (Exception ex)
                            {
                                // A failing timeline, whether from the cast or the import, does
                                // not stop the loop, so the remaining timelines are still loaded.
                                ApplicationLog.WriteError(ex);
                                onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when something escapes the per-timeline handling, such as
                        // enumerating the keys or an error inside the inner catch. Every timeline
                        // is then reported with a null result.
                        ApplicationLog.WriteError(ex);
                        onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), ex);
                    }
                });
            }
    }
}
