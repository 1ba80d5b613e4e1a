/*
 * Dialog view model for the ranked PCA match list of the current identification result. The
 * constructor reads the result manager once and turns each match into a PcaResultListData row with
 * a one-based rank, a colour and an evaluation text. Printing builds a ranking-list PDF, shows it
 * and keeps it, so the next print or closing deletes it. Closing deletes the PDF with errors
 * suppressed, ends the result list in the application control and confirms the dialog.
 */
using System;
using System.Collections.Generic;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification.Result;
using Obrinex.ApoIdentCore;

namespace Obrinex.ApoIdent.ViewModels;

public partial class PcaResultListViewModel : DialogViewModel
{
	private Obrinex.ApoIdentCore.Reporting.RankingList.RankingListPdf PdfRankingList { get; set; }

	public PcaResultListViewModel(AppControl control) : base(control)
	{
		ResultMatchData = [];

		var prediction_result = control.ResultManager.IdentificationResult;
		var pca_matches = prediction_result.PcaMatches;

		bool is_true_positive = false;
		bool is_class_match = false;

		if(control.ResultManager.IdentificationIsTruePositive)
			is_true_positive = true;

		if(control.ResultManager.IdentificationResult.ClassificationMatch)
			is_class_match = true;

		for(int i = 0; i < pca_matches.Count; i++)
		{
			var resultItem = pca_matches[i];
			var resultListData = new PcaResultListData(resultItem)
			{
				RankingNumber = i + 1,
				Color = (i == 0 & is_true_positive) ? DEFAULT_GREEN : DEFAULT_Red,
				Evaluation = (i == 0 & is_class_match) ? (resultItem.Significance * 100).ToString("f2") + "%" : 0.ToString("f2") + "%"
			};
			ResultMatchData.Add(resultListData);
		}
	}

	#region Commands

	[RelayCommand]
	private void CloseResult()
	{
		try
		{
			DeletePdfRankingList(true);
			control.EndShowResultRatingList();

			Confirm();
		}
		catch(Exception ex)
		{
			var message = string.Format(Obrinex.Unix.Catalog.GetString(
				"Error while closing result list dialog. \n{0}"), ex.Message);
			ShowErrorMessage(message, ex);
		}
	}

	[RelayCommand]
	private void PcaHelp()
	{
		try
		{
			control.FileSystem.OpenPdf("result_list.pdf");
		}
		catch(Exception ex)
		{
			var message = string.Format(Obrinex.Unix.Catalog.GetString("Cannot open URL: {0}"), ex.Message);

			ShowErrorMessage(message, ex);
			Console.WriteLine("Error while showing help for result list (pca): {0}.", ex);
		}
	}

	[RelayCommand]
	private void PcaPrint()
	{
		try
		{
			// A failed delete of the previous PDF throws here, so no new PDF is created while the
			// old one cannot be removed.
			DeletePdfRankingList(false);

			PdfRankingList = new Obrinex.ApoIdentCore.Reporting.RankingList.RankingListPdf(
				control.ResultManager.IdentificationResult,
				control.MeasurementManager.GetTestId(),
				ApoIdentInfo.FullVersion,
				control.SubstanceManager.GetServerInfo(AnalysisType.Identification).Version.ModuleVersion);

			PdfRankingList.Show();
		}
		catch(Exception ex)
		{
			var message = string.Format(Obrinex.Unix.Catalog.GetString("Cannot show pdf for ranking list: {0}"), ex.Message);
			ShowErrorMessage(message, ex);

			Console.WriteLine("Error while showing ranking list (pac) pdf: {0}.", ex);
		}
	}

	void DeletePdfRankingList(bool surpress_exception)
	{
		try
		{
			PdfRankingList?.Delete();
		}
		catch(Exception)
		{
			// Closing passes true so a failed delete cannot block closing; printing passes false.
			if(!surpress_exception)
				throw;
		}
	}

	#endregion

	#region Properties

	[ObservableProperty]
	public partial List<PcaResultListData> ResultMatchData { get; set; }

	string DEFAULT_GREEN = "#008000";
	string DEFAULT_Red = "#FF0000";

	#endregion
}

public class PcaResultListData : NormalizedPcaMatch
{
	public int RankingNumber { get; set; }
	public string Evaluation { get; set; }
	public string Color { get; set; }

	public PcaResultListData(NormalizedPcaMatch match)
	{
		ArgumentNullException.ThrowIfNull(match);

		// The row's ClassificationName takes the match's EvaluationClassificationName.
		ClassificationName = match.EvaluationClassificationName;
		SampleId = match.SampleId;
		Significance = match.Significance;
		Correlation = match.Correlation;
		Confidence = match.Confidence;
		Distance = match.Distance;

		// Not from match:
		RankingNumber = 0;
		Evaluation = string.Empty;
		Color = string.Empty;
	}
}
