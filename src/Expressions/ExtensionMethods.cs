using System.Collections;
using System.Collections.Generic;
using System.Resources;

namespace Expressions
{
    /// <summary>
    /// Класс расширения
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Метод расширения для перебора всех ресурсов из потока ридера
        /// </summary>
        /// <param name="resourceReader"></param>
        /// <returns></returns>
        public static IEnumerable<DictionaryEntry> GetDictionaryEntries(this ResourceReader resourceReader)
        {
            // The reader's own enumerator is used so each entry is yielded as a DictionaryEntry;
            // enumeration starts only when the result is iterated, and the reader must stay open
            // until then.
            var enumerator = resourceReader.GetEnumerator();
            while (enumerator.MoveNext())
                yield return enumerator.Entry;
        }
    }
}
