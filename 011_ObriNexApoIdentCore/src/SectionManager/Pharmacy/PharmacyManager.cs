/*
 * Manages the pharmacy section of a report: the operator input and the archive state of the
 * configuration profiles. When the manager is built, every profile checks its archive. Changes in
 * the operator's validity then feed a completion flag, which is true only when a current profile
 * exists and the operator entry is valid. CheckArchive raises ArchiveMissed with a prepared
 * message when the current profile's archive is missing, and CreateArchive tries to rebuild it.
 * After a substance is chosen, the operator may be taken from third-party exchange data or filled
 * with a test value, and completion is then recomputed.
 */
using Obrinex.Unix;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using System;
using Obrinex.ApoIdentCore.SectionManager.Pharmacy.Fields;
using Obrinex.ApoIdentCore.SoftwareDevelopment;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;

namespace Obrinex.ApoIdentCore.SectionManager.Pharmacy
{
    public class PharmacyManager : ISectionManager
    {
        /// <summary>
        /// Backing field for IsComplete; write it only through the setter so CompleteStateChanged
        /// stays in step with the value.
        /// </summary>
        bool is_complete;

        public event EventHandler ArchiveMissed = null;
        public event EventHandler CompleteStateChanged = null;

        public OperatorField Operator { get; private set; } = new OperatorField();

        public PharmacyManager(ProfileManager all_profile_settings,
            DevelopmentSupport development_support)
        {
            ProfileManager = all_profile_settings;
            DevelopmentSupport = development_support;

            foreach (var profile in ProfileManager.AllProfiles.Values)
            {
                // Runs once per profile at construction so ArchiveMissing is already set when
                // CheckArchive reads it for the current profile.
                profile.CheckMissingArchive();
            }

            // Each change in the operator's validity recomputes completion; the profile half of
            // the condition is read again at that moment.
            Operator.ValidStateChanged += (sender, e) => { SetCompletionState(); };
        }

        public void CheckArchive()
        {
            // Returns quietly when no profile is selected or its archive is present, so
            // ArchiveMissed is raised only for a real missing archive.
            if (ProfileManager.CurrentProfile == null) { return; }
            if (!ProfileManager.CurrentProfile.ArchiveMissing) { return; }

            // The message is stored before the event is raised so handlers can read
            // ArchiveMissingMessage from this object.
            ArchiveMissingMessage = string.Format(Catalog.GetString("The Apo-Ident archive directory \"{0}\" " +
                "for configuration profile \"{1}\" is unavailable. This may be a temporary problem with a " +
                "network resource or removable storage device.\n\n- You can create a new archive in the " +
                "<i>settings -> report settings</i>\n- or you close this application and restore the archive " +
                "and restart the software.\n\nIf you continue anyway, all data for this profile of this " +
                "session will be get lost after closing application."),
                ProfileManager.CurrentProfile.ArchiveDirPath, ProfileManager.CurrentProfile.Name);

            ArchiveMissed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The flag is cleared before the create attempt; a failed creation logs to the console
        /// and marks the archive missing again.
        /// </summary>
        public void CreateArchive(ProfileSettings profile)
        {
            if (ProfileManager.CurrentProfile == null) { return; }

            profile.ArchiveMissing = false;

            try
            {
                System.IO.Directory.CreateDirectory(profile.ArchiveDirPath);
                profile.CreateMetadataDir();
                profile.LoadCacheData(true);
            }
            catch (Exception exception)
            {
                profile.ArchiveMissing = true;
                Console.WriteLine("Cannot create archive '{0}': {1}",
                                  ProfileManager.CurrentProfile.ArchiveDirPath, exception);
            }
        }
        void SetCompletionState()
        {
            // Both a selected profile and a valid operator entry are required; losing either one
            // makes the section incomplete.
            IsComplete = (ProfileManager.CurrentProfile != null) && Operator.IsEntryValid;
        }

        public void UpdateAfterSubstanceSelection(SubstancesCatalog substances_catalog)
        {
            // set the operator from the delivered exchange data
            if (substances_catalog.SelectionType == SubstanceSelectionType.ThirdParty)
            {
                // FireEvent is switched off around the assignment and back on after it; completion
                // is instead recomputed once at the end of this method.
                Operator.FireEvent = false;
                Operator.Entry = substances_catalog.ExchangeData.User;
                Operator.FireEvent = true;
            }

            SetTestPharmacyValues();

            // The null-conditional skips the completion defaults when no profile is selected, and
            // SetCompletionState then reports the section as incomplete.
            ProfileManager.CurrentProfile?.SetAutpCompletionsInitialValues(substances_catalog.Substance);
            SetCompletionState();
        }

        public void Clear()
        {
        }

        public void Reset()
        {
        }

        public bool IsComplete
        {
            get
            {
                return is_complete;
            }
            private set
            {
                // Equal values return early, so listeners hear only of real changes between
                // complete and incomplete.
                if (is_complete == value) { return; }

                is_complete = value;
                CompleteStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public ProfileManager ProfileManager { get; set; }

        public string ArchiveMissingMessage { get; private set; }

        private void SetTestPharmacyValues()
        {
            // A test operator is set only when test mode is on and the Report flag is part of the
            // development mode; otherwise the entry is left unchanged.
            if (!DevelopmentSupport.IsTestMode) { return; }
            if (!DevelopmentSupport.Mode.HasFlag(DevelopmentMode.Report)) { return; }

            Operator.FireEvent = false;
            Operator.Entry = "Operator";
            Operator.FireEvent = true;
        }

        DevelopmentSupport DevelopmentSupport { get; set; }

    }
}
