using System;

// The part keeps its strings in a hidden table that is not in this source. Only the lookup's form is here:
// any string it is asked for stops the caller.
internal static class ResourceStrings
{
    public static string GetString(int index)
    {
        throw new NotSupportedException("String " + index + " is kept in a hidden table that is not in this source.");
    }
}
