/*
 * Declares the component that runs measurements through an ICombinedFinder. It acquires sample or
 * transflectance spectra, exposes the processed spectrum, switches finders, and keeps a
 * recalibration timer that callers activate and deactivate. Events report progress, finder
 * changes, timer updates and device addition or removal. AddDeviceListEvents and
 * RemoveDeviceListEvents are declared as a pair for subscribing and unsubscribing.
 * GetMeasuringState returns the current status as a ProgramState.
 */
using System;

using Obrinex.Common;
using Obrinex.Spectroscopy;
using Obrinex.GuiExtensions;
using Obrinex.AnalysisModule;
using Obrinex.SGS;

using Obrinex.ApoIdentCore.ComplexFinder;
using Obrinex.ApoIdentCore.Enums;
using Obrinex.ApoIdentCore.Reporting;
using Obrinex.ApoIdentCore.Remoting;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.ApoIdentCore.SectionManager.Substance;

namespace Obrinex.ApoIdentCore.SectionManager.Measurement
{
    public interface IMeasurementManager
    {
        bool IsRecalibrationTimerActive{ get; }
        event MeasurementInfo.MeasurementProgressedHandler MeasuringProgressed;
        event EventHandler FinderChanged;
        event EventHandler RecalibrationTimerUpdated;
        event EventHandler RecalibrationCycleFinished;
        event EventHandler BeforeMeasuringStarted;
        event EventHandler DeviceAdded;
        event EventHandler DeviceRemoved;
        ReferencingControl ReferenceControl{ get; }
        bool ContinueAction{ get; set; }

        bool IsComplete { get; }
        bool IsReferencing { get; }
        bool IsNirMeasurable { get; }

        Spectrum ProcessedSpectrum { get; }

        /// <summary>
        /// Has a public setter, so callers as well as the implementation can change whether a cycle
        /// counts as running.
        /// </summary>
        bool MeasurceCycleIsRunning{ get; set; }
        DateTime NotMeasurableDate{ get; }

        bool MeasurementProcessInterrupted { get; set; }

        ICombinedFinder Finder { get; }

        /// <summary>
        /// Both flags are required; the contract gives neither a default.
        /// </summary>
        void AcquireSpectrum(bool fluid, bool need_before_check);
        void AcquireTransflectance();
        void ActivateRecalibrationTimer();
        void AddDeviceListEvents();
        bool CanMeasureInsert();
        void ChangeFinder(bool is_insert_finder);
        void Clear();
        void DeactivateRecalibrationTimer();
        void DiscardMeasurement();
        ProgramState GetMeasuringState();
        string GetTestId();
        void RemoveDeviceListEvents();
        void Reset();
        void SaveErrorSampleSpectrum();
        void UpdateAfterSubstanceSelection(SubstanceManager substance_manager);
        /// <summary>
        /// Supplies a ready Spectrum directly instead of acquiring one as AcquireSpectrum does.
        /// </summary>
        void SetTestSpectrum(Spectrum spectrum);
    }
}
