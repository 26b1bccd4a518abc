/*
 * Removes a leading or trailing substring once, matched ordinally, and returns the input unchanged
 * when it does not match.
 */
using System;

namespace TaldaTor.Toolbox
{
    public static class StringUtils
    {
        public static string RemovePrefix(this string str, string prefix)
        {
            Check.NotNull(str, nameof(str));
            Check.NotNull(prefix, nameof(prefix));
            return str.StartsWith(prefix, StringComparison.Ordinal) ? str.Substring(prefix.Length, str.Length - prefix.Length) : str;
        }

        public static string RemoveSuffix(this string str, string suffix)
        {
            Check.NotNull(str, nameof(str));
            Check.NotNull(suffix, nameof(suffix));
            // Only one occurrence is removed: "a.txt.txt".RemoveSuffix(".txt") gives "a.txt". An
            // empty suffix always matches and returns the whole string.
            return str.EndsWith(suffix, StringComparison.Ordinal) ? str.Substring(0, str.Length - suffix.Length) : str;
        }
    }
}
