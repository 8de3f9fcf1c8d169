/*
 * Hands each traced exception to the host application's error log.
 */
using System;
using Finkit.ManicTime.Common;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public static class TracingService
    {
        public static void TraceError(Exception exception) => ApplicationLog.WriteError(exception);
    }
}
