/*
 * Maps language codes to a device locale number and a table code, and answers lookups by those
 * locale numbers.
 */
using System.Collections.Generic;
using System.Linq;

namespace Jalmenex.MxProtocolCommon
{
    public class SupportedLanguages
    {
        static SupportedLanguages()
        {
            LanguageToModificator = new Dictionary<string, ModificatorToAscii>
            {
                { "en", new ModificatorToAscii(129, 850) },
                { "ru", new ModificatorToAscii(130, 1251) },
                { "de", new ModificatorToAscii(131, 850) },
                { "uk", new ModificatorToAscii(132, 1251) }
            };
        }

        public class ModificatorToAscii
        {
            internal ModificatorToAscii(int modificator, int tableCode)
            {
                TableCode = tableCode;
                Modificator = modificator;
            }

            public int TableCode { get; }

            public int Modificator { get; }
        }

        public static Dictionary<string, ModificatorToAscii> LanguageToModificator { get; }

        /// <summary>
        /// Finds the language whose modificator equals locale, so 131 gives 850. An unknown locale
        /// yields a default pair whose Value is null, so reading TableCode throws
        /// NullReferenceException.
        /// </summary>
        public static int GetTableCodeByLocale(int locale)
        {
            return LanguageToModificator
                .FirstOrDefault(e => e.Value.Modificator == locale)
                .Value
                .TableCode;
        }

        /// <summary>
        /// Null gives 129, and a single locale is returned as it is. Of two locales, the first that
        /// is not 129 is returned, so {129,131} gives 131 and {129,129} gives 0. Otherwise the
        /// result is 130 if present, else 0, which also covers an empty list.
        /// </summary>
        public static int GetMainDevLocale(IEnumerable<int> locales)
        {
            if (locales == null)
                return 129;

            if (locales.Count() == 1)
                return locales.First();

            if (locales.Count() == 2)
                return locales.FirstOrDefault(m => m != 129);

            return locales.FirstOrDefault(m => m == 130);
        }
    }
}
