using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EnhancedPrefabLoader.API.Extensions;

/// <summary>
/// Turns enum and identifier names into display text, and back.
/// </summary>
public static class TextExtensions
{
    /// <summary>
    /// Turns an identifier into display words: underscores become spaces, joined words are split
    /// ("SuperRare" gives "Super Rare"), and each word is capitalised, an all-capitals word too
    /// ("EX_RARE" gives "Ex Rare").
    /// </summary>
    /// <param name="value">The identifier, e.g. an enum name.</param>
    /// <returns>The display text; null or empty input is returned as it is.</returns>
    public static string Prettierize(this string value)
    {
        if (string.IsNullOrEmpty(value))
            return value;

        var words = new List<string>();
        var word = new StringBuilder();
        for (int i = 0; i < value.Length; i++)
        {
            char c = value[i];
            if (c == '_' || char.IsWhiteSpace(c))
            {
                Flush();
                continue;
            }

            // A capital starts a word after a lower-case letter or a digit, and ends a run of
            // capitals when a lower-case letter follows it ("HTMLText" gives "HTML" and "Text").
            if (word.Length > 0 && char.IsUpper(c))
            {
                char previous = value[i - 1];
                bool nextIsLower = i + 1 < value.Length && char.IsLower(value[i + 1]);
                if (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && nextIsLower))
                    Flush();
            }

            word.Append(c);
        }
        Flush();

        return string.Join(" ", words.Select(Capitalise));

        void Flush()
        {
            if (word.Length == 0)
                return;
            words.Add(word.ToString());
            word.Clear();
        }
    }

    private static string Capitalise(string word)
    {
        string rest = word.Substring(1);
        if (word.Length > 1 && !word.Any(char.IsLower))
            rest = rest.ToLowerInvariant();
        return char.ToUpperInvariant(word[0]) + rest;
    }

    /// <summary>
    /// Parses the string as a member of the enum, case-sensitively.
    /// </summary>
    /// <typeparam name="TEnum">The enum to parse to.</typeparam>
    /// <param name="value">The member's name (or number).</param>
    /// <returns>The value, or null when the string does not parse.</returns>
    public static TEnum? TryParseToEnum<TEnum>(this string value) where TEnum : struct, Enum
    {
        return Enum.TryParse(value, out TEnum result) ? result : null;
    }
}
