/*
 * Case- and accent-insensitive substring matching: text and query are both lowercased and stripped
 * of diacritics before Contains is checked.
 */
using System.Text;
using System.Globalization;
using System;

public static class StringExtensions
{
    public static string SearchNormalize(this string text)
    {
        if (text == null) {
            return string.Empty;
        }

        return text.ToLower().WithoutDiacritics();
    }

    public static string WithoutDiacritics(this string text)
    {
        // FormD splits accented letters into a base letter plus combining marks. The marks are
        // dropped before recomposing, so "Café" becomes "Cafe".
        var normalized = text.Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder();

        foreach (var c in normalized)
        {
            var category = CharUnicodeInfo.GetUnicodeCategory(c);
            if (category != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(c);
            }
        }

        return builder
            .ToString()
            .Normalize(NormalizationForm.FormC);
    }

    public static bool SearchCompare(this string text, string query)
    {
        // A null or empty query matches any text. A null text becomes empty, so only such a query
        // matches it.
        if (query == null || query == string.Empty) {
            return true;
        }

        string normalizedText = text.SearchNormalize();
        string normalizedQuery = query.SearchNormalize();

        return normalizedText.Contains(normalizedQuery);
    }
}
