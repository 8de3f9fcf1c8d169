/*
 * Pairs an optional automatic destination with a timestamp; both values are set once at
 * construction and never change.
 */
using System;
using JumpList.Automatic;
#nullable enable
namespace Plugins.CustomTitle
{
	public class AutomaticDestinationWithTimestamp
	{
		public AutomaticDestination? AutomaticDestination { get; }

		public DateTime Timestamp { get; }

		public AutomaticDestinationWithTimestamp(AutomaticDestination? automaticDestination, DateTime timestamp)
		{
			AutomaticDestination = automaticDestination;
			Timestamp = timestamp;
		}
	}
}
