using System;
using System.Reflection;

namespace Obrinex.ApoIdentCore
{
    /// <summary>
    /// Information about the Apo-Ident library
    /// </summary>
    /// <lastchange>
    /// version 2.0.0
    /// </lastchange>
    public static class ApoIdentInfo
    {
        /// <summary>
        /// Copyright (c) year
        /// </summary>
        /// <lastchange>
        /// version 1.0.3
        /// </lastchange>
        public const string COPYRIGHT_YEAR = "2026";

        /// <summary>
        /// Software version of 'ApoIdentSetup' assembly in three fields
        /// </summary>
        /// <lastchange>
        /// version 1.0.3
        /// </lastchange>
        public static string QSAssemblyVersion
        {
            get
            {
                // Uses the entry assembly, so the version is that of the program started, not of
                // this library; GetEntryAssembly can return null when called from unmanaged code.
                Version v = Assembly.GetEntryAssembly().GetName().Version;
                v = new Version(v.Major, v.Minor, v.Build);
                return v.ToString();
            }
        }

        /// <summary>
        /// Software version of 'ApoIdentSetup' assembly in three fields and release candidate information
        /// </summary>
        /// <lastchange>
        /// version 1.0.3
        /// </lastchange>
        public static string FullVersion
        {
            get
            {
                // Read on every call, so a later change to ReleaseCandidateVersion shows up in the
                // next result.
                string version = QSAssemblyVersion;
                // Any value of zero or more adds a suffix, so 0 yields "2.0.1_RC0"; only negative
                // values give the plain version.
                if (ReleaseCandidateVersion >= 0)
                    version += "_RC" + ReleaseCandidateVersion;
                return version;
            }
        }

        /// <summary>
        /// Create of release candidate version, -1 if not defined
        /// </summary>
        /// <lastchange>
        /// version 1.0.3
        /// </lastchange>
        public static int ReleaseCandidateVersion { get; set; } = -1;

        /// <summary>
        /// License text
        /// </summary>
        /// <lastchange>
        /// version 1.0.3
        /// </lastchange>
        public static readonly string LICENSE = Obrinex.Unix.Catalog.GetString(@"
    This program is free software: you can redistribute it and/or modify
    it under the terms of the GNU General Public License as published by
    the Free Software Foundation, either version 3 of the License, or
    (at your option) any later version.

    This program is distributed in the hope that it will be useful,
    but WITHOUT ANY WARRANTY; without even the implied warranty of
    MERCHANTABILITY or FITNESS FOR A PARTICULAR PURPOSE.  See the
    GNU General Public License for more details.

    You should have received a copy of the GNU General Public License
    along with this program.  If not, see http://www.gnu.org/licenses/ .
").Replace("    ", string.Empty);

        /// <summary>
        /// Program name prefix
        /// </summary>
        /// <lastchange>
        /// version 1.0.1
        /// </lastchange>
        public static readonly string NAME_PREFIX = "NextStep ";

        /// <summary>
        /// Program name
        /// </summary>
        /// <lastchange>
        /// version 1.0.1
        /// </lastchange>
        public static readonly string NAME = Obrinex.Unix.Catalog.GetString("Apo-Ident");

        /// <summary>
        /// Copyright description
        /// </summary>
        /// <lastchange>
        /// version 1.0.3
        /// </lastchange>
        public static readonly string COPYRIGHT = string.Format("Copyright © {0} Obrinex GmbH", COPYRIGHT_YEAR);

        /// <summary>
        /// Obrinex GmbH
        /// </summary>
        /// <lastchange>
        /// version 1.0.3
        /// </lastchange>
        public static readonly string VENDOR = "Obrinex GmbH";

        /// <summary>
        /// Authors
        /// </summary>
        /// <lastchange>
        /// version 1.0.3
        /// </lastchange>
        public static readonly string[] AUTHORS = new string[]
        {
            "Anna Berger", "Paul Meier", "Lena Vogt", "Max Hahn", "Eva Roth"
        };

        /// <summary>
        /// Application GUID
        /// </summary>
        /// <lastchange>
        /// version 1.0.2
        /// </lastchange>
        public static readonly Guid APPLICATION_GUID = new Guid("d49f4f0a-5425-4d20-87c9-ed2abc8e2e0a");
    }
}
