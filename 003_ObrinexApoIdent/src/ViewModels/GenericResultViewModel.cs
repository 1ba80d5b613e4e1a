/*
 * Mirrors the result section of the application state held by AppControl into bindable properties
 * for a view. The constructor pulls every value once and then subscribes to UpdateGuiNeeded, so
 * later changes arrive through Update. Edits to the comment flow the other way: the generated
 * ResultComment setter calls OnResultCommentChanged, which hands the text back to the control. The
 * two commands forward to control actions and write any exception to Trace rather than letting it
 * reach the view.
 */
using System;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdent.ViewModels;

public partial class GenericResultViewModel : ObservableValidator
{
   [ObservableProperty]
   private bool isResultEnabled;

   [ObservableProperty]
   private string resultNameText = string.Empty;

   [ObservableProperty]
   private string resultComment = string.Empty;

   [ObservableProperty]
   private string additionTestText = string.Empty;

   [ObservableProperty]
   private string resultAdditionTestToolTipText = string.Empty;

   [ObservableProperty]
   private bool isAdditionalTestMandatory;

   [ObservableProperty]
   private string additionalTestTextValue = string.Empty;

   /// <summary>
   /// Changing this label also raises change notification for HasContent1, so bindings on that flag
   /// re-evaluate.
   /// </summary>
   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HasContent1))]
   private string content1LabelText = string.Empty;

   [ObservableProperty]
   [NotifyPropertyChangedFor(nameof(HasContent2))]
   private string content2LabelText = string.Empty;

   /// <summary>
   /// True when the first quantification label holds text, letting the view hide an empty slot.
   /// </summary>
   public bool HasContent1 => !string.IsNullOrEmpty(Content1LabelText) || !string.IsNullOrEmpty(Content1LabelText);
   public bool HasContent2 => !string.IsNullOrEmpty(Content2LabelText) || !string.IsNullOrEmpty(Content2LabelText);

   [ObservableProperty]
   private bool isSuggestionVisible;

   /// <summary>
   /// Every displayed value is read from this control or its ResultManager.
   /// </summary>
   private readonly AppControl control;

   public GenericResultViewModel(AppControl control)
   {
      this.control = control;

      this.SetResultSensitives();
      this.SetResultClassificationOutputLabel();
      this.SetResultCommentEntry();
      this.SetResultAdditionalTestLinkLabel();
      this.SetResultAdditionalTestOutputLabel();
      this.SetResultSuggestionLinkLabel();
      this.SetQuantifierModeResult();

      // The control's event keeps a reference to this view model for as long as the handler stays
      // attached.
      this.control.UpdateGuiNeeded += this.Update;
   }

   public void Update(UpdateArgs update_arg)
   {
      // The two flags are tested independently, so a single update can refresh enablement and
      // values together.
      if (update_arg.Result.HasFlag(UpdateCategory.Sensitives))
      {
         this.SetResultSensitives();
      }

      if (update_arg.Result.HasFlag(UpdateCategory.SetValues))
      {
         this.SetResultClassificationOutputLabel();
         this.SetResultCommentEntry();
         this.SetResultAdditionalTestLinkLabel();
         this.SetResultAdditionalTestOutputLabel();
         this.SetResultSuggestionLinkLabel();
         this.SetQuantifierModeResult();
      }
   }

   private void SetResultSensitives()
   {
      this.IsResultEnabled = this.control.IsResultSectionSensitive;
   }

   private void SetResultClassificationOutputLabel()
   {
      this.ResultNameText = this.control.ResultManager.GetClassificationName(false);
   }

   private void SetResultCommentEntry()
   {
      this.ResultComment = this.control.ResultManager.GetCommentText();
   }

   private void SetResultAdditionalTestLinkLabel()
   {
      this.AdditionTestText = this.control.ResultManager.GetAdditionalTestLabelName();
      this.ResultAdditionTestToolTipText = this.control.ResultManager.GetAdditionalTestLabelTooltip();
   }

   private void SetResultAdditionalTestOutputLabel()
   {
      this.AdditionalTestTextValue = this.control.ResultManager.GetAdditionalTestText();
      this.IsAdditionalTestMandatory = this.control.IsResultSectionAdditionalTestMandatory;
   }

   private void SetResultSuggestionLinkLabel()
   {
      this.IsSuggestionVisible = this.control.ResultManager.HasSuggestion();
   }

   private void SetQuantifierModeResult()
   {
      // With three report results, only the first two are shown and the third is ignored; with
      // one, the second label is cleared.
      var reportResults = this.control.ResultManager.QuantificationResult.ReportResults;
      switch (reportResults.Count)
      {
         case 0:
            Content1LabelText = string.Empty;
            Content2LabelText = string.Empty;
            break;
         case 1:
            Content1LabelText = reportResults[0].HtmlDispayResult;
            Content2LabelText = string.Empty;
            break;
         default:
            Content1LabelText = reportResults[0].HtmlDispayResult;
            Content2LabelText = reportResults[1].HtmlDispayResult;
            break;
      }
   }

   /// <summary>
   /// The toolkit generates an EditAdditionalTestCommand property from this method for binding.
   /// </summary>
   [RelayCommand]
   void EditAdditionalTest()
   {
      try
      {
         control.EditAdditionalTest();
      }
      catch (Exception exc)
      {
         // A failed edit is only traced, so the view stays usable and shows no error.
         Trace.WriteLine(exc);
      }
   }

   [RelayCommand]
   void ShowAdditionalTestRecommendation()
   {
      try
      {
         control.ShowAdditionalTestRecommendation();
      }
      catch (Exception exc)
      {
         Trace.WriteLine(exc);
      }
   }

   /// <summary>
   /// The generated setter calls this only when the value actually changes, including when
   /// SetResultCommentEntry loads a different text, which is then passed back to the control as
   /// well.
   /// </summary>
   partial void OnResultCommentChanged(string oldValue, string newValue)
   {
      control.SetComment(newValue);
   }
}
