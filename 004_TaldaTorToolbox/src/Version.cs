/*
 * Parses dotted numeric version strings into integer components and orders them component by
 * component, ignoring trailing zeros, so "1.2" and "1.2.0" compare, test and hash as equal. Equals
 * and GetHashCode both build on the zero-trimmed components, so they agree with each other.
 * ToString rejoins all parsed numbers, trailing zeros included.
 */
using System;
using System.Linq;

namespace TaldaTor.Toolbox
{
    public class Version : IComparable<Version>, IComparable
    {
        private readonly int[] components;

        public Version(string version)
        {
            Check.NotNull(version, nameof(version));

            var parts = version.Split('.');
            if (parts.Length == 0)
            {
                parts = new[] { version };
            }
            // Every part must parse as a non-negative int. An empty part, as in "1..2" or "",
            // fails TryParse and raises ArgumentException.
            components = parts.Select(it =>
            {
                if (!int.TryParse(it, out var res))
                {
                    throw new ArgumentException($"Failed to parse <{it}>");
                }
                if (res < 0)
                {
                    throw new ArgumentException("Version can't contain negative numbers");
                }
                return res;
            }).ToArray();
        }

        public int CompareTo(object obj)
        {
            return CompareTo((Version)obj);
        }

        public int CompareTo(Version other)
        {
            Check.NotNull(other, nameof(other));
            var cmp1 = components.SkipLastWhile(it => it == 0).ToArray();
            var cmp2 = other.components.SkipLastWhile(it => it == 0).ToArray();
            // Example: 1.10 against 1.9 differs at index 1 by 10 - 9 = 1, so 1.10 is greater. The
            // result is this difference, not just -1, 0 or 1.
            for (var i = 0; i < Math.Min(cmp1.Length, cmp2.Length); i++)
            {
                var diff = cmp1[i] - cmp2[i];
                if (diff != 0)
                {
                    return diff;
                }
            }
            // When the shared prefix is equal, the longer version is greater: 1.2.1 is above 1.2.
            return cmp1.Length - cmp2.Length;
        }

        public override string ToString()
        {
            return string.Join(".", components);
        }

        public override bool Equals(object obj)
        {
            return obj is Version other && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            var hash = 0;
            foreach (var it in components.SkipLastWhile(it => it == 0))
            {
                hash = hash * 31 + it;
            }
            return hash;
        }
    }
}
