using System;

// The part keeps some strings and numbers in hidden tables that are not in this source. Only the lookups' form
// is here: any value they are asked for stops the caller.
internal static class StringResources
{
    public static string GetString(int index) =>
        throw new NotSupportedException("String " + index + " is kept in a hidden table that is not in this source.");
}

internal static class ArrayResources
{
    public static double GetDouble(int index) =>
        throw new NotSupportedException("Number " + index + " is kept in a hidden table that is not in this source.");
}
