/*
 * Tracks, per screen section, how many data-changing GUI updates are under way, so callers can ask
 * whether the pharmacy, substance, specimen or result section is being updated. RunActionByEnter
 * raises and RunActionByLeave lowers the counters selected by the same argument, and a section
 * counts as updating while its counter is above zero. EnterInitGUI and LeaveInitGUI bracket
 * startup with one shared argument instance.
 */
using Obrinex.GuiExtensions;

namespace Obrinex.ApoIdentCore.GuiControl
{
  public class SyncControl : SyncControlTemplate<UpdateArgs, DialogArgs>
  {
    private object GuiUpdateAccessSync { get; set; } = new object();

    private long PharmacySectionCounter { get; set; } = 0;

    private long SubstanceSectionCounter { get; set; } = 0;

    private long SpecimenSectionCounter { get; set; } = 0;

    private long ResultSectionCounter { get; set; } = 0;

    private UpdateArgs InitialArg { get; set; } = new UpdateArgs();

    public void EnterInitGUI()
    {
      EnterUpdateGui(InitialArg);
    }

    /// <summary>
    /// Leaves with the same instance used on entry, then waits through WaitForUpdateGuiFinished for
    /// that update.
    /// </summary>
    public void LeaveInitGUI()
    {
      LeaveUpdateGui(InitialArg);
      WaitForUpdateGuiFinished(InitialArg);
    }

    protected override void RunActionByEnter(UpdateArgs args)
    {
      if (IsSettingData(args.Pharmacy))
        PharmacySectionCounter++;

      if (IsSettingData(args.Substance))
        SubstanceSectionCounter++;

      if (IsSettingData(args.Specimen))
        SpecimenSectionCounter++;

      if (IsSettingData(args.Result))
        ResultSectionCounter++;
    }

    /// <summary>
    /// Must receive the same flags as the matching enter, or a counter drifts and its section keeps
    /// reading as updating.
    /// </summary>
    protected override void RunActionByLeave(UpdateArgs args)
    {
      if (IsSettingData(args.Pharmacy))
        PharmacySectionCounter--;

      if (IsSettingData(args.Substance))
        SubstanceSectionCounter--;

      if (IsSettingData(args.Specimen))
        SpecimenSectionCounter--;

      if (IsSettingData(args.Result))
        ResultSectionCounter--;
    }

    /// <summary>
    /// A section counts when any one of SetValues, ReloadValues or SpecialCases is present in its
    /// flags.
    /// </summary>
    private bool IsSettingData(UpdateCategory update_category)
    {
      if (update_category.HasFlag(UpdateCategory.SetValues))
        return true;

      if (update_category.HasFlag(UpdateCategory.ReloadValues))
        return true;

      if (update_category.HasFlag(UpdateCategory.SpecialCases))
        return true;

      return false;
    }

    /// <summary>
    /// Reads the counter under GuiUpdateAccessSync; a positive value means an entered update has
    /// not yet left.
    /// </summary>
    public bool IsPharmacySectionUpdating
    {
      get
      {
        lock (GuiUpdateAccessSync)
          return PharmacySectionCounter > 0;
      }
    }

    public bool IsSubstanceSectionUpdating
    {
      get
      {
        lock (GuiUpdateAccessSync)
          return SubstanceSectionCounter > 0;
      }
    }

    public bool IsSpecimenSectionUpdating
    {
      get
      {
        lock (GuiUpdateAccessSync)
          return SpecimenSectionCounter > 0;
      }
    }

    public bool IsResultSectionUpdating
    {
      get
      {
        lock (GuiUpdateAccessSync)
          return ResultSectionCounter > 0;
      }
    }
  }
}
