/*
 * Entry point. It takes the thread cultures from the current UI culture and installs handlers for
 * unhandled errors. It also resolves assemblies from the executable's embedded resources, then
 * hands the arguments to CompositionRoot.Start. A requested assembly is looked up as a manifest
 * resource ending in its "Name.dll". When the request names a culture, the resource name must also
 * carry that culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Windows.ReplicationUtility
{
    static class Program
    {
        [STAThread]
        private static void Main(string[] arguments)
        {
            var currentUiCulture = System.Globalization.CultureInfo.CurrentUICulture;
            // Both formatting and UI culture follow the UI language.
            Thread.CurrentThread.CurrentUICulture = currentUiCulture;
            Thread.CurrentThread.CurrentCulture = currentUiCulture;
            Thread.CurrentThread.SetDefaultCultureForAllThreads(currentUiCulture);
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Registered before CompositionRoot is created, so assemblies the runtime cannot find
            // on disk can come from embedded resources.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
            AppDomain.CurrentDomain.UnhandledException += (sender, args) => MessageBox.Show(args.ExceptionObject.ToString());
            Application.ThreadException += OnApplicationThreadException;
            try
            {
                var compositionRoot = new CompositionRoot();
                compositionRoot.Start(arguments);
            }
            finally
            {
                // Removed whether Start returns or throws.
                Application.ThreadException -= OnApplicationThreadException;
            }
        }

        private static void OnApplicationThreadException(object o, ThreadExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.ToString(), Properties.Resources.AppTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);

            var fileName = assemblyName.Name + ".dll";
            var executingAssembly = Assembly.GetExecutingAssembly();

            var resourceStreamNames = executingAssembly.GetManifestResourceNames();
            var resourceStreamName = GetResourceName(resourceStreamNames, fileName, assemblyName.CultureInfo.Name);

            // Returning null tells the runtime that this handler cannot supply the assembly.
            if (resourceStreamName == null)
            {
                return null;
            }

            using (var assemblyStream = executingAssembly.GetManifestResourceStream(resourceStreamName))
            {
                if (assemblyStream == null) return null;

                var bytes = new byte[assemblyStream.Length];
                assemblyStream.Read(bytes, 0, bytes.Length);
                // The assembly is loaded from an in-memory copy of the resource bytes.
                return Assembly.Load(bytes);
            }
        }

        private static string GetResourceName(IEnumerable<string> resourceNames, string name, string culture)
        {
            if (!string.IsNullOrWhiteSpace(culture))
                return resourceNames.FirstOrDefault(item => item.ToLower().EndsWith(culture.Replace('-', '_').ToLower() + "." + name.ToLower()));
            // With no culture, the match is a case-sensitive suffix test, and the first matching
            // resource wins.
            return resourceNames.FirstOrDefault(item => item.EndsWith(name));
        }
    }
}
