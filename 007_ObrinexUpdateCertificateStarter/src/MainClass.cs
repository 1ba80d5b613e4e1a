using System;
using System.IO;
using System.Reflection;
using Obrinex.AnalysisModule;
using Obrinex.Common;
using Obrinex.Common.RegistryManagement;
using Obrinex.UpdateCertificate;


namespace Obrinex.UpdateCertificateStarter {
   /// <summary>
   /// Main class of update certificate starter module.
   /// </summary>
   class MainClass {
      /// <summary>
      /// Main method of update certificate automatic start
      /// </summary>
      /// <param name="args">
      /// Command line arguments
      /// </param>
      public static void Main(string[] args) {
         try {
            string exePath = Assembly.GetEntryAssembly().Location;
            exePath = Path.GetDirectoryName(exePath);
            exePath = Path.Combine(exePath, "Gtk", "bin");
            // PATH is replaced, not extended, so only the bundled Gtk/bin folder is searched for
            // native libraries; this must happen before Backend.Init loads the toolkit.
            Environment.SetEnvironmentVariable("PATH", exePath);

            Backend.Init(Backend.BackendToolkitType.GTK, true);

            // get list of Obrinex software the user ever installed.
            MSRegistry msReg   = MSRegistry.Create();
            HSRegistryEntry qm = msReg.QuantifierModule;
            HSRegistryEntry id = msReg.IdentModule;

            // identify most recently installed Obrinex software version
            HSRegistryEntry hsRegEntry = null;
            AnalysisType    analysisType = AnalysisType.Invalid;
            if (qm.HasRegistryEntry) {
               analysisType = AnalysisType.Quantification;
               hsRegEntry   = qm;
            }
            // The identifier wins only if strictly newer; on equal install dates the quantifier is
            // kept.
            if (id.HasRegistryEntry && id.InstallDate > qm.InstallDate) {
               analysisType = AnalysisType.Identification;
               hsRegEntry   = id;
            }

            // If neither module has a registry entry, hsRegEntry is still null here and the
            // exception is reported by the catch below.
            UpdateCertificateDrawer.Run(hsRegEntry.FullVersion, hsRegEntry.InstallDate, analysisType,
                                        hsRegEntry.Locale, null, true);
         }
         catch (Exception ex) {
            // Failures are only printed; Main still returns normally.
            Console.WriteLine("Cannot create update certificate: {0}", ex);
         }
      }
   }
}
