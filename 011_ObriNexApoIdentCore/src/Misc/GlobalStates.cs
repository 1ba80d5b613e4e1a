/*
 * Holds application-wide flags and tracks which analysis modules, identification and
 * quantification, are installed. Three observable flags (top-level window, quit requested and
 * busy) start as true, and each raises its change event only when an assignment really changes the
 * value. Module availability is a four-state value. AddInstallation and RemoveInstallation move it
 * one module at a time, ResetAvailableModules clears it, and the Is...Available properties read
 * it.
 */
using System;
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCore.Enums;

namespace Obrinex.ApoIdentCore.Misc
{
  public class GlobalStates
  {
    public event EventHandler TopLevelWindowStateChanged;

    public event EventHandler BusyStateChanged;

    public event EventHandler QuitRequestedStateChanged;

    private bool is_top_level_window = true;

    private bool quit_requested = true;

    private bool busy = true;

    public GlobalStates() { }

    /// <summary>
    /// True adds the identification module and false adds the quantifier. Adding a module that is
    /// already present leaves the state unchanged. From None with true, the first check yields
    /// OnlyIdentModule and the second no longer matches, so BothModules takes two calls.
    /// </summary>
    public void AddInstallation(bool ident_server)
    {
      if (ident_server)
      {
        if (ModuleAvailableState == ModuleAvailableState.None)
          ModuleAvailableState = ModuleAvailableState.OnlyIdentModule;

        if (ModuleAvailableState == ModuleAvailableState.OnlyQuantifierModule)
          ModuleAvailableState = ModuleAvailableState.BothModules;
      }
      else
      {
        if (ModuleAvailableState == ModuleAvailableState.None)
          ModuleAvailableState = ModuleAvailableState.OnlyQuantifierModule;

        if (ModuleAvailableState == ModuleAvailableState.OnlyIdentModule)
          ModuleAvailableState = ModuleAvailableState.BothModules;
      }
    }

    /// <summary>
    /// Reverses AddInstallation. For example, BothModules minus Quantification gives
    /// OnlyIdentModule, and the next check then no longer matches, so one call drops only one
    /// module. Analysis types other than these two change nothing.
    /// </summary>
    public void RemoveInstallation(AnalysisType analysis_type)
    {
      if (analysis_type == AnalysisType.Quantification)
      {
        if (ModuleAvailableState == ModuleAvailableState.BothModules)
          ModuleAvailableState = ModuleAvailableState.OnlyIdentModule;

        if (ModuleAvailableState == ModuleAvailableState.OnlyQuantifierModule)
          ModuleAvailableState = ModuleAvailableState.None;
      }

      if (analysis_type == AnalysisType.Identification)
      {
        if (ModuleAvailableState == ModuleAvailableState.BothModules)
          ModuleAvailableState = ModuleAvailableState.OnlyQuantifierModule;

        if (ModuleAvailableState == ModuleAvailableState.OnlyIdentModule)
          ModuleAvailableState = ModuleAvailableState.None;
      }
    }

    public void ResetAvailableModules()
    {
      ModuleAvailableState = ModuleAvailableState.None;
    }

    public bool IsTopLevelWindow
    {
      get
      {
        return is_top_level_window;
      }
      // The equality check keeps handlers from running on assignments that repeat the current
      // value.
      set
      {
        if (is_top_level_window == value)
          return;

        is_top_level_window = value;
        TopLevelWindowStateChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public bool QuitRequested
    {
      get
      {
        return quit_requested;
      }
      set
      {
        if (quit_requested == value)
          return;

        quit_requested = value;
        QuitRequestedStateChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public bool Busy
    {
      get
      {
        return busy;
      }
      set
      {
        if (busy == value)
          return;

        busy = value;
        BusyStateChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// True in BothModules and OnlyIdentModule; the IsOnly variants hold only while the other
    /// module is absent.
    /// </summary>
    public bool IsIdentModuleAvailable => ModuleAvailableState == ModuleAvailableState.BothModules || ModuleAvailableState == ModuleAvailableState.OnlyIdentModule;

    public bool IsOnlyIdentModuleAvailable => ModuleAvailableState == ModuleAvailableState.OnlyIdentModule;

    public bool IsQuantifierModuleAvailable => ModuleAvailableState == ModuleAvailableState.BothModules || ModuleAvailableState == ModuleAvailableState.OnlyQuantifierModule;

    public bool IsOnlyQuantifierModuleAvailable => ModuleAvailableState == ModuleAvailableState.OnlyQuantifierModule;

    /// <summary>
    /// Private, so it changes only through AddInstallation, RemoveInstallation and
    /// ResetAvailableModules.
    /// </summary>
    private ModuleAvailableState ModuleAvailableState { get; set; } = ModuleAvailableState.None;

    public bool ConnectionSuccess { get; set; } = false;

    public bool ProgramExitCalled { get; set; } = false;

    public bool SilentExit { get; set; } = false;

    public bool ExitContiueAction { get; set; } = false;

    public bool HasNotMeasurableData { get; set; } = false;
  }
}
