/*
 * Lazily builds and caches the control characters 0 to 31, except line feed, for callers to treat
 * as invalid; the set holds 31 characters.
 */
using System.Collections.Generic;

namespace Jalmenex.MxProtocolCommon
{
    internal static class InvalidCharacters
    {
        private static char[] _invalidCharacters;

        public static char[] Characters
        {
            get
            {
                if (_invalidCharacters == null)
                {
                    var chars = new List<char>();
                    for (int i = 0; i < 32; i++)
                    {
                        // Line feed (10) is the only control character left out of the set.
                        if (i == '\n') continue;
                        chars.Add((char)i);
                    }
                    _invalidCharacters = chars.ToArray();
                }
                return _invalidCharacters;
            }
        }
    }
}
