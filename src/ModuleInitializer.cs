using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Garranix.Tools
{
    /// <summary>
    /// Used by module initialization.
    /// </summary>
    internal class ModuleInitializer
    {
    /// <summary>
    /// Initializes the module.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    public static void Run()
    {
      // Registered once so that later assembly loads that fail on disk fall back to embedded
      // copies.
      AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
    }

        /// <summary>
        /// Handles the AssemblyResolve event of the CurrentDomain control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="ResolveEventArgs"/> instance containing the event data.</param>
        /// <returns>The assembly that resolves the type, assembly, or resource; or null if the assembly cannot be resolved.</returns>
        private static Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            string sNamespace = typeof(ModuleInitializer).Namespace;
            string sResourceName = sNamespace + ".Resources." + new AssemblyName(args.Name).Name + ".dll";
            return LoadAssemblyFromResource(sResourceName);
        }

        /// <summary>
        /// Loads the assembly from resource.
        /// </summary>
        /// <param name="sResourceName">Name of the resource.</param>
        /// <returns>The assembly from the embedded resource.</returns>
        private static Assembly LoadAssemblyFromResource(string sResourceName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(sResourceName))
            {
                // Returning null lets the runtime report its usual load failure for names with no
                // embedded copy.
                if (stream == null)
                  return null;

                byte[] assemblyData = new byte[stream.Length];
                stream.Read(assemblyData, 0, assemblyData.Length);

                // The assembly is loaded from a byte array, so it has no file location on disk.
                return Assembly.Load(assemblyData);
            }
        }
  }
}
