/*
 * Prepares commodity marks: escapes delimiter characters and extracts the GTIN.
 */
namespace ObriRel.MarkingExternalOperation.Helpers;

internal static class MarkHelper
{
    internal static string EscapeSpecialCharacters(string field)
    {
        // Backslashes are doubled first, so the backslashes added for #, : and | are not doubled
        // again. For example, "a#b" becomes "a\#b".
        return field
            .Replace(@"\", @"\\")
            .Replace("#", @"\#")
            .Replace(":", @"\:")
            .Replace("|", @"\|");
    }

    internal static string GetGtinFromMark(string mark)
    {
        // Takes the 14 characters after the first two and throws if the mark has fewer than 16
        // characters.
        return mark.Substring(2,14);
    }
}
