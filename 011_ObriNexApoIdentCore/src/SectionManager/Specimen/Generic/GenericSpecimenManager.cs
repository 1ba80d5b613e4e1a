/*
 * GenericSpecimenManager builds specimen input fields from a form descriptor, tracks whether every
 * field is valid, and feeds the entered values into print forms, file naming, expiry and
 * manufacturer queries. UpdateAfterSubstanceSelection takes the sample form from the selected
 * catalog, calls Build to create one field per descriptor (grouped in SectionFields and also kept
 * in a flat AllFields list), resets the fields to their defaults, and then stores the print forms.
 * Each field's ValidStateChanged triggers SetCompletedState, which raises CompleteStateChanged
 * only when the overall result flips. Externally supplied handlers are stored so that the factory
 * Build can attach them to every new set of fields.
 */
using Obrinex.ApoIdentCommon.ApoConfig;
using Obrinex.ApoIdentCore.Misc;
using Obrinex.ApoIdentCore.SectionManager.Specimen.Fields;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.GuiExtensions.GuiDescrptions;
using Obrinex.Unix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrinex.ApoIdentCore.SectionManager.Specimen.Generic
{
    public class GenericSpecimenManager : ISectionManager
    {
        #region private members
        private readonly ProfileManager profile_manager;
        private readonly GlobalStates global_states;
        /// <summary>
        /// The external handlers are kept here so that a later factory Build can attach them to the
        /// newly created fields.
        /// </summary>
        private EventHandler valid_state_handler;
        private EventHandler value_handler;
        /// <summary>
        /// This cached result starts as false, so the first evaluation that finds every field valid
        /// raises CompleteStateChanged.
        /// </summary>
        private bool is_complete;
        #endregion

        #region events
        public event EventHandler CompleteStateChanged;
        #endregion

        #region constructor
        public GenericSpecimenManager(ProfileManager profile_manager, GlobalStates states, SoftwareDevelopment.DevelopmentSupport development_support)
        {
            this.profile_manager = profile_manager;
            this.global_states = states;
            this.DevelopmentSupport = development_support;
        }
        #endregion

        public List<SectionFields> Sections { get; } = new List<SectionFields>();
        /// <summary>
        /// A flat list of the same instances held in Sections. Validation, lookups by Id and resets
        /// all work on this list.
        /// </summary>
        private List<IGenericField> AllFields { get; } = new List<IGenericField>();
        public Form Form { get; private set; }
        private PrintForm TestReportForm { get; set; }
        private PrintForm LabelPrintForm { get; set; }

        /// <summary>
        /// The handler is attached to the fields that exist now and is also stored for later
        /// factory builds. A null handler is stored but never attached.
        /// </summary>
        public void SetValidStateChangedEvents(EventHandler handler)
        {
            valid_state_handler = handler;
            AttachValidStateHandlers();
        }

        public void SetValueChangedEvents(EventHandler handler)
        {
            value_handler = handler;
            AttachValueHandlers();
        }

        private void AttachValidStateHandlers()
        {
            if (valid_state_handler is null)
            {
                return;
            }

            foreach (IGenericField f in AllFields)
            {
                f.ValidStateChanged += valid_state_handler;
                // The manager's own handler goes alongside the external one, so any validity
                // change also re-evaluates IsComplete.
                f.ValidStateChanged += OnFieldValidStateChanged;
            }
        }

        private void AttachValueHandlers()
        {
            if (value_handler is null)
            {
                return;
            }

            foreach (IGenericField f in AllFields)
            {
                f.ValueChanged += value_handler;
            }
        }

        private void OnFieldValidStateChanged(object sender, EventArgs e)
        {
            SetCompletedState();
        }

        //------------------------------------------------------------------------------

        public void Build(Form form)
        {
            // Normal path: fields created from form descriptor via factory

            AllFields.Clear();
            // Old fields are dropped before a rebuild, so no stale field stays in the lists.
            Sections.Clear();

            Form = form;

            // A null form leaves no fields. SetCompletedState then treats the empty set as
            // complete.
            if (form is null)
            {
                SetCompletedState();
                return;
            }

            foreach (Section section in form.Sections)
            {
                var section_fields = new SectionFields(section);

                foreach (Field field_descriptor in section.Fields)
                {
                    // The factory picks the concrete field class for each descriptor.
                    IGenericField field = GenericFieldFactory.Create(field_descriptor);

                    section_fields.Fields.Add(field);
                    AllFields.Add(field);
                }

                Sections.Add(section_fields);
            }

            // Handlers are attached only after every field exists, so each field is subscribed
            // once per build.
            AttachValidStateHandlers();
            AttachValueHandlers();

            SetCompletedState();
        }

        //------------------------------------------------------------------------------

        public void Build(Form form, IReadOnlyList<IGenericField> fields)
        {
            // Custom path: reuse existing field instances from an external provider

            AllFields.Clear();
            Sections.Clear();

            Form = form;

            if (form is null)
            {
                SetCompletedState();
                return;
            }

            // ToDictionary throws if two supplied fields share an Id, and a null list throws as
            // well.
            Dictionary<string, IGenericField> fields_by_id = fields.ToDictionary(f => f.Id);

            foreach (Section section in form.Sections)
            {
                var section_fields = new SectionFields(section);

                foreach (Field field_descriptor in section.Fields)
                {
                    // The indexer throws KeyNotFoundException when the form names an Id that none
                    // of the supplied fields has.
                    IGenericField field = fields_by_id[field_descriptor.Id];

                    section_fields.Fields.Add(field);
                    AllFields.Add(field);
                }

                Sections.Add(section_fields);
            }

            // On this path only the manager's own completion handler is attached. The stored
            // external handlers are not attached here.
            foreach (IGenericField field in AllFields)
            {
                field.ValidStateChanged += OnFieldValidStateChanged;
            }

            SetCompletedState();
        }

        //------------------------------------------------------------------------------

        public void UpdateAfterSubstanceSelection(SubstancesCatalog catalog)
        {
            // Any null link in the chain gives a null form, so Build produces an empty manager.
            Form form = catalog?.ModelClass?.PlsnApplication?.SampleForm;

            Build(form);
            // Reset runs after Build so that the new fields start from their defaults.
            Reset();

            // IsActive and the print forms must be assigned after Reset, because Reset sets them
            // to false and null.
            IsActive = catalog?.ModelClass?.PlsnApplication?.SampleForm != null;

            TestReportForm = catalog?.ModelClass?.PlsnApplication?.TestReportSampleForm;
            LabelPrintForm = catalog?.ModelClass?.PlsnApplication?.LabelPrintForm;

            // This is only active in development test mode (see SetTestSpecimenValues).
            SetTestSpecimenValues(catalog);
        }

        //------------------------------------------------------------------------------

        public void Clear()
        {
            // Unlike Reset, this discards the fields themselves, not just their values.
            AllFields.Clear();
            Sections.Clear();
            Form = null;
            TestReportForm = null;
            LabelPrintForm = null;
            SetCompletedState();
        }

        //------------------------------------------------------------------------------

        public void Reset()
        {
            TestReportForm = null;
            LabelPrintForm = null;
            IsActive = false;

            foreach (IGenericField field in AllFields)
            {
                // Each field's FireEvent is switched off while its default is set and switched
                // back on afterwards. The completion state is then recomputed once, below.
                field.FireEvent = false;
                field.SetDefaultValue();
                field.FireEvent = true;
            }

            SetCompletedState();
        }

        //------------------------------------------------------------------------------

        public void RecomputeCompleteState()
        {
            SetCompletedState();
        }

        //------------------------------------------------------------------------------

        private void SetCompletedState()
        {
            // With no fields the state counts as complete. With three fields, one of them invalid,
            // it is false.
            bool is_complete = AllFields.Count == 0 || AllFields.All(f => f.IsEntryValid);

            // The event is raised only when the result changes, not on every field event.
            if (this.is_complete == is_complete)
            {
                return;
            }

            this.is_complete = is_complete;

            CompleteStateChanged?.Invoke(this, EventArgs.Empty);
        }

        //------------------------------------------------------------------------------

        public PrintForm GetTestReportForm()
        {
            // There is nothing to fill when the selected substance has no test-report form.
            if (TestReportForm is null)
            {
                return null;
            }

            foreach (PrintSection section in TestReportForm.Sections)
            {
                foreach (PrintField field in section.Fields)
                {
                    // Print fields are matched to input fields by Id. Print fields with no
                    // matching input keep their previous OutputValue.
                    IGenericField f = AllFields.FirstOrDefault(f => f.Id == field.Id);

                    if (f != null)
                    {
                        // The stored PrintForm is changed in place, so the returned instance is
                        // the same object that is kept here.
                        field.OutputValue = f.GetEntryValueAsString();
                    }
                }
            }

            return TestReportForm;
        }

        //------------------------------------------------------------------------------

        public string GetRelevantBatchNumber()
        {
            // Only the first descriptor flagged UseForFileName counts. It returns null when there
            // is no form or no flagged field.
            string id = Form?.Sections.SelectMany(s => s.Fields).FirstOrDefault(f => f.UseForFileName)?.Id;

            if (id is null)
            {
                return null;
            }

            // SingleOrDefault throws if two fields share this Id, and it returns null when no
            // field matches.
            return AllFields.SingleOrDefault(f => f.Id == id)?.GetEntryValueAsString();
        }

        public DateTime GetExpiryDate()
        {
            // Several fields may be flagged, and the earliest parsed date among them is returned.
            List<string> ids = Form?.Sections.SelectMany(s => s.Fields)
                .Where(f => f.UseForExpiryDate)
                .Select(f => f.Id)
                .ToList();

            // With no form or no flagged field, DateTime.MinValue means "no expiry date".
            if (ids is null || ids.Count == 0)
            {
                return DateTime.MinValue;
            }

            // Unparseable entries are skipped. If none parse, DateTime.MinValue is returned.
            return AllFields.Where(f => ids.Contains(f.Id))
                .Select(f => f.GetEntryValueAsString())
                .Where(d => DateTime.TryParse(d, out _))
                .Select(d => DateTime.Parse(d))
                .DefaultIfEmpty(DateTime.MinValue)
                .Min();
        }

        public string GetManufacturer()
        {
            List<string> ids = Form?.Sections.SelectMany(s => s.Fields)
                .Where(f => f.UseForManufacturer)
                .Select(f => f.Id)
                .ToList();

            if (ids is null || ids.Count == 0)
            {
                return string.Empty;
            }

            // Non-empty trimmed values are joined with "/": " A ", "" and "B" become "A/B".
            return string.Join("/", AllFields.Where(f => ids.Contains(f.Id))
                .Select(f => f.GetEntryValueAsString().Trim())
                .Where(m => !string.IsNullOrEmpty(m))
                .ToArray());
        }

        //------------------------------------------------------------------------------

        public bool IsComplete => is_complete;
        public bool IsActive { get; set; }

        //------------------------------------------------------------------------------
        // Development support: load test values into generic fields

        private void SetTestSpecimenValues(SubstancesCatalog substance_catalog)
        {
            // Test values are loaded only when test mode is on and the Report flag is set.
            if (!DevelopmentSupport.IsTestMode)
            {
                return;
            }

            if (!DevelopmentSupport.Mode.HasFlag(SoftwareDevelopment.DevelopmentMode.Report))
            {
                return;
            }

            if (substance_catalog is null || substance_catalog.ModelClass?.Id is null)
            {
                return;
            }

            // This looks up development report data by the selected model class's Id.
            SoftwareDevelopment.Spectra.IAnalysisId data = DevelopmentSupport.GetReportData(substance_catalog.ModelClass.Id);

            // Any other kind of data leaves the fields as they are.
            if (data is SoftwareDevelopment.GenericReportData d)
            {
                foreach (IGenericField f in AllFields)
                {
                    if (f is GenericDateField dateField)
                    {
                        // Each generic field type gets a value of its own type. Text fields get a
                        // string limited by their FieldLength.
                        dateField.Entry = d.GetDateTime();
                    }
                    else if (f is GenericDecimalField decField)
                    {
                        decField.Entry = d.GetDouble();
                    }
                    else if (f is GenericTextField textField)
                    {
                        textField.Entry = d.GetString(textField.FieldLength);
                    }
                }
            }
        }

        private SoftwareDevelopment.DevelopmentSupport DevelopmentSupport { get; set; }

        //------------------------------------------------------------------------------
    }
}
