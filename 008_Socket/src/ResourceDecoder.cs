using System;
using System.IO;

// The part keeps its numbers in an embedded resource that a hidden decoder reads; neither is in this source.
// Only the decoder's form is here: any stream it is asked to decode stops the caller.
internal static class ResourceDecoder
{
    public static Stream Decode(Stream stream)
    {
        throw new NotSupportedException("The embedded data is read by a hidden decoder that is not in this source.");
    }
}
