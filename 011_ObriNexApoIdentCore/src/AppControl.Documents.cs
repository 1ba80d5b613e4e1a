/*
 * Creates the document manager once, turns its events into GUI dialogs, and passes requests to
 * open PDFs and support links on to it. DocumentManager reports a failed open through
 * ErrorOccurred, which becomes an error dialog here. The additional-test recommendation takes two
 * calls: the first shows the info note through PreShowAdditionalTestRecommendation, and the second
 * opens the PDF.
 */
using System;
using System.IO;

using Obrinex.AnalysisModule;

using Obrinex.ApoIdentCommon.ApoConfig.IO;

using Obrinex.ApoIdentCore.SectionManager.Substance;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using static Obrinex.ApoIdentCore.SectionManager.Substance.SubstancePdfs;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdentCore
{
	public partial class AppControl
	{
		/// <summary>
		/// Only the first call creates the manager and attaches the handlers, so calling it again
		/// does not add duplicate subscriptions. It needs SubstanceManager and FileSystem to be
		/// set, which is why the constructor calls it last.
		/// </summary>
		private void InitDocumentManager()
		{
			if (DocumentManager == null)
			{
        DocumentManager				= new DocumentManager(Locale, SubstanceManager, FileSystem);

        DocumentManager.ErrorOccurred		  += OnDocumentOpenErrorOccurred;
        DocumentManager.PreShowAdditionalTestRecommendation += OnPreShowAdditionalTestRecommendation;
      }
		}

    public void ShowPdf(string file_name)
    {
      DocumentManager.ShowPDF(file_name);
    }

    public void OpenSupportUrl(UriReferrerId id)
    {
      // Links follow the current profile's report country, so a profile change can change the
      // target page.
      DocumentManager.OpenUri(id, ProfileManager.CurrentProfile.ReportCountry);
    }

    public void ShowSubstancePdf(PdfListType type)
    {
      DocumentManager.ShowSubstancePdf(type);
    }

    public void ShowAdditionalTestPdf(AnalysisType analysis_type, string model_name = null)
    {
      DocumentManager.ShowAdditionalTests(analysis_type, model_name);
    }

    public void ShowValidationDocument(AnalysisType analysis_type, string model_class)
    {
      DocumentManager.ShowValidationPdf(analysis_type, model_class);
    }

    /// <summary>
    /// Returns the trimmed license text, or an empty string if the license file cannot be found or
    /// read for any reason.
    /// </summary>
    public string GetLicenseText(AnalysisType analysis_type)
    {
      try
      {
        return File.ReadAllText(FileSystem.GetLicenseFile(analysis_type)).Trim();
      }
      catch 
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Shows only the note dialog; the GUI then calls EndShowAdditionalTestRecommendation to open
    /// the matching PDF.
    /// </summary>
    public void ShowAdditionalTestRecommendation()
    {
      DocumentManager.ShowAdditionalTestRecommendationInfo();
    }

    public void EndShowAdditionalTestRecommendation()
    {
      DocumentManager.ShowAdditionalTestRecommendationPdf();
    }

    /// <summary>
    /// Builds an info dialog with markup enabled, because the fixed note text uses italic tags.
    /// </summary>
    private void OnPreShowAdditionalTestRecommendation(object sender, EventArgs e)
    {
      var arg												= new UpdateArgs ();
      arg.DialogArgs.StandardDialogType					= Obrinex.GuiExtensions.Dialog.StandardDialogType.InfoDialog;
      arg.DialogArgs.Message							    = "\nHinweis: Diese Prüfvorschriften wurden vom Institut für Pharmazie der Universität Leipzig erstellt und verifiziert. Ziel ist es, eine eindeutige Unterscheidung innerhalb einer Gruppe/Klassifizierung zu gewährleisten. Um dies sicherzustellen, müssen für die betreffende Substanz alle ergänzenden Prüfungen durchgeführt werden. Bei den angegebenen Prüfungen handelt es sich um Abwandlungen und ggf. Ergänzungen bereits etablierter Prüfvorschriften einschlägiger Monographiesammlungen (Ph. Eur., DAC/NRF, apothekengerechte Prüfvorschriften).\n\n<i>Es obliegt dem zuständigen Apotheker zu entscheiden, ob der Vorschlag für diese Substanz angewendet werden soll. Er muss diese Entscheidung dokumentieren und ggf. auch gegenüber der Aufsichtsbehörde verteidigen, falls diese die Validität der Kombination aus NIR-Prüfung und ergänzender Prüfung anzweifelt.</i>\n        ";
      arg.DialogArgs.UseMarkup							= true;
      arg.DialogArgs.ApoDialogType						= ApoDialogType.AdditionalDocumentation;

      UpdateGuiNeeded?.Invoke(arg);
    }
    
    private void OnDocumentOpenErrorOccurred(object sender, EventArgs e)
    {
      var arg											= new UpdateArgs();
      arg.DialogArgs.StandardDialogType				= Obrinex.GuiExtensions.Dialog.StandardDialogType.ErrorDialog;  
      // The sender is the DocumentManager that raised the event; its ErrorMessage and Exception
      // hold its latest failure.
      arg.DialogArgs.Message							= (sender as DocumentManager).ErrorMessage;
      arg.DialogArgs.Exception						= (sender as DocumentManager).Exception;
      
      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Assigned only in InitDocumentManager, so it is null until the constructor has reached that
    /// step.
    /// </summary>
    public DocumentManager DocumentManager { get; private set; }
  }
}
