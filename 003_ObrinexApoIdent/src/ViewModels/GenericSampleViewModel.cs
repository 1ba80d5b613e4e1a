/*
 * Builds the view model for a generic sample form from the application control's generic specimen
 * manager. The constructor reads the form title and sections once and lays each section's fields
 * into rows of three slots. It keeps a flat list of every field view model it creates, then
 * computes whether the view is enabled and subscribes Update to the control's GUI update event.
 * Update later re-evaluates enablement or asks every field view model to refresh, depending on the
 * flags it receives.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;

using Obrinex.ApoIdentCore;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.Unix;

using Section = Obrinex.ApoIdentCore.SectionManager.Specimen.Generic.SectionFields;
using GuiControl = Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdent.ViewModels
{
   public partial class GenericSampleViewModel : ObservableValidator
   {
      /// <summary>
      /// Column count of every row; PlaceSlotsInRow ignores column numbers above it, and
      /// BuildSections passes exactly slots 0 to 2 to each row view model.
      /// </summary>
      private const int MaxSlotsPerRow = 3;

      /// <summary>
      /// Holds each field view model in creation order, which is also tab order. Fields that find
      /// no slot are never created, so they are not here and Update does not refresh them.
      /// </summary>
      private readonly List<ViewModels.GenericQuantifier.SampleRowFieldBase> allRowFields = new List<ViewModels.GenericQuantifier.SampleRowFieldBase>();
      private readonly AppControl control;

      [ObservableProperty()]
      private bool isSampleViewEnabled;

      [ObservableProperty()]
      private string formTitle = string.Empty;

      #nullable disable

      public IReadOnlyList<ViewModels.GenericQuantifier.SampleSectionViewModel> Sections { get; }

      /// <summary>
      /// Short date format of the current UI culture. The date fields use
      /// it as a watermark so the user sees which format is expected.
      /// </summary>
      public string DateWatermark => CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;

      // ------------------------------------------------------------------
      // Construction
      // ------------------------------------------------------------------

      public GenericSampleViewModel(AppControl control)
      {
         this.control = control;

         // With no generic specimen manager or no form, the title stays empty and BuildSections
         // receives null, giving an empty section list.
         Form form = this.control.GenericSpecimenManager?.Form;
         if (form != null)
         {
            this.FormTitle = string.IsNullOrEmpty(form.Title) ? string.Empty : Catalog.GetString(form.Title);
         }

         this.Sections = this.BuildSections(control.GenericSpecimenManager?.Sections);

         // Runs after Sections exists, and before the subscription, so the initial enabled state
         // is set without waiting for an update event.
         this.UpdateSensitives();
         this.control.UpdateGuiNeeded += this.Update;
      }

      // ------------------------------------------------------------------
      // GUI events
      // ------------------------------------------------------------------

      public void Update(GuiControl.UpdateArgs args)
      {
         // A None category means the specimen view has nothing to do.
         if (args.Specimen == GuiControl.UpdateCategory.None)
         {
            return;
         }

         if (args.Specimen.HasFlag(GuiControl.UpdateCategory.Sensitives))
         {
            this.UpdateSensitives();
         }

         // Sensitivity and value refresh are independent checks, so one update can trigger both.
         if (args.Specimen.HasFlag(GuiControl.UpdateCategory.SetValues)
          || args.Specimen.HasFlag(GuiControl.UpdateCategory.All)
          || args.Specimen.HasFlag(GuiControl.UpdateCategory.ReloadValues))
         {
            foreach (ViewModels.GenericQuantifier.SampleRowFieldBase vm in this.allRowFields)
            {
               vm.Refresh();
            }
         }
      }

      private void UpdateSensitives()
      {
         // The view is enabled only if every condition holds; for example, a busy application or a
         // running reference disables it even when substances are complete.
         bool sensitive = !this.control.GlobalStates.QuitRequested
                       && this.HasVisibleSubstances
                       && this.control.SubstanceManager.IsComplete
                       && !this.control.GlobalStates.Busy
                       && !this.control.MeasurementManager.IsReferencing;

         // A third-party substance selection disables the view regardless of the conditions above.
         sensitive = sensitive
                  && this.control.SubstanceManager.SubstancesCatalog.SelectionType != ApoIdentCore.SectionManager.Substance.SubstanceSelection.SubstanceSelectionType.ThirdParty;
         this.IsSampleViewEnabled = sensitive;
      }

      private bool HasVisibleSubstances
      {
         get
         {
            // When connected this is always true. Without a connection it needs not-measurable
            // data and a current profile with visible substances; a missing profile manager or
            // profile gives false.
            if (!this.control.GlobalStates.ConnectionSuccess)
            {
               return this.control.GlobalStates.HasNotMeasurableData
                   && (this.control.ProfileManager?.CurrentProfile?.HasVisibleSubstances == true);
            }
            return true;
         }
      }

      // ------------------------------------------------------------------
      // Section / row construction
      // ------------------------------------------------------------------

      /// <summary>
      /// Builds one section view model per section. Every row holds three
      /// slots; empty slots fill any unused columns so the columns stay
      /// aligned across rows regardless of how many fields a row has.
      /// </summary>
      private List<ViewModels.GenericQuantifier.SampleSectionViewModel> BuildSections(IEnumerable<Section> sources)
      {
         var result = new List<ViewModels.GenericQuantifier.SampleSectionViewModel>();
         if (sources == null)
         {
            return result;
         }

         int tabOrder = 0;   // monotonically increasing across the whole tab,
                             // so Tab traversal hops row-by-row left-to-right.

         foreach (Section section in sources)
         {
            Obrinex.GuiExtensions.GuiDescrptions.Section descriptor = section.Descriptor;
            string title = string.IsNullOrEmpty(descriptor.Title) ? string.Empty : Catalog.GetString(descriptor.Title);
            // A LEFT label location moves the title into the first row instead of a section
            // header, so hasHeader and showHeaderInRow are never both true.
            bool titleInHeader = (descriptor.LabelLocation == LabelLocation.LEFT);
            bool hasHeader = !titleInHeader && !string.IsNullOrEmpty(title);

            // Example: fields with Row 0, 0 and 2 give maxRow 2; the Row 0 fields land in row 1. A
            // row number with no fields still produces a row of three empty slots.
            int maxRow = section.Fields.Count == 0 ? 0 : section.Fields.Max(f => f.Descriptor.Row);

            // Fields without row grouping carry Row=0; collapse them into
            // the first visual row so they are not filtered out.
            if (maxRow < 1 && section.Fields.Count > 0)
            {
               maxRow = 1;
            }

            var rows = new List<ViewModels.GenericQuantifier.SampleRowViewModel>(capacity: maxRow);
            for (int rowIdx = 1; rowIdx <= maxRow; rowIdx++)
            {
               // Row 0 is mapped to 1 here, matching the collapse above.
               List<IGenericField> fieldsInRow = section.Fields.Where(f => (f.Descriptor.Row == 0 ? 1 : f.Descriptor.Row) == rowIdx).ToList();
               ViewModels.GenericQuantifier.SampleSlotViewModel[] slots = this.PlaceSlotsInRow(fieldsInRow, ref tabOrder);

               bool showHeaderInRow = titleInHeader && rowIdx == 1 && !string.IsNullOrEmpty(title);
               rows.Add(new ViewModels.GenericQuantifier.SampleRowViewModel(slots[0], slots[1], slots[2], showHeaderInRow, title));
            }

            result.Add(new ViewModels.GenericQuantifier.SampleSectionViewModel(title, hasHeader, rows));
         }

         return result;
      }

      /// <summary>
      /// Fields without a column go into the first free slot.</summary>
      private ViewModels.GenericQuantifier.SampleSlotViewModel[] PlaceSlotsInRow(List<IGenericField> fieldsInRow, ref int tabOrder)
      {
         var slots = new ViewModels.GenericQuantifier.SampleSlotViewModel[MaxSlotsPerRow];

         // Fields with an explicit column are placed first so auto-placed fields cannot take their
         // slot. A second field asking for an occupied column, or a column above three, is skipped
         // and gets no tab order.
         foreach (IGenericField field in fieldsInRow.Where(f => f.Descriptor.Column > 0))
         {
            int idx = field.Descriptor.Column - 1;
            if (idx >= 0 && idx < MaxSlotsPerRow && slots[idx] == null)
            {
               slots[idx] = this.CreateSlot(field, idx, ref tabOrder);
            }
         }
         // Remaining fields fill free slots left to right; once all three are taken, further
         // fields are skipped. Example: A in column 2, then B and C with no column gives B slot 0,
         // A slot 1, C slot 2, but tab order A=1, B=2, C=3, because tab order follows creation,
         // not position.
         foreach (IGenericField field in fieldsInRow.Where(f => f.Descriptor.Column <= 0))
         {
            int idx = Array.FindIndex(slots, s => s == null);
            if (idx >= 0)
            {
               slots[idx] = this.CreateSlot(field, idx, ref tabOrder);
            }
         }

         // Pad remaining holes with empty slots so every row aligns columns.
         for (int i = 0; i < MaxSlotsPerRow; i++)
         {
            // Padding slots get the same size group as filled slots in that column, so empty cells
            // still take part in the shared label width.
            slots[i] ??= ViewModels.GenericQuantifier.SampleSlotViewModel.Empty(SharedGroupForSlot(i));
         }

         return slots;
      }

      private ViewModels.GenericQuantifier.SampleSlotViewModel CreateSlot(IGenericField field, int slotIdx, ref int tabOrder)
      {
         // Incremented before use, so the first field in the form gets tab order 1.
         tabOrder++;
         ViewModels.GenericQuantifier.SampleRowFieldBase rowVm = this.CreateRowVm(field, tabOrder);
         this.allRowFields.Add(rowVm);

         // Labels, like section and form titles, are passed through Catalog only when non-empty.
         string fieldLabel = string.IsNullOrEmpty(field.Descriptor.Label)
                           ? string.Empty
                           : Catalog.GetString(field.Descriptor.Label);
         return new ViewModels.GenericQuantifier.SampleSlotViewModel(fieldLabel, rowVm, SharedGroupForSlot(slotIdx));
      }

      private ViewModels.GenericQuantifier.SampleRowFieldBase CreateRowVm(IGenericField field, int tabOrder)
      {
         // Decimal fields split on whether their descriptor has a unit. Any other field type
         // throws, and the exception leaves the constructor, so the whole view model fails to
         // build.
         ViewModels.GenericQuantifier.SampleRowFieldBase vm = field switch
         {
            GenericTextField t                                                   => new ViewModels.GenericQuantifier.SampleTextRowViewModel(t),
            GenericDecimalField d when d.Descriptor.Unit == null                 => new ViewModels.GenericQuantifier.SampleDecimalRowViewModel(d),
            GenericDecimalField d when d.Descriptor.Unit != null                 => new ViewModels.GenericQuantifier.SampleDecimalUnitRowViewModel(d),
            GenericDateField d                                                   => new ViewModels.GenericQuantifier.SampleDateRowViewModel(d),
            _                                                                    => throw new NotSupportedException("No row VM for field type " + field.GetType().Name)
         };
         vm.TabOrder = tabOrder;
         return vm;
      }

      /// <summary>
      /// Example: slot index 0 yields group name gridform_slot1_label.
      /// </summary>
      private static string SharedGroupForSlot(int slotIdx)
      {
         // Shared across every row so the label column's auto width is
         // computed once per wizard tab, not once per row.
         return string.Format("gridform_slot{0}_label", slotIdx + 1);
      }
   }
}
