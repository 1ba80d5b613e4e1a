/*
 * Holds the release information that is read from global_application_info.xml for the whole set of
 * applications: a release id, a Guid, a creation date and a locale. The static Read and Write
 * methods hand the object to DataSerializer, from a path or stream and to a path.
 */
using Obrinex.Common.I18n;
using Obrinex.Common.IO;
using System;
using System.IO;
using System.Runtime.Serialization;

namespace Obrinex.AnalysisModule.PlsnStructure
{
    [DataContract]
    public class PlsnMetaData
    {
        #region Public Methods

        public static PlsnMetaData Read(string file_path)
        {
            return DataSerializer.Read<PlsnMetaData>(file_path);
        }

        public static PlsnMetaData Read(Stream stream)
        {
            return DataSerializer.Read<PlsnMetaData>(stream);
        }

        public static void Write(PlsnMetaData data, string file_path)
        {
            DataSerializer.Write(data, file_path);
        }

        #endregion Public Methods

        #region Constructors

        public PlsnMetaData()
        {
            
        }


        #endregion Constructors

        #region Properties
        /// <summary>
        /// Order values fix the element sequence when serialized, so existing files depend on them
        /// staying stable.
        /// </summary>
        [DataMember(Order = 1)]
        public string ReleaseId { get; set; }
             [DataMember(Order = 2)]
        public Guid Guid { get; set; }

        [DataMember(Order = 3)]
        public DateTime CreationDate { get; set; }
        [DataMember(Order = 4)]
        public CatalogLocale.LocaleType Locale { get; set; }
        #endregion Properties
    }
}
