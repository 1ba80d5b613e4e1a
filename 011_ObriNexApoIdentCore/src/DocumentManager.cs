using System;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.IO;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.SectionManager.Substance;
using Obrinex.Common.I18n;

namespace Obrinex.ApoIdentCore
{
  /// <summary>
  /// Opens the program's documents: the bundled help PDFs (through the file system), the module
  /// documents (through the substance manager's PDFs) and the support links. A failure is kept in
  /// ErrorMessage and Exception and reported through ErrorOccurred.
  /// </summary>
  public class DocumentManager
  {
    public event EventHandler ErrorOccurred;

    /// <summary>
    /// Raised before the additional test recommendation is shown, so the GUI can show its note
    /// first.
    /// </summary>
    public event EventHandler PreShowAdditionalTestRecommendation;

    public DocumentManager(CatalogLocale.LocaleType locale, SubstanceManager substance_manager, ApoIdentFileSystem file_system)
    {
      SubstanceManager = substance_manager;
      FileSystem = file_system;
      UriManager = new UriManager(locale);
    }

    /// <summary>
    /// Opens a bundled help PDF by its file name, e.g. "manual.pdf".
    /// </summary>
    public void ShowPDF(string file_name)
    {
      Run(() => FileSystem.OpenPdf(file_name), true);
    }

    public void OpenUri(UriReferrerId id, ReportCountryType country)
    {
      Run(() => Unix.Process.OpenUri(UriManager.OnlineHelp(id, false, country)), true);
    }

    public void ShowSubstancePdf(SubstancePdfs.PdfListType type)
    {
      Run(() => SubstanceManager.Pdfs.ShowSubstanceOverviewPdf(type), true);
    }

    public void ShowAdditionalTests(AnalysisType analysis_type, string model_name = null)
    {
      Run(() => SubstanceManager.Pdfs.ShowAdditionalTestPdf(analysis_type, model_name), true);
    }

    public void ShowValidationPdf(AnalysisType analysis_type, string model_class)
    {
      Run(() => SubstanceManager.Pdfs.ShowValidationPdf(analysis_type, model_class), true);
    }

    /// <summary>
    /// Returns false on failure without raising ErrorOccurred; the caller reads ErrorMessage and
    /// Exception.
    /// </summary>
    public bool ShowUpdateCertificate(AnalysisType analysis_type)
    {
      return Run(() => SubstanceManager.Pdfs.ShowUpdateCertificatePdf(analysis_type), false);
    }

    public void ShowAdditionalTestRecommendationInfo()
    {
      PreShowAdditionalTestRecommendation?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Opens the additional test document of the selected substance: the module-wide one for
    /// identification, the model class's own one for quantification.
    /// </summary>
    public void ShowAdditionalTestRecommendationPdf()
    {
      var catalog = SubstanceManager.SubstancesCatalog;
      string model_name = catalog.AnalysisType == AnalysisType.Quantification ? catalog.ModelClass?.Name : null;

      ShowAdditionalTests(catalog.AnalysisType, model_name);
    }

    bool Run(Action action, bool raise_error)
    {
      try
      {
        action();
        return true;
      }
      catch (Exception e)
      {
        ErrorMessage = e.Message;
        Exception = e;

        if (raise_error)
          ErrorOccurred?.Invoke(this, EventArgs.Empty);

        return false;
      }
    }

    public string ErrorMessage { get; private set; }

    public Exception Exception { get; private set; }

    public UriManager UriManager { get; private set; }

    SubstanceManager SubstanceManager { get; set; }

    ApoIdentFileSystem FileSystem { get; set; }
  }
}
