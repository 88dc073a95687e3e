using System.Globalization;
using System.Text;

namespace Crazy2026.Application;

public static class StringExtensions
{
    /// <summary>
    /// Strips diacritics, so "Élise" becomes "Elise".
    /// </summary>
    public static string RemoveAccents(this string text)
    {
        var builder = new StringBuilder(text.Length);
        foreach (var c in text.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                builder.Append(c);
        }

        return builder.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Trimmed and without accents, as MysteryService compares answers.
    /// </summary>
    public static string NormalizeForComparison(this string text) => (text ?? string.Empty).Trim().RemoveAccents();
}
