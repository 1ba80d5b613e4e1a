/*
 * Holds the outcome of one analysis for the substance chosen in the substance manager. It runs
 * identification or quantification through that manager, stores the result, decides whether the
 * additional test entry is mandatory, and turns all of this into label, tooltip and report texts.
 * Callers first pass the substance manager to UpdateAfterSubstanceSelection, then call Analyse,
 * then CheckIdentificationResult or CheckQuantificationResult, which raise dialog events on
 * failure. The catalog reached through the substance manager and the additional test record taken
 * from the current profile are the shared state. Changes to them or to the result recompute
 * IsComplete, and Reset and DiscardResult return to the empty state.
 */
using System;
using System.Linq;
using System.Text;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Identification.Result;
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.GuiControl;
using Obrinex.ApoIdentCore.SectionManager.Result.Fields;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.SoftwareDevelopment;
using static Obrinex.Common.I18n.CatalogLocale;
using Obrinex.GuiExtensions.Dialog;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.Method;
using LocaleType = Obrinex.Common.I18n.CatalogLocale.LocaleType;
using Catalog = Obrinex.Unix.Catalog;

namespace Obrinex.ApoIdentCore.SectionManager.Result {
    public class ResultManager : ISectionManager
    {
        // fields ------------------------------------------------------------------------------------------------------

        public const string SUGGESTION_INFO =
            "\nHinweis: Diese Prüfvorschriften wurden vom Institut für Pharmazie der Universität Leipzig erstellt " +
            "und verifiziert. Ziel ist es, eine eindeutige Unterscheidung innerhalb einer Gruppe/Klassifizierung zu " +
            "gewährleisten. Um dies sicherzustellen, müssen für die betreffende Substanz alle ergänzenden Prüfungen " +
            "durchgeführt werden. Bei den angegebenen Prüfungen handelt es sich um Abwandlungen und ggf. " +
            "Ergänzungen bereits etablierter Prüfvorschriften einschlägiger Monographiesammlungen (Ph. Eur., DAC/NRF, " +
            "apothekengerechte Prüfvorschriften).\n\n" +
            "<i>Es obliegt dem zuständigen Apotheker zu entscheiden, ob der Vorschlag für diese Substanz " +
            "angewendet werden soll. Er muss diese Entscheidung dokumentieren und ggf. auch gegenüber der " +
            "Aufsichtsbehörde verteidigen, falls diese die Validität der Kombination aus NIR-Prüfung und ergänzender " +
            "Prüfung anzweifelt.</i>\n        ";

        /// <summary>
        /// Wrapped around result texts when a caller passes use_html_thick as true; the wrapping is
        /// applied even to an empty text.
        /// </summary>
        private const string HTML_BOLD_START_TAG = "<b>";
        private const string HTML_BOLD_END_TAG = "</b>";
        private const string HTML_SMALL_START_TAG = "<span size=\"small\">";
        private const string HTML_SMALL_END_TAG = "</span>";

        /// <summary>
        /// Backing value of IsComplete; it is written only through that setter, so
        /// CompleteStateChanged fires on every real change.
        /// </summary>
        private bool is_complete;

        // types -------------------------------------------------------------------------------------------------------

        public enum NirEvaluation
        {
            /// <summary>
            /// GetNirEvaluation returns Undefined whenever no identification result exists or the
            /// selected substance is not NIR-measurable.
            /// </summary>
            Undefined = 0,
            PositiveIdentification = 1,
            NegativeIdentification = 2,
        }

        // events ------------------------------------------------------------------------------------------------------

        public event EventHandler CompleteStateChanged;

        // properties --------------------------------------------------------------------------------------------------

        public CommentField Comment { get; private set; } = new CommentField();
        /// <summary>
        /// The constructor hooks this field's ValueChanged to SetCompletedState, and its
        /// IsMandatory flag is recomputed from IsAdditionalTestMandatory whenever the result or the
        /// substance changes.
        /// </summary>
        public AdditionalTestField AdditopalTestField { get; private set; } = new AdditionalTestField();
        public CustomerEvaluationField CustomerEvaluationField { get; private set; } = new CustomerEvaluationField();
        /// <summary>
        /// Starts true and is set false only after the first failure dialog. This way the "don't
        /// show again" question appears just once per run of consecutive failed identifications.
        /// </summary>
        public bool WasLastIdentificationPositive { get; set; } = true;
        /// <summary>
        /// Starts without a model and is replaced in InitPlsnModelDescriptions once the selected
        /// model class has a PLSN application.
        /// </summary>
        public QuantificationResult QuantificationResult { get; private set; } = new QuantificationResult(null);
        private ProfileManager ProfileManager { get; set; }
        private SubstanceManager SubstanceManager { get; set; }
        private Obrinex.Common.I18n.CatalogLocale.LocaleType Locale { get; set; }

        // EventHandler ------------------------------------------------------------------------------------------------

        public event ApoUpdateHandler MisIdentificationDetected;
        /// <summary>
        /// Both events receive arguments built from UpdateArgs.GetResetArg. Handlers may write
        /// DontShowAgain into the dialog arguments, and CheckIdentificationResult reads that value
        /// back right after the call.
        /// </summary>
        public event ApoUpdateHandler NeutralResultsDetected;

        // public | protected | internal methods -----------------------------------------------------------------------
        public ResultManager(LocaleType locale, ProfileManager profile_manager, DevelopmentSupport development_support)
        {
            this.DevelopmentSupport = development_support;
            this.Locale = locale;
            this.ProfileManager = profile_manager;

            // Any edit of the additional test text can change whether the user input is valid, so
            // completeness is re-evaluated on each change.
            this.AdditopalTestField.ValueChanged += (_, _) =>
            {
                this.SetCompletedState();
            };
        }

        /// <summary>
        /// Only the additional test field forwards validity changes here, because its IsMandatory
        /// flag is switched by this class.
        /// </summary>
        public void SetValidStateChangedEvents(EventHandler handler)
        {
            this.AdditopalTestField.ValidStateChanged += handler;
        }

        public void SetValueChangedEvents(EventHandler handler)
        {
            this.AdditopalTestField.ValueChanged += handler;
            this.Comment.ValueChanged += handler;
            this.CustomerEvaluationField.ValueChanged += handler;
        }

        /// <summary>
        /// Takes effect only in quantification mode; in identification mode the additional test is
        /// reset by DiscardResult and CheckIdentificationResult instead.
        /// </summary>
        public void ResetAdditionalTests()
        {
            if (this.AnalysisType != AnalysisType.Quantification) { return; }
            this.InitializeAdditionalTest();
        }

        /// <summary>
        /// Reloads the additional test from the current profile and clears its outcome flags.
        /// IsGreenSubstance is true only for the Identified classification. It expects a substance
        /// manager with a catalog to be set already and returns early only when no profile is
        /// active.
        /// </summary>
        private void InitializeAdditionalTest()
        {
            if (this.ProfileManager.CurrentProfile is null) { return; }
            this.CurrentAdditionalTest = this.ProfileManager.CurrentProfile.AdditionalTest;
            this.CurrentAdditionalTest.IsGreenSubstance = this.SubstancesCatalog.ClassificationType == ClassificationType.Identified;
            this.CurrentAdditionalTest.InsertIntoProtocol = false;
            this.CurrentAdditionalTest.TruePositive = false;
            this.CurrentAdditionalTest.CustomerEvalution = false;
            this.CurrentAdditionalTest.AnalysisType = this.AnalysisType;
            this.CurrentAdditionalTest.QuantificationConfirmed = false;
            this.AdditopalTestField.IsMandatory = this.IsAdditionalTestMandatory();
        }

        /// <summary>
        /// The order matters: the quantification model is rebuilt first, then the additional test
        /// record, which completeness depends on, and only then is IsComplete recomputed.
        /// </summary>
        public void UpdateAfterSubstanceSelection(SubstanceManager substance_manager)
        {
            this.SubstanceManager = substance_manager;
            this.InitPlsnModelDescriptions();
            this.InitializeAdditionalTest();
            this.SetCompletedState();
        }

        /// <summary>
        /// Needs UpdateAfterSubstanceSelection to have run, because both branches use the substance
        /// manager and its catalog. SetTestReportValues runs last so that sample entries overwrite
        /// the fresh state.
        /// </summary>
        public void Analyse(Obrinex.Spectroscopy.Spectrum spectrum)
        {
            if (this.AnalysisType == AnalysisType.Quantification)
            {
                this.Quantify(spectrum);
            }
            else
            {
                this.Classify(spectrum);
            }
            this.SetTestReportValues();
        }

        /// <summary>
        /// Returns false unless a profile, its mandatory flag and a catalog are all present. After
        /// that, quantification, a non-NIR-measurable substance, neutral results or a
        /// SafetyPositive classification each make the test mandatory. Otherwise it is mandatory
        /// only when a result exists and is not a true positive; for example, a true-positive
        /// identification of a substance with an Identified classification gives false.
        /// </summary>
        private bool IsAdditionalTestMandatory()
        {
            if (this.ProfileManager.CurrentProfile is null) { return false; }
            if (!this.ProfileManager.CurrentProfile.AdditionalTest.IsMandatoryForComplementaryTest) { return false; }
            if (this.SubstancesCatalog is null) { return false; }

            if (this.AnalysisType == AnalysisType.Quantification) { return true; }
            if (!this.IsNirMeasurable) { return true; }
            if (this.HasNeutralResults) { return true; }
            if (this.SubstancesCatalog.ClassificationType == ClassificationType.SafetyPositive) { return true; }
            if (!this.AnalysisResultExists) { return false; }
            return !this.IdentificationIsTruePositive;
        }

        /// <summary>
        /// Flattens the label into one line. For example, when the catalog returns the text
        /// unchanged, "Documen-\ntation" becomes "Documentation" and "Complementary\nTests" becomes
        /// "Complementary Tests"; asterisks are dropped as well.
        /// </summary>
        public string GetTypeOfAdditionalTest()
        {
            return this.GetAdditionalTestLabelName().Replace("-\n", string.Empty).Replace("\n", " ").Replace("*", string.Empty);
        }

        public NirEvaluation GetNirEvaluation()
        {
            if (!this.IdentificationResultExists || !this.IsNirMeasurable)
            {
                return (NirEvaluation.Undefined);
            }
            else if (this.IdentificationIsTruePositive)
            {
                return (NirEvaluation.PositiveIdentification);
            }
            else
            {
                return (NirEvaluation.NegativeIdentification);
            }
        }

        public void Clear()
        {
            this.Reset();
        }

        /// <summary>
        /// SubstanceManager is cleared first, so the catalog is gone for the later steps.
        /// AnalysisType then falls back to Identification, IsAdditionalTestMandatory returns false,
        /// and IsComplete ends as false.
        /// </summary>
        public void Reset()
        {
            this.SubstanceManager = null;
            this.CurrentAdditionalTest = null;
            this.QuantificationResult.Reset();
            this.DiscardResult();
            this.WasLastIdentificationPositive = true;
            this.AdditopalTestField.SetDefaultValue();
            this.Comment.SetDefaultValue();
            this.CustomerEvaluationField.SetDefaultValue();
            this.AdditopalTestField.IsMandatory = this.IsAdditionalTestMandatory();
            this.SetCompletedState();
        }

        /// <summary>
        /// In quantification mode the additional test text and its mandatory flag are kept, and
        /// only the result and comment are cleared. In identification mode both are reset.
        /// </summary>
        public void DiscardResult()
        {
            this.SubstanceManager?.DiscardResults();
            this.IdentificationResult = null;
            this.QuantificationResult.Reset();
            this.Comment.SetDefaultValue();
            if (this.AnalysisType != AnalysisType.Quantification)
            {
                this.AdditopalTestField.SetDefaultValue();
                this.AdditopalTestField.IsMandatory = this.IsAdditionalTestMandatory();
            }
            this.SetCompletedState();
        }

        public bool IsNirMeasurable
        {
            get
            {
                if (this.SubstancesCatalog is null) { return false; }
                return this.SubstancesCatalog.IsSelectedSubstanceNirMeasurable;
            }
        }

        /// <summary>
        /// AnalysisResultExists already requires CurrentAdditionalTest to be non-null, so the
        /// second check never reads a missing record.
        /// </summary>
        private void SetCompletedState()
        {
            var nextValue = true;
            if (!this.AnalysisResultExists)
            {
                nextValue = false;
            }
            else if (!this.CurrentAdditionalTest.IsUserInputValid)
            {
                nextValue = false;
            }
            this.IsComplete = nextValue;
        }

        public bool IsComplete
        {
            get
            {
                return (this.is_complete);
            }
            private set
            {
                if (this.is_complete == value) { return; }
                this.is_complete = value;
                this.CompleteStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The most specific type wins: no result gives NoResult, an identification without RNN
        /// result gives RoughIdentification, one with an RNN result gives
        /// LibraryMatchIdentification, and anything else gives Quantification.
        /// </summary>
        public AnalysisResultType ResultType
        {
            get
            {
                if (!this.AnalysisResultExists) { return AnalysisResultType.NoResult; }
                if (this.IdentificationResultExists)
                {
                    if (!this.IdentificationResult.HasRnnResult) { return AnalysisResultType.RoughIdentification; }
                    return (AnalysisResultType.LibraryMatchIdentification);
                }
                return (AnalysisResultType.Quantification);
            }
        }

        /// <summary>
        /// A non-NIR-measurable substance counts as having a result without any measurement. In
        /// that case completeness depends only on the additional test input.
        /// </summary>
        public bool AnalysisResultExists
        {
            get
            {
                if (this.SubstancesCatalog is null) { return false; }
                if (this.CurrentAdditionalTest is null) { return false; }
                if (!this.IsNirMeasurable) { return true; }
                if (this.IdentificationResult is not null) { return true; }
                return (this.QuantificationResult.HasResult);
            }
        }

        /// <summary>
        /// Without a selected catalog this falls back to Identification.
        /// </summary>
        public AnalysisType AnalysisType => this.SubstancesCatalog?.AnalysisType ?? AnalysisType.Identification;

        private SubstancesCatalog SubstancesCatalog => this.SubstanceManager?.SubstancesCatalog;
        /// <summary>
        /// Set by InitializeAdditionalTest and cleared to null by Reset.
        /// </summary>
        public AdditionalTest CurrentAdditionalTest { get; private set; }

        // methods -----------------------------------------------------------------------------------------------------

        private void Classify(Spectrum spectrum)
        {
            // The explicit cast throws if the substance manager returns anything other than an
            // ApoIdentResultSet.
            this.IdentificationResult = (ApoIdentResultSet)this.SubstanceManager.Analyse(this.SubstancesCatalog.AnalysisType,
                                                                                         spectrum);
            this.SetCompletedState();
        }

        /// <summary>
        /// Called after Classify, with a catalog and an additional test record in place. It first
        /// pre-fills the customer evaluation, which is true only for an Identified classification
        /// with a true-positive result, and recomputes the mandatory flag. It then copies the
        /// outcome into the additional test record and clears the entry and the protocol flag. Only
        /// after that does it decide whether to raise a failure dialog.
        /// </summary>
        public void CheckIdentificationResult()
        {
            if (this.SubstancesCatalog.ClassificationType == ClassificationType.Identified)
            {
                this.CustomerEvaluationField.Entry = this.IdentificationIsTruePositive;
            }
            else
            {
                this.CustomerEvaluationField.Entry = false;
            }
            this.AdditopalTestField.IsMandatory = this.IsAdditionalTestMandatory();
            this.CurrentAdditionalTest.TruePositive = this.IdentificationIsTruePositive;
            this.CurrentAdditionalTest.CustomerEvalution = this.CustomerEvaluationField.GetEntryValue();
            this.AdditopalTestField.SetDefaultValue();
            this.CurrentAdditionalTest.InsertIntoProtocol = false;
            this.SetCompletedState();
            // A neutral result raises its own dialog in HandleNeutralResult, so it counts like a
            // pass here and suppresses the failure dialog.
            if (this.IdentificationIsTruePositive || this.HandleNeutralResult())
            {
                this.WasLastIdentificationPositive = true;
            }
            else
            {
                var dialogArgs = UpdateArgs.GetResetArg();
                // The failure animation is chosen by the substance type: Fluid gets the fluid
                // variant, every other type the solid one.
                dialogArgs.AnimationType = this.SubstancesCatalog.ModelClass.SubstanceType == SubstanceType.Fluid ?
                                           ProgramState.IdentificationFluidFailed : ProgramState.IdentificationSolidFailed;
                // A full question dialog is shown only for the first failure after a pass, and
                // only while the profile has not suppressed it. The handler must fill
                // DontShowAgain before returning, because the value is stored in the profile right
                // after the call.
                if (this.WasLastIdentificationPositive && !this.ProfileManager.CurrentProfile.DontShowHintMessageAgain)
                {
                    dialogArgs.DialogArgs.StandardDialogType = StandardDialogType.DontShowAgainQuestionDialog;
                    dialogArgs.DialogArgs.Title = Catalog.GetString("Identification failed");
                    dialogArgs.DialogArgs.Message = Catalog.GetString(
                        "The identification failed. This may result from incorrect operation.");
                    dialogArgs.DialogArgs.Message += "\n\n" + Catalog.GetString("Further information?");
                    dialogArgs.DialogArgs.DontShowAgainMesssage = Catalog.GetString(
                        "Do not show this dialog again during the current session");
                    this.MisIdentificationDetected?.Invoke(dialogArgs);
                    this.ProfileManager.CurrentProfile.DontShowHintMessageAgain = dialogArgs.DialogArgs.DontShowAgain;
                    this.WasLastIdentificationPositive = false;
                }
                else
                {
                    // Repeated failures send only the reset arguments with the failure animation,
                    // without dialog texts.
                    this.MisIdentificationDetected?.Invoke(dialogArgs);
                }
            }
        }

        /// <summary>
        /// Returns true only when the first RNN row has neutral values and the info dialog has been
        /// raised. For example, neutral names "A" and "B" are sorted descending and joined as "B/A"
        /// in the message.
        /// </summary>
        public bool HandleNeutralResult()
        {
            if (!this.HasNeutralResults) { return false; }
            var neutralResults = this.IdentificationResult.RnnResult[0].SingleResults;
            var nameList = neutralResults.Select(n => n.Name).OrderByDescending(s => s).ToArray();
            var message = string.Format(Catalog.GetString(
                "This.measurement could not identify clearly {0}. Please use another method for identification."),
                string.Join("/", nameList));
            var dialogArgs = UpdateArgs.GetResetArg();
            dialogArgs.AnimationType = ProgramState.NeutralResult;
            dialogArgs.DialogArgs.StandardDialogType = StandardDialogType.InfoDialog;
            dialogArgs.DialogArgs.Title = Catalog.GetString("Identification not clear");
            dialogArgs.DialogArgs.Message = message;
            dialogArgs.DialogArgs.Message += "\n\n" + Catalog.GetString("Further information?");
            this.NeutralResultsDetected?.Invoke(dialogArgs);
            return (true);
        }

        private bool IsYellowSubstance()
        {
            if (!this.AnalysisResultExists) { return false; }
            return this.SubstancesCatalog.IsYellowSubstance;
        }

        private bool IdentificationResultExists => this.AnalysisType != AnalysisType.Quantification && this.IdentificationResult is not null;
        /// <summary>
        /// Both properties return false when no result exists. HasNeutralResults also needs an RNN
        /// result before it looks at its first row.
        /// </summary>
        public bool IdentificationIsTruePositive => !this.AnalysisResultExists ? false : this.IdentificationResult.TruePositive;
        public bool HasNeutralResults => !this.AnalysisResultExists ? false : !this.IdentificationResult.HasRnnResult ? false : this.IdentificationResult.RnnResult.HasFirstRowNeutralValues;
        public ApoIdentResultSet IdentificationResult { get; private set; }

        private void Quantify(Spectrum spectrum)
        {
            // The explicit cast throws if the analysis returns anything other than a
            // PlsnResultSet.
            var quantResultSet = (PlsnResultSet)this.SubstanceManager.Analyse(this.SubstancesCatalog.AnalysisType,
                                                                              spectrum);
            this.QuantificationResult.SetResult(quantResultSet);
            this.SetCompletedState();
        }

        /// <summary>
        /// Keeps the previous QuantificationResult when there is no catalog or the model class has
        /// no PLSN application.
        /// </summary>
        private void InitPlsnModelDescriptions()
        {
            if (this.SubstancesCatalog is null) { return; }
            if (this.SubstancesCatalog.ModelClass.PlsnApplication is null) { return; }
            this.QuantificationResult = new QuantificationResult(this.SubstancesCatalog.ModelClass.PlsnApplication);
        }

        /// <summary>
        /// Does nothing when the result is valid. Otherwise it raises the error dialog through
        /// MisIdentificationDetected, the same event used for failed identifications.
        /// </summary>
        public void CheckQuantificationResult()
        {
            if (QuantificationResult.HasValidResult) { return; }
            var arg = UpdateArgs.GetResetArg();
            arg.AnimationType = ProgramState.QuantificationFailed;
            arg.DialogArgs.StandardDialogType = StandardDialogType.ErrorDialog;
            arg.DialogArgs.Title = Catalog.GetString("Quantification failed");
            arg.DialogArgs.Message = Catalog.GetString(
                "The result is not plausible. Please repeat the measurement.");
            arg.DialogArgs.Message += Catalog.GetString(
                "\n\nIf the problem persists, please consult your distributor or Obrinex customer support:\n" +
                "E-mail: info@vendor.example\nPhone: +00 000 000 000 0");
            this.MisIdentificationDetected?.Invoke(arg);
        }

        private bool QuantificationResultExists => this.AnalysisType == AnalysisType.Quantification && this.QuantificationResult.HasResult;

        /// <summary>
        /// Acts only in test mode with the Report flag. It writes fixed sample texts into the
        /// comment and additional test fields, and CurrentAdditionalTest.IsTestMode is raised only
        /// while they are written.
        /// </summary>
        private void SetTestReportValues()
        {
            if (!this.DevelopmentSupport.IsTestMode) { return; }
            if (!this.DevelopmentSupport.Mode.HasFlag(DevelopmentMode.Report)) { return; }
            this.CurrentAdditionalTest.IsTestMode = true;
            this.Comment.Entry = "this.is a comment";
            this.AdditopalTestField.Entry = "this.is an additional test.";
            this.CurrentAdditionalTest.IsTestMode = false;
        }

        private DevelopmentSupport DevelopmentSupport { get; set; }

        /// <summary>
        /// For identification, yellow substances show their classification name and other
        /// substances the selected substance name. In quantification the result is empty until a
        /// quantification result exists; after that it is the substance name plus any
        /// classification, for example "Name (Class)".
        /// </summary>
        public string GetClassificationName(bool use_html_thick)
        {
            var retVal = string.Empty;
            if (AnalysisResultExists)
            {
                if (this.IsYellowSubstance())
                {
                    retVal = this.SubstancesCatalog.Classification.Name;
                }
                else
                {
                    retVal = this.SubstancesCatalog.SelectedSubstanceName;
                }

                if (this.AnalysisType == AnalysisType.Quantification)
                {
                    if (!this.QuantificationResultExists)
                    {
                        retVal = string.Empty;
                    }
                    else
                    {
                        retVal = SubstancesCatalog.SelectedSubstanceName;
                        var quantClassification = QuantificationResult.ClassificationName;
                        if (!string.IsNullOrEmpty(quantClassification))
                        {
                            retVal += " (" + quantClassification + ")";
                        }
                    }
                }
            }

            if (use_html_thick) { return (HTML_BOLD_START_TAG + retVal + HTML_BOLD_END_TAG); }
            return (retVal);
        }

        public string GetAdditionalTestLabelName()
        {
            this.GetAdditionalTestLabelInfos(out var labelText, out _);
            return (labelText);
        }

        public string GetAdditionalTestLabelTooltip()
        {
            this.GetAdditionalTestLabelInfos(out _, out var toolTipText);
            return (toolTipText);
        }

        /// <summary>
        /// Defaults to the additional-test texts, which are also kept when there is no profile or
        /// catalog. Quantification switches to the documentation texts; SafetyPositive switches to
        /// the complementary-test texts, and both "different similarity" classifications switch to
        /// the identity-test texts. A measurable identification that is not a true positive finally
        /// forces the identity-test texts, whatever the classification.
        /// </summary>
        private void GetAdditionalTestLabelInfos(out string label_text,
                                                 out string tooltip_text)
        {
            var COMPLEMENTARY_TEST_INFO_TEXT =
                Catalog.GetString("The NIR result is ambiguous. You may disambiguate by means of a completive test. " +
                                  "Click here to document it.");
            var ADDITIONAL_TEST_INFO_TEXT =
                Catalog.GetString(
                    "The NIR-result is unambiguous. If you wish to further affirm the result by additional tests, " +
                    "you may click here to document them.");
            var IDENTITY_TEST_INFO_TEXT =
                Catalog.GetString(
                    "NIR cannot or could not identify this substance. You may use an alternative method and " +
                    "click here to document the result.");
            var DOCUMENTATION_DESACTIVATED_TEXT =
                Catalog.GetString("Documentation of methods and results was already made. " +
                                  "You cannot edit the content anymore.");

            // Until a quantification result exists, the documentation tooltip uses a neutral text
            // instead of saying the documentation is already closed.
            if (!this.QuantificationResultExists)
            {
                DOCUMENTATION_DESACTIVATED_TEXT = Catalog.GetString("Documentation of methods and results");
            }

            var COMPLEMENTARY_TEST_LABEL_TEXT =
                Catalog.GetString("Complementary\nTests");
            var ADDITIONAL_TEST_LABEL_TEXT =
                Catalog.GetString("Additional\nTests");
            var IDENTITY_TEST_LABEL_TEXT =
                Catalog.GetString("Identity\ntests");
            var DOCUMENTATION_LABEL_TEXT = Catalog.GetString("Documen-\ntation");

            tooltip_text = ADDITIONAL_TEST_INFO_TEXT;
            label_text = ADDITIONAL_TEST_LABEL_TEXT;

            if (this.ProfileManager.CurrentProfile is null) { return; }
            if (this.SubstancesCatalog is null) { return; }

            if (this.SubstancesCatalog.AnalysisType == AnalysisType.Quantification)
            {
                label_text = DOCUMENTATION_LABEL_TEXT;
                tooltip_text = DOCUMENTATION_DESACTIVATED_TEXT;
            }
            else
            {
                switch (this.SubstancesCatalog.ClassificationType)
                {
                    case ClassificationType.SafetyPositive:
                        label_text = COMPLEMENTARY_TEST_LABEL_TEXT;
                        tooltip_text = COMPLEMENTARY_TEST_INFO_TEXT;
                        break;

                    case ClassificationType.DifferentRestrictedSimilarity:
                    case ClassificationType.DifferentInadequateSimilarity:
                        label_text = IDENTITY_TEST_LABEL_TEXT;
                        tooltip_text = IDENTITY_TEST_INFO_TEXT;
                        break;
                }
            }

            if (this.IdentificationResultExists && this.IsNirMeasurable && !this.IdentificationIsTruePositive)
            {
                label_text = IDENTITY_TEST_LABEL_TEXT;
                tooltip_text = IDENTITY_TEST_INFO_TEXT;
            }
        }

        /// <summary>
        /// Quantification has no NIR match text, so only the empty text, bolded on request, comes
        /// back. Without an identification result the text stays empty.
        /// </summary>
        public string GetNirResultText(bool use_html_thick)
        {
            var retVal = string.Empty;
            if (this.AnalysisType == AnalysisType.Quantification)
            {
                if (use_html_thick) { retVal = (HTML_BOLD_START_TAG + retVal + HTML_BOLD_END_TAG); }
                return (retVal);
            }

            if (this.IdentificationResultExists)
            {
                if (!this.SubstancesCatalog.IsSelectedSubstanceNirMeasurable)
                {
                    retVal = Catalog.GetString("Not NIR-active");
                }
                else
                {
                    retVal = this.IdentificationIsTruePositive ? Catalog.GetString("Match") : Catalog.GetString("No match");
                }
            }

            if (use_html_thick) { return (HTML_BOLD_START_TAG + retVal + HTML_BOLD_END_TAG); }
            return (retVal);
        }

        /// <summary>
        /// Line breaks in the entered text are turned into spaces so the text fits on one report
        /// line.
        /// </summary>
        public string GetAdditionalTestText()
        {
            if (this.ProfileManager.CurrentProfile is null) { return string.Empty; }
            if (this.ProfileManager.CurrentProfile.AdditionalTest is null) { return string.Empty; }
            return this.AdditopalTestField.GetEntryValue().Replace("\n", " ");
        }

        /// <summary>
        /// The initial bold wrapping is kept only when no identification result exists; otherwise
        /// the formatted rating replaces it.
        /// </summary>
        public string GetNirRatingText(bool use_html_thick)
        {
            var retVal = string.Empty;
            if (use_html_thick) { retVal = HTML_BOLD_START_TAG + retVal + HTML_BOLD_END_TAG; }

            if (this.IdentificationResultExists)
            {
                // The limit is shown in whole percent and the rating with one decimal; for
                // example, MinRating 0.95 gives "95".
                var percentMinRating = (this.IdentificationResult.MinRating * 100d).ToString("f0");
                var percentRating = (this.IdentificationResult.Rating * 100d).ToString("f1");

                // A failed rating that rounds to the limit is lowered by 0.1 so it never appears
                // to meet the limit. For example, Rating 0.9498 with MinRating 0.95 would print
                // "95.0" and is shown as "94.9" instead.
                if (!this.IdentificationIsTruePositive)
                {
                    if (percentRating == (this.IdentificationResult.MinRating * 100d).ToString("f1"))
                    {
                        percentRating = (this.IdentificationResult.MinRating * 100d - 0.1).ToString("f1");
                    }
                }

                var ratingText = Catalog.GetString("{0}{1}%{2} (Limits {3}% to 100%)");
                retVal = string.Format(ratingText,
                                       use_html_thick ? HTML_BOLD_START_TAG : string.Empty,
                                       percentRating,
                                       use_html_thick ? HTML_BOLD_END_TAG : string.Empty,
                                       percentMinRating);
            }

            return (retVal);
        }

        /// <summary>
        /// Quantification models with an additional test document always have a suggestion.
        /// Otherwise one exists only for the German locale, a SafetyPositive classification and a
        /// substance with a non-empty additional-test PDF link.
        /// </summary>
        public bool HasSuggestion()
        {
            if (this.SubstancesCatalog is null) { return (false); }
            if (this.AnalysisType == AnalysisType.Quantification &&
                this.SubstancesCatalog.ModelClass.HasAdditionalTestDocument)
            {
                return (true);
            }
            if (this.Locale != LocaleType.DE_DE) { return (false); }
            if (this.SubstancesCatalog.ClassificationType != ClassificationType.SafetyPositive) { return (false); }
            if (string.IsNullOrEmpty(this.SubstancesCatalog.Substance?.PdfLinkAdditionalTest)) { return (false); }
            return (true);
        }

        public string GetCommentText()
        {
            return (this.Comment.GetEntryValue());
        }

        /// <summary>
        /// Gives the PLSN application's advice only in quantification mode, and empty text whenever
        /// the profile manager, catalog, model class or application is missing.
        /// </summary>
        public string GetQuantifierModuleAdviceText()
        {
            if (this.ProfileManager is null) { return string.Empty; }
            if (this.SubstancesCatalog is null) { return string.Empty; }
            if (this.AnalysisType != AnalysisType.Quantification) { return string.Empty; }
            return this.SubstancesCatalog.ModelClass?.PlsnApplication?.Advice ?? string.Empty;
        }
    }
}
