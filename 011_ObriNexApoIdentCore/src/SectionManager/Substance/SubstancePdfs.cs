/*
 * Keeps local copies of the module's PDF documents in step with the analysis server and opens them
 * in the system viewer: update certificates, license texts, validation and additional test
 * documents, and the substance overview lists. CheckForPdfUpdates compares the server's install
 * date, the localized cache directory and the 2.1 mode against the stored RemoteSettings, and
 * raises update flags per document kind. The Update methods then rebuild the documents and clear
 * their flag, and the Show methods refuse to open a document whose flag is still raised. Each kind
 * follows one scheme: when flagged, wipe its directory; recreate it; then rewrite each file that
 * is missing or flagged. The substance overview lists are built on a background thread, whose
 * progress is reported through IsUpdatingSubstancePdfs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.Common.IO;
using Obrinex.Pdf.SubstanceOverview;
using Obrinex.UpdateCertificate;
using Obrinex.Unix;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;

namespace Obrinex.ApoIdentCore.SectionManager.Substance
{
    public partial class SubstancePdfs
    {        
        #region Fields

        /// <summary>
        /// This value is sticky: once the localized cache directory has been found missing, it
        /// stays false. CheckForPdfUpdates then stops probing the disk and forces a reinstall of
        /// the documents on every later call.
        /// </summary>
        bool LocalizedCacheDirExists { get; set; } = true;

        #endregion        

        #region Constructor

        /// <summary>
        /// The profile manager is held as a factory and is invoked each time a PDF is created, so
        /// the company name comes from whichever profile is current at that moment.
        /// </summary>
        public SubstancePdfs(Func<ProfileManager> profile_manager, SubstanceManager substance_mamanager, ApoIdentFileSystem file_system)
        {
            this.ProfileManager = profile_manager;
            this.SubstanceManager = substance_mamanager;
            this.FileSystem = file_system;
        }

        #endregion

        #region Check For Updates

        /// <summary>
        /// When the module is unavailable, or for quantification outside 2.1 mode, it resets the
        /// stored settings and returns false. Otherwise it refreshes the stored server metadata and
        /// classifier lists and returns true. It only raises flags; the matching Update methods
        /// must run afterwards to rebuild the documents.
        /// </summary>
        public bool CheckForPdfUpdates (AnalysisType analysis_type, bool is_es20, bool module_is_available)
        {
            RemoteSettings remote_settings = this.SubstanceManager.GetRemoteSettings(analysis_type);

            bool reset = !module_is_available;

            if (analysis_type == AnalysisType.Quantification && !is_es20)
                reset = true;

            if (reset)
            {
                remote_settings.Reset();
                return false;
            }

            AnalysisServerInfo server_info = this.SubstanceManager.GetServerInfo(analysis_type);
            bool install_new = false;
            bool apo2_1 = false;

            // The date is rebuilt from its components, which drops fractions of a second so it
            // compares equal to the stored value; for example, a server time of 10:15:30.750
            // becomes 10:15:30.
            DateTime install_date = new DateTime(server_info.InstallDate.Year,
                                                         server_info.InstallDate.Month,
                                                         server_info.InstallDate.Day,
                                                         server_info.InstallDate.Hour,
                                                         server_info.InstallDate.Minute,
                                                         server_info.InstallDate.Second);

            // This comparison must happen before the new date is stored further down; after the
            // assignment it would never see a reinstall.
            if (remote_settings.InstallDate != install_date)
                install_new = true;

            if (this.LocalizedCacheDirExists)
                this.LocalizedCacheDirExists = Directory.Exists(this.FileSystem.LocalizedCacheDataDirPath);

            if (!this.LocalizedCacheDirExists)
                install_new = true;

            // The stored 2.1 flag is read here, before it is overwritten with is_es20 below. A
            // change of mode forces only the substance overview lists to be rebuilt.
            if (analysis_type == AnalysisType.Identification && remote_settings.IsApoIdent_2_1 != is_es20)
                apo2_1 = true;


            remote_settings.InstallDate = install_date;
            remote_settings.ModuleVersion = server_info.Version.ModuleVersion;
            remote_settings.Locale = server_info.Locale;
            remote_settings.TestVersion = !server_info.IsRelease;
            remote_settings.IsApoIdent_2_1 = is_es20;
            remote_settings.ServerSuffix = server_info.Version.ModuleSubVersion;
            // AddMonths adds six calendar months and clamps to the last day of the month where
            // needed, so the 31st plus six months in a 30-day month lands on the 30th.
            remote_settings.ReleaseExpirationTime = server_info.CreationTimestamp.AddMonths(6);

            // The three classifier lists are rebuilt from the catalog on every call, so models no
            // longer present for this analysis type drop out.
            remote_settings.ManagedClassifiers.Clear();
            remote_settings.ValidatedClassifiers.Clear();
            remote_settings.AdditionalTestedClassifiers.Clear();

            foreach (IdentModelClass model in this.SubstanceManager.SubstancesCatalog.AllModelClasses.Where(m => m.DatabaseInfo.AnyalysisType == analysis_type).ToList())
            {
                if (model.HasValidationDocument)
                    remote_settings.ValidatedClassifiers.Add(model.Name);
                if (model.HasAdditionalTestDocument)
                    remote_settings.AdditionalTestedClassifiers.Add(model.Name);
                remote_settings.ManagedClassifiers.Add(model.Name);
            }

            // The four document kinds tied to an installation are flagged together. The substance
            // overview flag is raised only by the mode change above, not by a new install.
            if (install_new)
            {
                remote_settings.UpdateUpdateCertificate = true;
                remote_settings.UpdateLicenseText       = true;
                remote_settings.UpdateValidationPdfs    = true;
                remote_settings.UpdateAdditionalTestsPdfs = true;
            }

            if (apo2_1)
                remote_settings.UpdateSubstancePdfs = true;

            return true;
        }

        #endregion

        #region Additional test

        /// <summary>
        /// Throws while the additional test flag is raised, because the files on disk may be stale
        /// or partly replaced. A null model class name selects the single identification document
        /// that UpdateIdentModuleAdditionalTestDocu writes.
        /// </summary>
        public void ShowAdditionalTestPdf(AnalysisType analysis_type, string model_class_name = null)
        {
            if (this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateAdditionalTestsPdfs)
                throw new Exception(string.Format(Catalog.GetString("An error occurred while getting the document from the {0}."), analysis_type.GetProductName()));

            string doc = this.FileSystem.GetAdditionalTestFile (analysis_type, model_class_name);

            if (!File.Exists(doc))
                throw new Exception(Catalog.GetString("Cannot find the file."));

            // Backslashes are turned into forward slashes so that a Windows-style path forms a
            // valid file URI.
            Unix.Process.OpenUri("file://" + doc.Replace("\\", "/"));
        }

        /// <summary>
        /// Errors are logged, not thrown. If anything escapes the inner calls, the flag stays
        /// raised and ShowAdditionalTestPdf keeps refusing the documents.
        /// </summary>
        public void UpdateAdditionalTestsPdfs(AnalysisType analysis_type)
        {
            try
            {
                Console.WriteLine("UpdateAdditionalTestsPdfs() for {0} ...", analysis_type.GetProductName());

                string doc_dir_path = this.FileSystem.GetAdditionalDocuDir(analysis_type);

                // With the flag raised, the whole directory is removed, so documents of model
                // classes no longer in the catalog disappear. Without the flag, existing files are
                // kept and only missing ones are fetched.
                if (this.NeedUpdateAdditionalDocuments(analysis_type) && Directory.Exists(doc_dir_path))
                    Directory.Delete(doc_dir_path, true);
                
                Directory.CreateDirectory(doc_dir_path);

                this.UpdateAllAdditionalTestDocuments (analysis_type);                
                // The flag is cleared even when single documents failed, because
                // UpdateAllAdditionalTestDocuments catches errors per document. Files left missing
                // are fetched again on a later call through the missing-file check.
                this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateAdditionalTestsPdfs = false;
            }
            catch (Exception e)
            {
                Console.WriteLine("UpdateAdditionalTestsPdfs() failed: {0}", e);
            }
        }

        void UpdateAllAdditionalTestDocuments (AnalysisType analysis_type)
        {
            // Identification has one shared document instead of one per model class.
            if (analysis_type == AnalysisType.Identification)
            {
                this.UpdateIdentModuleAdditionalTestDocu();
                return;
            }

            foreach (IdentModelClass model_class in SubstancesCatalog.AdditionalTestModelClasses)
            {
                // Together with the check below, documents are written only when analysis_type is
                // Quantification; any other type leaves the directory empty.
                if (model_class.DatabaseInfo.AnyalysisType != AnalysisType.Quantification)
                    continue;

                if (model_class.DatabaseInfo.AnyalysisType == analysis_type)
                {
                    try
                    {
                        string file = this.FileSystem.GetAdditionalTestFile (analysis_type, model_class.Name);

                        if (!this.NeedUpdateAdditionalDocuments(analysis_type, file))
                            continue;

                        // The old file must go first because FileMode.CreateNew fails when the
                        // file already exists. A failed delete is ignored here and then shows up
                        // as that CreateNew failure in the catch below.
                        try { File.Delete(file); } catch {}

                        byte[] doc = this.SubstanceManager.GetAdditionalTestDocument (model_class);

                        using (FileStream fs = new FileStream(file, FileMode.CreateNew))
                            fs.Write(doc, 0, doc.Length);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Cannot read additional test document {0}: {1}", model_class.Name, e.Message);
                    }
                }
            }
        }

        void UpdateIdentModuleAdditionalTestDocu ()
        {
            try
            {
                string file = this.FileSystem.GetAdditionalTestFile (AnalysisType.Identification, null);

                if (!this.NeedUpdateAdditionalDocuments(AnalysisType.Identification, file))
                    return;
                
                try { File.Delete(file); } catch {}
                
                // A null model class asks the manager for the document that covers all of
                // identification.
                byte[] doc = this.SubstanceManager.GetAdditionalTestDocument (null);
                
                using (FileStream fs = new FileStream(file, FileMode.CreateNew))
                    fs.Write(doc, 0, doc.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine("Cannot read additional test document {0}: {1}", "additional-tests.pdf", e.Message);
            }
        }

        /// <summary>
        /// Without a file, only the flag decides; this is the form used for the directory-level
        /// check. With a file, a missing file forces an update even when the flag is clear.
        /// </summary>
        bool NeedUpdateAdditionalDocuments(AnalysisType analysis_type, string file = null)
        {
            if (!string.IsNullOrEmpty(file) && !File.Exists(file))
                return true;

            return this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateAdditionalTestsPdfs;
        }

        #endregion        

        #region Substance Overview

        /// <summary>
        /// Selects one of the three substance overview files: all subscribed substances, those with
        /// a sample insert, and the changes made by the current update.
        /// </summary>
        public enum PdfListType
        {
            Available,
            Insert,
            Added
        }
        
        public void ShowSubstanceOverviewPdf(PdfListType type)
        {            
            string doc = string.Empty;

            switch (type)
            {
                case PdfListType.Available:
                    doc = this.FileSystem.SubstanceOverviewAvailableFilePath;
                    break;

                case PdfListType.Insert:
                    doc = this.FileSystem.SubstanceOverviewInsertFilePath;
                    break;

                case PdfListType.Added:
                    doc = this.FileSystem.SubstanceOverviewAddedFilePath;
                    break;
            }

            // Throws while the overview lists are being rebuilt or after their rebuild failed,
            // because the flag is cleared only once all three lists have been processed.
            if (this.SubstanceManager.GetRemoteSettings(AnalysisType.Identification).UpdateSubstancePdfs)
                throw new Exception(string.Format(Catalog.GetString("An error occurred while getting the document from the {0}."), AnalysisType.Identification.GetProductName()));

            // The Added file exists only when the server supplied change data (see
            // UpdateChangedSubstances), so its absence gets its own message.
            if (type == PdfListType.Added && !File.Exists(doc))           
                throw new Exception(Catalog.GetString("For this update 'Substance and Batch Maintenance' is not available."));            

            if (!File.Exists(doc))
                throw new Exception(Catalog.GetString("Cannot find file"));

            Unix.Process.OpenUri("file://" + doc.Replace("\\", "/"));
        }

        /// <summary>
        /// Set before the worker thread starts and cleared in the worker's finally block, so
        /// callers can poll it to learn when the lists are ready.
        /// </summary>
        public bool IsUpdatingSubstancePdfs { get; private set; }

        /// <summary>
        /// Returns at once, because the lists are built on a separate thread. Only identification
        /// has substance overview lists.
        /// </summary>
        public void UpdateSubstancePdfs(AnalysisType analysis_type)
        {
            if (analysis_type != AnalysisType.Identification)
                return;

            try
            {
                this.IsUpdatingSubstancePdfs = true;

                Thread update_thread = new Thread (new ThreadStart(this.DoUpdateSubstancePdfs));
                update_thread.Start();
            }
            catch (Exception e)
            {
                // Reset here because DoUpdateSubstancePdfs never ran to clear it when the thread
                // could not be started.
                this.IsUpdatingSubstancePdfs = false;
                Console.WriteLine("UpdateSubstancePdfs() failed: {0}", e.ToString());
                return;
            }
        }

        void DoUpdateSubstancePdfs()
        {
            try
            {
                string doc_dir_path = this.FileSystem.SubstanceOverviewDirPath;

                // A raised flag wipes all three lists together; otherwise only the missing files
                // are rebuilt below.
                if (this.NeedUpdateSubstances() && Directory.Exists(doc_dir_path))
                    Directory.Delete(doc_dir_path, true);

                Directory.CreateDirectory(doc_dir_path);

                // The lists are built in this order. An exception in one skips the rest and leaves
                // the flag raised, so the next run rebuilds all three.
                this.UpdateAvailableSubstances();
                this.UpdateInsertSubstances();
                this.UpdateChangedSubstances();
                                
                this.SubstanceManager.GetRemoteSettings(AnalysisType.Identification).UpdateSubstancePdfs = false;
            }
            catch (Exception e)
            {
                Console.WriteLine("DoUpdateAllSubstanceDocument() failed: {0}", e.ToString());
                return;
            }
            finally
            {
                this.IsUpdatingSubstancePdfs = false;
            }
        }

        void UpdateAvailableSubstances()
        {
            if (!this.NeedUpdateSubstances(this.FileSystem.SubstanceOverviewAvailableFilePath))
                return;

            try { File.Delete(this.FileSystem.SubstanceOverviewAvailableFilePath); } catch {}

            // Not limited to insertable substances, and with one entry per default name, so every
            // name of a substance is listed separately.
            PdfModelStructure pdf_structure = this.GetSubstanceOverviewPdfData(false, true);

            pdf_structure.ListOfContentsHeader = Catalog.GetString("List of Contents - Subscribed Substances");
            // The null-conditional gives a null version instead of throwing when no server info is
            // available.
            pdf_structure.Version = this.SubstanceManager.GetServerInfo(AnalysisType.Identification)?.Version.ModuleVersion;
            pdf_structure.ShowClassificationColumn = true;

            OverviewPdfCreator.Create (pdf_structure, this.ProfileManager.Invoke().CompanyNameForInquiries, this.FileSystem.SubstanceOverviewAvailableFilePath, OverviewErrorType.None);
        }

        void UpdateInsertSubstances()
        {
            if (!this.NeedUpdateSubstances(this.FileSystem.SubstanceOverviewInsertFilePath))
                return;

            try { File.Delete(this.FileSystem.SubstanceOverviewInsertFilePath); } catch {}

            PdfModelStructure pdf_structure = this.GetSubstanceOverviewPdfData (true, true);

            // When no visible substance can be inserted, no file is written.
            // ShowSubstanceOverviewPdf then reports the file as missing, and the missing-file
            // check makes every later run try again.
            if (pdf_structure != null && !pdf_structure.IsEmpty)
            {
                pdf_structure.ListOfContentsHeader = Catalog.GetString("List of Contents - Subscribed Substances with Sample Insert");
                pdf_structure.Version = this.SubstanceManager.GetServerInfo(AnalysisType.Identification)?.Version.ModuleVersion;
                pdf_structure.ShowClassificationColumn = false;

                OverviewPdfCreator.Create (pdf_structure, this.ProfileManager.Invoke().CompanyNameForInquiries, this.FileSystem.SubstanceOverviewInsertFilePath, OverviewErrorType.None);
            }
        }

        private void UpdateChangedSubstances()
        {
            if (!this.NeedUpdateSubstances(this.FileSystem.SubstanceOverviewAddedFilePath))
                return;

            try { File.Delete(this.FileSystem.SubstanceOverviewAddedFilePath); } catch {}

            byte[] pdf_bytes = this.SubstanceManager.GetUpdateChanges();

            // No change data means no Added file, which ShowSubstanceOverviewPdf reports as not
            // available for this update.
            if (pdf_bytes == null)
                return;

            FileIOHelper.ToFile (pdf_bytes, this.FileSystem.SubstanceOverviewAddedFilePath);
        }
        
        /// <summary>
        /// Builds the overview data from the master model classes, grouped by model class name and
        /// sorted at the end. only_insert drops substances that cannot be inserted, and
        /// list_all_default_names splits a substance into one entry per default name. Entries are
        /// created only on the first match, so model classes without a qualifying substance get no
        /// entry. A substance listed under several classifications gets entries for each one.
        /// </summary>
        PdfModelStructure GetSubstanceOverviewPdfData (bool only_insert, bool list_all_default_names)
        {
            PdfModelStructure modelstructure = new PdfModelStructure();

            foreach (IdentModelClass model_class in this.SubstancesCatalog.MasterModelClasses)
            {
                foreach (IdentClassification  cls in model_class.Classifications)
                {
                    foreach (IdentSubstance subst in cls.Substances)
                    {
                        if (!subst.IsVisible)
                            continue;
                        if (only_insert && !subst.CanInsert)
                            continue;

                        // Entries are found by name with a linear search, so two model classes
                        // with the same name share one entry.
                        PdfModelClassEntry model_entry = modelstructure.ModelClasses.Find(x => x.ModelClassName == model_class.Name);

                        if (model_entry == null)
                        {
                            model_entry = new PdfModelClassEntry();
                            model_entry.ModelClassName = model_class.Name;

                            modelstructure.ModelClasses.Add (model_entry);
                        }

                        List<string> default_names = new List<string>();
                        
                        default_names.Add (subst.PrimaryDefaultName);
                        default_names.AddRange (subst.OtherDefaultNames);

                        List<string> latin_names = new List<string>();

                        // Other Latin names are used only when a primary Latin name exists.
                        if (!string.IsNullOrEmpty(subst.PrimaryLatinName))
                        {
                            latin_names.Add(subst.PrimaryLatinName);
                            latin_names.AddRange(subst.OtherLatinNames);
                        }

                        if (list_all_default_names)
                        {
                            // For example, a primary name plus two other names gives three
                            // entries, each carrying a single default name. All three share the
                            // same latin_names list instance.
                            for (int n = 0; n < default_names.Count; n++)
                            {
                                PdfSubstanceEntry substance_entry = new PdfSubstanceEntry();
                                substance_entry.SubstanceId = subst.Id;
                                substance_entry.DefaultNames.Add (default_names[n]);
                                substance_entry.LatinNames = latin_names;
                                substance_entry.ClassificationName = cls.Name;
                                // Counts every substance of the classification, including the
                                // invisible and non-insertable ones skipped above.
                                substance_entry.NumberOfClassificationMembers = cls.Substances.Count;

                                model_entry.Substances.Add (substance_entry);
                            }
                        }
                        else
                        {
                            PdfSubstanceEntry substance_entry = new PdfSubstanceEntry();
                            substance_entry.SubstanceId = subst.Id;
                            substance_entry.DefaultNames = default_names;
                            substance_entry.LatinNames = latin_names;
                            substance_entry.ClassificationName = cls.Name;
                            substance_entry.NumberOfClassificationMembers = cls.Substances.Count;

                            model_entry.Substances.Add (substance_entry);
                        }
                    }
                }
            }

            modelstructure.Sort();

            return modelstructure;
        }

        /// <summary>
        /// Same rule as NeedUpdateAdditionalDocuments, but it always reads the identification flag,
        /// because only identification has overview lists.
        /// </summary>
        bool NeedUpdateSubstances (string file_path = null)
        {
            if (!string.IsNullOrEmpty(file_path) && !File.Exists(file_path))
                return true;
            
            return this.SubstanceManager.GetRemoteSettings(AnalysisType.Identification).UpdateSubstancePdfs;
        }

        #endregion

        #region Clean Up

        /// <summary>
        /// Removes the license file kept at an older path; a failed delete is logged and ignored.
        /// </summary>
        public void Clean()
        {
            try
            {
                if (File.Exists(this.FileSystem.OldLicenseFilePath))
                    File.Delete(this.FileSystem.OldLicenseFilePath);
            }
            catch (Exception e)
            {
                Console.WriteLine("Could not delete old license file; {0}", e.Message);
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Read through the manager on every access, so it always reflects the catalog the manager
        /// currently holds.
        /// </summary>
        private SubstancesCatalog SubstancesCatalog => this.SubstanceManager.SubstancesCatalog;

        #endregion
    }

    public partial class SubstancePdfs
    {
        #region Properties

        Func<ProfileManager> ProfileManager { get; set; }
        SubstanceManager SubstanceManager { get; set; }
        ApoIdentFileSystem FileSystem { get; set; }

        #endregion        

        #region Certificate

        /// <summary>
        /// The file name is derived from the stored version, install date and locale in the same
        /// way UpdateCertificate derives it. The certificate that was drawn is therefore found only
        /// while those settings are unchanged.
        /// </summary>
        public void ShowUpdateCertificatePdf(AnalysisType analysis_type)
        {
            RemoteSettings remote_settings = this.SubstanceManager.GetRemoteSettings(analysis_type);

            if (remote_settings.UpdateUpdateCertificate)
                throw new Exception(string.Format(Catalog.GetString("An error occurred while getting the document from the {0}."), analysis_type.GetProductName()));

            string version      = remote_settings.ModuleVersion;
            DateTime install_date = remote_settings.InstallDate;

            string out_file = UpdateCertificateDrawer.GetOutFilename (version, install_date, analysis_type, remote_settings.Locale);
            out_file = this.FileSystem.GetUpdateCertficatFile(analysis_type, out_file);

            if (!File.Exists(out_file))
                throw new Exception(Catalog.GetString("Cannot find the file."));

            Unix.Process.OpenUri("file://" + out_file.Replace("\\", "/"));
        }

        public void UpdateCertificate(AnalysisType analysis_type)
        {
            try
            {
                Console.WriteLine("UpdateCertificate() for {0} ...", analysis_type.GetProductName());

                string cert_dir_path = this.FileSystem.GetUpdateCertificateDir(analysis_type);

                // A raised flag wipes every certificate of this analysis type, including those for
                // older versions or locales.
                if (this.NeedUpdatCertificate(analysis_type) && Directory.Exists(cert_dir_path))
                    Directory.Delete(cert_dir_path, true);

                Directory.CreateDirectory(cert_dir_path);                                

                RemoteSettings remote_settings = this.SubstanceManager.GetRemoteSettings(analysis_type);
                string out_file = UpdateCertificateDrawer.GetOutFilename (remote_settings.ModuleVersion, remote_settings.InstallDate, analysis_type, remote_settings.Locale);
                out_file = this.FileSystem.GetUpdateCertficatFile(analysis_type, out_file);

                // Reached only when the flag is clear and the file exists, so the flag needs no
                // reset on this path.
                if (!this.NeedUpdatCertificate(analysis_type, out_file))
                    return;

                try { File.Delete(out_file); } catch {}

                // Creates the certificate at out_file from the stored settings, which
                // CheckForPdfUpdates refreshed from the server.
                UpdateCertificateDrawer.Run (remote_settings.ModuleVersion, remote_settings.InstallDate, analysis_type, remote_settings.Locale, out_file, false);

                this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateUpdateCertificate = false;
            }
            catch (Exception e)
            {
                Console.WriteLine("UpdateCertificate() failed: {0}", e.ToString());
            }
        }
        
        bool NeedUpdatCertificate(AnalysisType analysis_type, string file_path = null)
        {
            if (!string.IsNullOrEmpty(file_path) && !File.Exists(file_path))
                return true;
            
            return this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateUpdateCertificate;
        }
        
        #endregion        

        #region License

        public void UpdateLicenseText(AnalysisType analysis_type)
        {
            try
            {   
                string license_dir_path = this.FileSystem.GetLicenseDir(analysis_type);

                if (this.NeedUpdateLicense(analysis_type) && Directory.Exists(license_dir_path))
                    Directory.Delete(license_dir_path, true);

                Directory.CreateDirectory(license_dir_path);

                string license_file = this.FileSystem.GetLicenseFile(analysis_type);

                if (!this.NeedUpdateLicense(analysis_type, license_file))
                    return;

                try { File.Delete(license_file); } catch {}

                // Any failure while fetching or writing the license is swallowed, so the flag
                // below is still cleared. A file left missing is picked up by the missing-file
                // check on the next call.
                try
                {
                    byte[] license = this.SubstanceManager.GetLicense(analysis_type);
                    using (FileStream fs = new FileStream(license_file, FileMode.CreateNew))
                        fs.Write(license, 0, license.Length);
                }
                catch {}

                this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateLicenseText = false;
            }
            catch (Exception e)
            {
                Console.WriteLine("UpdateIMLicenseText() failed: {0}", e.ToString());
            }
        }

        bool NeedUpdateLicense (AnalysisType analysis_type, string file_path = null)
        {
            if (!string.IsNullOrEmpty(file_path) && !File.Exists(file_path))
                return true;

            return this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateLicenseText;
        }

        #endregion        

        #region Validation

        /// <summary>
        /// Throws while validation documents are flagged for update, then opens the file for the
        /// given model class.
        /// </summary>
        public void ShowValidationPdf(AnalysisType analysis_type, string model_class_name)
        {
            if (this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateValidationPdfs)
                throw new Exception(string.Format(Catalog.GetString("An error occurred while getting the document from the {0}."), analysis_type.GetProductName()));

            string doc = this.FileSystem.GetValidationFile(analysis_type, model_class_name);

            if (!File.Exists(doc))
                throw new Exception(Catalog.GetString("Cannot find the file."));

            Unix.Process.OpenUri("file://" + doc.Replace("\\", "/"));
        }

        public void UpdateValidationDocuments(AnalysisType analysis_type)
        {
            try
            {
                Console.WriteLine("UpdateValidationDocument() for {0} ...", analysis_type.GetProductName());

                string doc_dir_path     = this.FileSystem.GetValidationDir(analysis_type);

                // A raised flag wipes the directory, so validation documents of model classes no
                // longer in the catalog are removed.
                if (this.NeedUpdateValidationDocuments(analysis_type) && Directory.Exists(doc_dir_path))
                    Directory.Delete(doc_dir_path, true);

                Directory.CreateDirectory(doc_dir_path);

                this.UpdateAllValidationDocument (analysis_type);   
                // Cleared even when single documents failed, because UpdateAllValidationDocument
                // catches errors per document; files left missing are fetched again later.
                this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateValidationPdfs = false;
            }
            catch (Exception e)
            {
                Console.WriteLine("UpdateValidationDocument() for {0} failed: {1}", analysis_type.GetProductName(), e);
            }
        }
       
        void UpdateAllValidationDocument (AnalysisType analysis_type)
        {
            // Unlike additional test documents, there is no shared identification document here:
            // every validation model class of the matching analysis type gets its own file.
            foreach (IdentModelClass model_class in SubstancesCatalog.ValidationDocuModelClasses)
            {
                if (model_class.DatabaseInfo.AnyalysisType == analysis_type)
                {
                    try
                    {
                        string file = this.FileSystem.GetValidationFile (analysis_type, model_class.Name);

                        if (!this.NeedUpdateValidationDocuments(analysis_type, file))
                            continue;

                        // CreateNew below fails on an existing file, so the old one is deleted
                        // first; a failed delete surfaces as that failure and is logged.
                        try { File.Delete(file); } catch {}

                        byte[] doc = this.SubstanceManager.GetValidationDocument (model_class);

                        using (FileStream fs = new FileStream(file, FileMode.CreateNew))
                            fs.Write(doc, 0, doc.Length);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Cannot read validation document {0}: {1}", model_class.Name, e.Message);
                    }
                }
            }
        }
       
        bool NeedUpdateValidationDocuments(AnalysisType analysis_type, string file_path = null)
        {
            if (!string.IsNullOrEmpty(file_path) && !File.Exists(file_path))
                return true;

            return this.SubstanceManager.GetRemoteSettings(analysis_type).UpdateValidationPdfs;
        }

        #endregion        
    }
}    
