/*
 * Routes specimen inputs from the GUI into SpecimenManager fields and turns the managers' events
 * into GUI updates. There are two managers: SpecimenManager holds the standard fields, and
 * GenericSpecimenManager's completeness counts instead when the selected model class has a
 * PlsnApplication with a SampleForm. Every setter returns without effect while the specimen
 * section is being updated. Composite values such as reference quantity and grace period are read,
 * changed in one part and written back whole.
 */
using System;

using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;

using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.SectionManager.Specimen;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Generic;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdentCore
{
	public partial class AppControl
	{
		/// <summary>
		/// Created once. Validity, value and grace-period plural events go to the handlers below,
		/// and completeness changes go to OnSpecimenCompleteStateChanged.
		/// </summary>
		private void InitSpecimenManager()
		{
      if (SpecimenManager == null)
      {
        SpecimenManager         = new SpecimenManager(ProfileManager, GlobalStates, DevelopmentSupport);
        SpecimenManager.SetValidStateChangedEvents(OnSpecimenFieldValidStateChanged);
        SpecimenManager.SetValueChangedEvents(OnProtocolValueChanged);
        SpecimenManager.SetGracePeriodPluralChangedEvent(OnSpecimenGracePeriodPluralChanged);
        SpecimenManager.CompleteStateChanged      += OnSpecimenCompleteStateChanged;
      }
    }

    /// <summary>
    /// Created once with the same wiring as SpecimenManager, except that it has no grace-period
    /// plural event.
    /// </summary>
    private void InitGenericSpecimenManager()
	{
      if (GenericSpecimenManager == null)
      {
        GenericSpecimenManager = new GenericSpecimenManager(ProfileManager, GlobalStates, DevelopmentSupport);
        GenericSpecimenManager.SetValidStateChangedEvents(OnSpecimenFieldValidStateChanged);
        GenericSpecimenManager.SetValueChangedEvents(OnProtocolValueChanged);
        GenericSpecimenManager.CompleteStateChanged += OnSpecimenCompleteStateChanged;
      }
    }

		#region - Pharmacy Methods -
    public void SetCasNumber(string cas_number)
    {
      // Ignored while the specimen section is being updated, so values the GUI echoes back are not
      // written again; the other setters below do the same.
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.CasNumber.Entry = cas_number;
    }

    public void SetProducer(string producer)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.Producer.Entry = producer;
    }

    public void SetBatch(string batch)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.Batch.Entry = batch;
    }

    public void SetReferenceQuantityValue(string value)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;
      
      // Reads the current composite value, changes only the number and writes it back, so the unit
      // chosen earlier is kept.
      var cache_value = SpecimenManager.ReferenceQuantity.GetEntryValue();
      cache_value.QuantityValue	= value;

      SpecimenManager.ReferenceQuantity.Entry = cache_value;
    }

    public void SetReferenceQuantityUnit(ReferenceQuantityTypes type)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;
      
      // The reverse of the value setter: only the unit changes, and the number already entered is
      // kept.
      var cache_value = SpecimenManager.ReferenceQuantity.GetEntryValue();
      cache_value.QuatityUnit	= type;

      SpecimenManager.ReferenceQuantity.Entry = cache_value;
    }

    public void SetDistributor(string distributor)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.Distributor.Entry = distributor;
    }

    public void SetPrice(string price)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.Price.Entry = price;
    }

    public void SetExpiryDate(string date)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.ExpirationDate.Entry = date;
    }

    public void SetGracePeriodValue(string value)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      // Only the number is changed; the unit already in the composite value is kept.
      var cache_value               = SpecimenManager.GracePeriod.GetEntryValue();
      cache_value.GracePeriodValue  = value;

      // Besides the specimen field, the grace period is stored in the current profile unless the
      // substance was selected from third-party exchange data.
      if (SubstanceManager.SubstancesCatalog.SelectionType != SubstanceSelectionType.ThirdParty)
      {
        // When there is no current profile, only the specimen field is written.
        if (ProfileManager.CurrentProfile != null)
        {
          ProfileManager.CurrentProfile.GracePeriod.CurrentValue = cache_value;
        }
      }
      
      SpecimenManager.GracePeriod.Entry = cache_value;
    }

    public void SetGracePeriodUnit(GracePeriodTypes type)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;
      
      var cache_value           = SpecimenManager.GracePeriod.GetEntryValue();
      // Only the unit is changed; the number already in the composite value is kept.
      cache_value.GracePeriodUnit = type;

      // Unlike the value setter, this requires a current profile whenever the selection type is
      // not ThirdParty.
      if (SubstanceManager.SubstancesCatalog.SelectionType != SubstanceSelectionType.ThirdParty)
      {
        ProfileManager.CurrentProfile.GracePeriod.CurrentValue = cache_value;
      }
        
      SpecimenManager.GracePeriod.Entry = cache_value;
    }

    public void SetCorrectionFactor(string factor)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.CorrectionFactor.Entry = factor;
    }

    public void SetDeliveryDate(string date)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.DeliveryDate.Entry = date;
    }

    public void SetTHC(string thc)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.THC.Entry = thc;
    }

    public void SetCBD(string cbd)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.CBD.Entry = cbd;
    }

    public void SetVariety(string variety)
    {
      if (GuiSyncControl.IsSpecimenSectionUpdating) return;

      SpecimenManager.Variety.Entry = variety;
    }
    #endregion


    #region - Misc -
    private void OnSpecimenFieldValidStateChanged(object sender, EventArgs e)
    {
      var arg						= new UpdateArgs();
      arg.Specimen					= UpdateCategory.ValidStates;

      UpdateGuiNeeded?.Invoke(arg);
    }

    /// <summary>
    /// Asks the GUI to redraw the section's special cases when the singular or plural form of the
    /// grace period changes.
    /// </summary>
    private void OnSpecimenGracePeriodPluralChanged(object sender, EventArgs e)
    {
      var arg						= new UpdateArgs();
      arg.Specimen					= UpdateCategory.SpecialCases;

      UpdateGuiNeeded?.Invoke(arg);
    }

    private void OnSpecimenCompleteStateChanged(object sender, EventArgs e)
    {
      // Uses the same test as IsGenericQuantification; any null along the chain means the standard
      // SpecimenManager decides.
      var enterForGeneric = (SubstanceManager?.SubstancesCatalog?.ModelClass?.PlsnApplication?.SampleForm != null);
      
      // Because of the == true comparison, a null GenericSpecimenManager counts as incomplete in
      // the generic case.
      ProtocolManager.AreSpecimenDataComplete = enterForGeneric ? GenericSpecimenManager?.IsComplete == true :
        SpecimenManager.IsComplete;

			var arg					  = new UpdateArgs();
      arg.Protocol            =UpdateCategory.Sensitives;

      // The animation changes only once an analysis result exists: a complete protocol gives
      // ReadyForProtocolCreation, otherwise ReadyForProtocolInput.
      if (ResultManager.AnalysisResultExists)
      {
        arg.AnimationType     = ProtocolManager.IsComplete ? ProgramState.ReadyForProtocolCreation : ProgramState.ReadyForProtocolInput;
      }

      UpdateGuiNeeded?.Invoke(arg);
    }
    #endregion


    #region - SpecimenManager -
    public SpecimenManager SpecimenManager { get; set; }
	  
	  public GenericSpecimenManager GenericSpecimenManager { get; set; }
    #endregion
  }
}
