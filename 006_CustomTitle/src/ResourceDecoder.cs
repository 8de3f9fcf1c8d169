using System;
using System.IO;

// The decoder of the part's XOR'd resource tables is hidden and not in this source. Only its form is here:
// any table it is asked for stops the caller.
internal static class ResourceDecoder
{
	public static Stream Decode(Stream stream)
	{
		throw new NotSupportedException("The resource tables are decoded by a hidden routine that is not in this source.");
	}
}
