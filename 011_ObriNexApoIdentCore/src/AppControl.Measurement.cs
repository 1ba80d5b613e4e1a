/*
 * Creates the measurement manager through the injected factory, wires its device, finder, warm-up,
 * recalibration and measuring events to AppControl handlers, and passes GUI requests on to it.
 * AbortReferencing runs on a background task, so the calling thread returns at once.
 */
using Obrinex.Common.LogWriter;

using Obrinex.Spectroscopy.Method;

using Obrinex.SGS;
using Obrinex.SGS.Benchtop;

using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;
using Obrinex.ApoIdentCommon.ApoConfig.IO;

using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;

using Obrinex.GuiExtensions;

using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.GuiControl;

using Obrinex.ApoIdentCore.SectionManager.Measurement;

namespace Obrinex.ApoIdentCore
{
	public partial class AppControl
	{
		protected virtual IMeasurementManager CreateMeasurementManager(DeviceList device_list, ApoIdentFileSystem file_system)
		{
			return new MeasurementManager(device_list, file_system);
		}

		/// <summary>
		/// Returns early if a manager already exists, so repeated calls neither replace it nor
		/// attach handlers twice. The Finder and FinderButton subscriptions go to the objects that
		/// exist at this moment.
		/// </summary>
		private void InitMeasurementManager(DeviceList device_list)
		{
			if (MeasurementManager != null) return;
			
			// Goes through measuring_manager_factory, which lets the caller of the constructor
			// decide which manager implementation is used.
			MeasurementManager = measuring_manager_factory.Create(device_list, FileSystem);

			MeasurementManager.DeviceAdded					+= OnDeviceAdded;
			MeasurementManager.DeviceRemoved				+= OnDeviceRemoved;
			MeasurementManager.Finder.DeviceReadyStateChanged		+= OnDeviceReadyStateChanged;
			MeasurementManager.Finder.AverageSet				+= OnAverageSet;
			MeasurementManager.Finder.DeviceTypeDetected			+= OnDeviceTypeDetected;
			MeasurementManager.Finder.WarmupStateChanged			+= OnWarmupStateChanged;
			MeasurementManager.Finder.WarmupQuitRequested			+= OnWarmupQuitRequested;
			MeasurementManager.MeasuringProgressed				+= OnMeasuringProgressed;
			MeasurementManager.FinderChanged				+= OnFinderChanged;
			MeasurementManager.RecalibrationTimerUpdated			+= OnRecalibrationTimeUpdated;
			MeasurementManager.RecalibrationCycleFinished			+= OnRecalibrationCycleFinished;
			MeasurementManager.Finder.FinderButton.FinderButtonState.MeasuringConditionStateChanged	+= OnMeasuringStateChanged;
			MeasurementManager.BeforeMeasuringStarted			+= OnBeforeMeasuringStarted;
		}

		public void ChangeFinder(bool is_insert)
		{
			// is_insert is passed through unchanged; the resulting finder switch comes back as
			// FinderChanged and is handled by OnFinderChanged.
			MeasurementManager.ChangeFinder(is_insert);
		}
    
    /// <summary>
    /// This method is a kind of proxy to avoid that the GTK2 mainloop is executed by several threads.
    /// Important: Do not call directly the measure method from within the gui. First call ...
    /// </summary>
    public void StartMeasuringCycleByGuiButton(bool before_measuring_started_needed)
    {
      // The flag says whether the before-measuring step should run; OnBeforeMeasuringStarted is
      // attached to that event.
      MeasurementManager.Finder.FinderButton.StartMeasuringFromExtern(before_measuring_started_needed);
    }

    /// <summary>
    /// A referencing start may last over 30s and it is important that the GUI is not blocked.
    /// </summary>
    public void AbortReferencing()
    {
	    System.Threading.Tasks.Task.Run(() =>
	    {
		    // Busy is set and the GUI is reset with a busy cursor before the abort call, which can
		    // take long. This method does not clear Busy again.
		    GlobalStates.Busy                 = true;
		    
		    var update_arg                    = UpdateArgs.GetResetArg();
		    update_arg.CursorState            = CursorState.Busy;
		    
		    UpdateGuiNeeded?.Invoke(update_arg);
		    
		    MeasurementManager.ReferenceControl.AbortReferencing();
	    });
    }
  }
}
