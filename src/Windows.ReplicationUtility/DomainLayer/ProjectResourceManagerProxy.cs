/*
 * Answers resource lookups from a resources file embedded in the executing assembly, found by its
 * name suffix. The file is read into a dictionary on the first call, and later calls only look up
 * that dictionary. The culture argument is ignored, so every culture gets the same values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Expressions;

namespace Windows.ReplicationUtility.DomainLayer
{
    public sealed class ProjectResourceManagerProxy : ResourceManager
    {
        /// <summary>
        /// Null until the first lookup, then holds every entry of the embedded file keyed by entry
        /// name.
        /// </summary>
        private Dictionary<string, object> _resourceDictionary;

        private object GetResource(string resourceName)
        {
            if (_resourceDictionary == null)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                // The first manifest name ending with the configured file name is used.
                string manifestResourceName = executingAssembly.GetManifestResourceNames().FirstOrDefault(item => item.EndsWith(Constants.ExternalResourcesFileName));
                Stream stream = executingAssembly.GetManifestResourceStream(manifestResourceName);
                if (stream == null)
                    throw new InvalidOperationException();
                using (var resourceReader = new ResourceReader(stream))
                    _resourceDictionary = resourceReader.GetDictionaryEntries().ToDictionary(entry => entry.Key.ToString(), entry => entry.Value);
            }

            object result;
            // An unknown name yields null instead of throwing, so callers must cope with a missing
            // resource.
            return !_resourceDictionary.TryGetValue(resourceName, out result) ? null : result;
        }

        public override object GetObject(string name, System.Globalization.CultureInfo culture) { return GetResource(name); }

        public override object GetObject(string name) { return GetObject(name, System.Globalization.CultureInfo.CurrentCulture); }
    }
}
