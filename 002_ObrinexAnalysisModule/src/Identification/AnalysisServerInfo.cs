using System;
using Obrinex.Common.I18n;

namespace Obrinex.AnalysisModule.Identification
{
    /// <summary>
    /// What an analysis server tells about itself: versions, installation, release state and
    /// model.
    /// </summary>
    public class AnalysisServerInfo
    {
        public ServerVersion Version { get; set; } = new ServerVersion();

        public DateTime InstallDate { get; set; }

        public DateTime CreationTimestamp { get; set; }

        public bool IsRelease { get; set; }

        public CatalogLocale.LocaleType Locale { get; set; }

        public string ModelTypeInfo { get; set; } = string.Empty;

        public class ServerVersion
        {
            /// <summary>
            /// Version of the module (model data), as printed on reports.
            /// </summary>
            public string ModuleVersion { get; set; } = string.Empty;

            public string ModuleSubVersion { get; set; } = string.Empty;

            /// <summary>
            /// Major.minor of the server program; must equal the application's.
            /// </summary>
            public string ShortAssemblyVersion { get; set; } = string.Empty;
        }
    }
}
