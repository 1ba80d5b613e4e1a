/*
 * Handles the pharmacy section: it creates the pharmacy manager once, takes the operator name from
 * the GUI, switches the active profile, and reacts to profile and settings changes reported by the
 * configuration. A profile switch first sets Busy and a busy cursor, then works on a background
 * task. There it stashes all settings, sets the new profile name, restores the stash, points the
 * finder at the new profile's referencing directory, resets references, updates the GUI and checks
 * the archive. Completion changes are copied into ProtocolManager, so the protocol buttons and
 * animation follow them.
 */
using System;
using System.Threading.Tasks;

using Obrinex.Unix;

using Obrinex.GuiExtensions;

using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;

using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.SectionManager.Pharmacy;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.GuiControl;

namespace Obrinex.ApoIdentCore
{
  public partial class AppControl
  {
    #region - Initialization -
    /// <summary>
    /// Creates the manager only once and needs Config already loaded, since it reads
    /// Config.ProfileManager.
    /// </summary>
    private void InitPharmacyManager()
    {
      if (PharmacyManager == null)
      {
        PharmacyManager                             = new PharmacyManager(Config.ProfileManager, DevelopmentSupport);
        PharmacyManager.ArchiveMissed               += OnArchiveMissed;
        PharmacyManager.Operator.ValueChanged       += OnProtocolValueChanged;
        PharmacyManager.Operator.ValidStateChanged  += OnOperatorValidStateChanged;
        PharmacyManager.CompleteStateChanged        += OnPharmacyCompleteStateChanged;
      }
    }
    #endregion


    #region - Pharmacy-Setter -
    /// <summary>
    /// Sets the name of the operator.
    /// </summary>
    /// <param name="name">The operator name.</param>
    public void SetOperatorName(string name)
    {
      // Ignored while the pharmacy section is being updated, so values the GUI echoes back during
      // a refresh are not written again.
      if (GuiSyncControl.IsPharmacySectionUpdating) return;

      PharmacyManager.Operator.Entry = name;
    }

	  /// <summary>
	  /// Method to change the profile in the application as a whole.
	  /// </summary>
	  public void ChangeProfile(string profile_name)
	  {
		  try
		  {
			  // A call during a pharmacy section update returns through the surrounding try
			  // without any effect.
			  if (GuiSyncControl.IsPharmacySectionUpdating) return;

			  // Null and whitespace-only names count as empty and are ignored; for example, "
			  // Main " becomes "Main".
			  profile_name = (profile_name ?? string.Empty).Trim();
			  // If CheckProtocolSaveState returns false, the method stops here. The lambda handed
			  // to it repeats the switch steps below, and whether and when that lambda runs is
			  // decided inside CheckProtocolSaveState. When the check returns true, the switch
			  // runs directly below instead.
			  if (string.IsNullOrEmpty(profile_name)) return;
			  
			  // do not change profile if another one selected
			  if (!ProtocolManager.CheckProtocolSaveState(this, () =>
			  {
          // This is an expensive operation that is not performed in the GUI context.
          ResetSubstanceSelection();
          
				  // Busy and the busy cursor are set on the calling thread before the background
				  // task starts, so the GUI shows the switch at once.
				  GlobalStates.Busy = true;
          
          var update_arg = new UpdateArgs
          {
            CursorState = CursorState.Busy
          };

          UpdateGuiNeeded?.Invoke (update_arg);
          
          Task.Run(() =>
          {
		        try
				    {
					    // The order is fixed: settings are stashed, then the new profile name is
					    // set, then the stash is restored.
					    Config.StashAll();

              // change profile ...
					    ProfileManager.NewProfileName = profile_name;

              // ... restore values ...
              Config.UnstashAll();

              // The finder is pointed at the new profile's referencing directory first, and only
              // then are all references reset.
              MeasurementManager.Finder.UpdateReferencingDir(ProfileManager.CurrentProfile);
              MeasurementManager.Finder.ResetAllReferences();

					    // Busy is cleared here on success and again in the catch, so a failed
					    // switch does not leave the application busy.
					    GlobalStates.Busy		= false;

              // ... update gui
              var result_update_arg         = UpdateArgs.GetResetArg();
              result_update_arg.CursorState = CursorState.Default;

              UpdateGuiNeeded?.Invoke(result_update_arg);

              // The archive check comes after the GUI reset; a missing archive is reported through
              // ArchiveMissed, which OnArchiveMissed turns into a warning.
              PharmacyManager.CheckArchive();

              SetReadyForSubstanceInput();
				    }
				    catch (Exception ex)
				    {
					    // A failure inside the task clears Busy, restores the normal cursor,
					    // prints the exception and shows an error dialog with a service message.
					    GlobalStates.Busy							    = false;

              var args = new UpdateArgs
              {
                CursorState				= CursorState.Default,
                DialogArgs =
					      {
						      ApoDialogType	= ApoDialogType.ErrorWithServiceMessage,
						      Title			= Catalog.GetString("Error"),
						      Message		= string.Format(Catalog.GetString("Cannot set profile: {0}"), ex.Message),
						      Exception		= ex
					      }
              };

					    Console.WriteLine(ex);
					    UpdateGuiNeeded?.Invoke(args);
				    }
			    });
        }))
          return;
			  
        // This is an expensive operation that is not performed in the GUI context.
        ResetSubstanceSelection();
			  
		    // Same sequence as the lambda above, used when no save decision is pending.
		    GlobalStates.Busy = true;
        
        var update_arg = new UpdateArgs
        {
          CursorState = CursorState.Busy
        };

        UpdateGuiNeeded?.Invoke (update_arg);
        
        Task.Run(() =>
        {
		      try
				  {
					  // The order is fixed: settings are stashed, then the new profile name is
					  // set, then the stash is restored.
					  Config.StashAll();

            // change profile ...
					  ProfileManager.NewProfileName = profile_name;

            // ... restore values ...
            Config.UnstashAll();

            // The finder's referencing directory follows the new profile before its references are
            // reset.
            MeasurementManager.Finder.UpdateReferencingDir(ProfileManager.CurrentProfile);
            MeasurementManager.Finder.ResetAllReferences();

					  GlobalStates.Busy		= false;

            // ... update gui
            var result_update_arg         = UpdateArgs.GetResetArg();
            result_update_arg.CursorState = CursorState.Default;

            UpdateGuiNeeded?.Invoke(result_update_arg);

            PharmacyManager.CheckArchive();

            SetReadyForSubstanceInput();
				  }
				  catch (Exception ex)
				  {
					  GlobalStates.Busy							    = false;

            var args = new UpdateArgs
            {
                CursorState				= CursorState.Default,
                DialogArgs =
						    {
							    ApoDialogType	= ApoDialogType.ErrorWithServiceMessage,
							    Title			= Catalog.GetString("Error"),
							    Message		= string.Format(Catalog.GetString("Cannot set profile: {0}"), ex.Message),
							    Exception		= ex
						    }
            };

					  Console.WriteLine(ex);
					  UpdateGuiNeeded?.Invoke(args);
				  }
			  });

	    }
	    catch (Exception ex)
	    {
		    // Only errors raised before the background task starts end up here, for example from
		    // CheckProtocolSaveState or ResetSubstanceSelection; errors inside the task are
		    // handled by the task's own catch.
		    GlobalStates.Busy									= false;

        var arg = new UpdateArgs
        {
          CursorState				= CursorState.Default,
          DialogArgs =
          {
            ApoDialogType		= ApoDialogType.ErrorWithServiceMessage,
            Title				= Catalog.GetString("Error"),
            Message				= string.Format(Catalog.GetString("Cannot change profile: {0}"), ex.Message),
            Exception			= ex
          }
        };

		    Console.WriteLine(ex);
        UpdateGuiNeeded?.Invoke(arg);
      }
	  }
	  #endregion


    #region - Misc -
    /// <summary>
    /// Called if an accessing of the archive fails. Shows a warning and sets the ready cursor.
    /// </summary>
    private void OnArchiveMissed(object sender, EventArgs e)
    {
      // Uses an error dialog type with a "Warning" title and markup enabled; the cursor is also
      // set back to default.
      var arg							= new UpdateArgs ();
      arg.CursorState                   = CursorState.Default;
      arg.DialogArgs.StandardDialogType = Obrinex.GuiExtensions.Dialog.StandardDialogType.ErrorDialog;
      arg.DialogArgs.Title              = Catalog.GetString("Warning");
      // The sender is the PharmacyManager that raised the event, and its ArchiveMissingMessage
      // supplies the text.
      arg.DialogArgs.Message            = (sender as PharmacyManager).ArchiveMissingMessage;
      arg.DialogArgs.UseMarkup          = true;
      UpdateGuiNeeded?.Invoke(arg);
    }
	  
    /// <summary>
    /// Asks the GUI to redraw only the valid-state marks of the pharmacy section.
    /// </summary>
    private void OnOperatorValidStateChanged(object sender, EventArgs e)
    {
      var arg                   = new UpdateArgs();
      arg.Pharmacy              = UpdateCategory.ValidStates;

      UpdateGuiNeeded?.Invoke(arg);
    }

	  /// <summary>
	  /// Propagates changes of the profiles.
	  /// </summary>
	  private void OnProfilesChanged(object sender, EventArgs e)
	  {
		  // Runs after the profile list has changed. It sets the currency, re-adds the
		  // not-measurable substances, resets the substance selection, clears Busy, fully
		  // refreshes the pharmacy and substance sections, and finally returns to substance input.
		  SpecimenManager.SetCurrency();
		  InitNotMeasurableSubstances();

		  ResetSubstanceSelection();

      GlobalStates.Busy = false;

		  // update GUI
      var arg							= UpdateArgs.GetResetArg();
      arg.Pharmacy						= UpdateCategory.All;
      arg.Substance						= UpdateCategory.All;
      UpdateGuiNeeded?.Invoke(arg);

		  SetReadyForSubstanceInput();
	  }
	  
    /// <summary>
    /// Method to propagate settings changes.
    /// </summary>
    private void OnProfileSettingsChanged(object sender, EventArgs e)
    {
      // Runs on every settings change of a profile, starting with the currency.
      SpecimenManager.SetCurrency();

      // The sender is the ProfileSettings that changed; it is not necessarily the current profile.
      var profile = (sender as ProfileSettings);
      
      // A changed archive path makes the pharmacy manager create the archive for that profile.
      // References are reset only when the changed profile is the current one, compared by name; a
      // null current profile never matches.
      if (profile.ArchiveChanged)
      {
        //change the archive path of the PharmacyManager
        PharmacyManager.CreateArchive(profile);

        if (profile.Name == ProfileManager.CurrentProfile?.Name)
        {
          // change the reference directory according to the profile
          MeasurementManager.Finder.ResetAllReferences();
        }
      }

      // The missing-archive check runs on every settings change, whether or not the archive
      // changed.
      profile.CheckMissingArchive();

      // update GUI
      var arg                           = UpdateArgs.GetResetArg();
      arg.Substance						          = UpdateCategory.All;
      UpdateGuiNeeded?.Invoke(arg);
    }

    private void OnPharmacyCompleteStateChanged(object sender, EventArgs e)
    {
	    // Copies the pharmacy completeness into ProtocolManager, whose IsComplete then decides the
	    // animation below.
	    ProtocolManager.ArePharmacyDataComplete = PharmacyManager.IsComplete;

      var arg                   = new UpdateArgs();
      arg.Protocol              = UpdateCategory.Sensitives;

      if (ResultManager.AnalysisResultExists)
      {
        // The animation changes only once an analysis result exists: a complete protocol gives
        // ReadyForProtocolCreation, otherwise ReadyForProtocolInput.
        arg.AnimationType       = ProtocolManager.IsComplete ? ProgramState.ReadyForProtocolCreation : ProgramState.ReadyForProtocolInput;
      }

      UpdateGuiNeeded?.Invoke(arg);
    }
    #endregion


	  #region - FileManager -
    public Obrinex.ApoIdentCore.SectionManager.Pharmacy.PharmacyManager PharmacyManager { get; private set; }
    #endregion
  }
}
