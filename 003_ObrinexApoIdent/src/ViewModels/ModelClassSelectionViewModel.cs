/*
 * Dialog view model that lets the user pick one classifier for a substance found in several.
 * Construction clears earlier user selections in the shared substances catalog, sorts the
 * preselected substances and fills Data with pairs of substance and hex colour chosen by
 * classification type. Substances of any other classification type are left out of the list.
 * Picking a row resets the selections again and flags only that substance as user selected.
 * Confirming tells the application control the selection is finished, then closes the dialog; an
 * exception is shown as an error instead.
 */
using System;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Obrinex.ApoIdentCore;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;

namespace Obrinex.ApoIdent.ViewModels;

public partial class ModelClassSelectionViewModel : DialogViewModel
{
	public ModelClassSelectionViewModel(AppControl control) : base(control)
	{
		Title = Unix.Catalog.GetString("Classifier Selection");
		Init();
	}

	[RelayCommand]
	internal void ConfirmSelection()
	{
		try
		{
			// Runs before Confirm, so the dialog stays open if finishing the selection throws.
			control.FinishedSelectNewSubstance();

			Confirm();
		}
		catch(Exception ex)
		{
			ShowErrorMessage($"Cannot confirm selection: {ex.Message}", ex);
		}
	}

	private void Init()
	{
		Data = [];
		// Kept in a field because OnSelectedDataChanged resets this catalog on every later pick.
		substances_catalog = control.SubstanceManager.SubstancesCatalog;
		substances_catalog.ResetUserSelections();
		substances_catalog.SortPreselectedSubstanceByCategory();

		foreach(IdentSubstance substance in substances_catalog.PreselectedSubstances)
		{
			switch(substance.Classification.ClassificationType)
			{
				case ClassificationType.DifferentRestrictedSimilarity:
					Data.Add(new System.Tuple<IdentSubstance, string>(substance, "#ffff40"));
					break;
				case ClassificationType.DifferentInadequateSimilarity:
					Data.Add(new System.Tuple<IdentSubstance, string>(substance, "#141414"));
					break;
				case ClassificationType.SafetyPositive:
					Data.Add(new System.Tuple<IdentSubstance, string>(substance, "#cc0002"));
					break;

				case ClassificationType.Identified:
					// Identified substances are green only for identification analyses; any other
					// analysis type gets white.
					var color = (substance.AnalysisType == AnalysisType.Identification) ?
						"#447053" :
						"#ffffff";
					Data.Add(new System.Tuple<IdentSubstance, string>(substance, color));
					break;

				default:
					break;
			}
		}

		Description = string.Format(Unix.Catalog.GetString("Substance '{0}' is available in several classifiers. Please choose a classifier to continue."), substances_catalog.FuzzyName);
	}

	#region Properties

	[ObservableProperty]
	private ObservableCollection<Tuple<IdentSubstance, string>> data;

	[ObservableProperty]
	private string description;

	[ObservableProperty]
	private Tuple<IdentSubstance, string> selectedData;

	partial void OnSelectedDataChanged(Tuple<IdentSubstance, string> oldValue, Tuple<IdentSubstance, string> newValue)
	{
		// Null comes when the selection is cleared; the existing user flags are then left
		// unchanged.
		if(newValue == null)
			return;

		substances_catalog.ResetUserSelections();
		newValue.Item1.FromUserSelected = true;
	}

	[ObservableProperty]
	private int selectedIndex;

	[ObservableProperty]
	private string title;

	private SubstancesCatalog substances_catalog;

	#endregion
}
