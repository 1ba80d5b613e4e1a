/*
 * Turns a ReportInfo into the values a label printout needs. The constructor takes one of two
 * paths. For a generic label print, it takes a PrintForm and writes report data into that form's
 * fields, matching them by id. Otherwise it fills a fixed set of string properties, formatting
 * dates, the correction factor, the BAK marking text and the identification result along the way.
 * Properties belonging to the path not taken keep their default values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.ApoIdentCore.Reporting.ReportData;
using Obrinex.Common.I18n;
using Obrinex.Common.IO;
using Obrinex.GuiExtensions.GuiDescrptions;

namespace Obrinex.ApoIdentCore.Reporting.LabelPrint
{
    public class LabelInfo
    {
        public LabelInfo(ReportInfo info)
        {
            if (info.HasGenericLabelPrint)
            {
                SetGenericProperties(info);
            }
            else
            {
                SetIdenfificationProperties(info);
            }
        }

        /// <summary>
        /// Most values are copied from info as they are, while the rest go through the helpers
        /// below. Date and ExpiryDate use the "d" short date format string of the current culture.
        /// </summary>
        private void SetIdenfificationProperties(ReportInfo info)
        {
            this.Substance = this.GetSubstanceName(info);
            this.Batch = info.Batch;
            this.Distributor = info.Distributor;
            this.Producer = this.GetProducer(info);
            this.UseBakMarking = info.BAKMarkingActivated;
            this.BAKMarking = this.GetBakMarkingState(info);
            this.CasNumber = info.CasNumber;
            this.ReferenceQuantity = info.ReferenceQuantity;
            this.CorrectionFactor = this.GetWeighingCorrectionFactor(info);
            this.TestId = info.TestId;
            this.Date = info.Date.ToString("d");
            this.Identified = this.GetIdentificationResult(info);
            this.ExpiryDate = info.MinExpiryDate.ToString("d");
            this.Comment = info.Comment;
            this.Address = this.GetAddress(info);
            this.PrintName = this.GetPrintName(info);
            this.THCContent = this.GetTHCContent(info);
            this.CBDContent = this.GetCBDContent(info);
            this.Variety = info.Variety;
            this.CannabisResultIsTrustable = info.CannabisResultIsTrustable;
        }

        /// <summary>
        /// Tries four names in a fixed order and returns the first one that is not null or empty.
        /// For example, an empty SelectedName and a DefaultName of "X" give "X". If all four are
        /// null or empty, the method throws, which stops the LabelInfo from being constructed.
        /// </summary>
        private string GetSubstanceName(ReportInfo info)
        {
            if (!string.IsNullOrEmpty(info.SelectedName))
                return info.SelectedName;
            if (!string.IsNullOrEmpty(info.DefaultName))
                return info.DefaultName;
            if (!string.IsNullOrEmpty(info.LatinName))
                return info.LatinName;
            if (!string.IsNullOrEmpty(info.SubstanceTradeName))
                return info.SubstanceTradeName;
            throw new Exception(Unix.Catalog.GetString("Could not determine substance name."));
        }

        /// <summary>
        /// Falls back to Distributor when no producer is given. Distributor itself may also be null
        /// or empty.
        /// </summary>
        private string GetProducer(ReportInfo info)
        {
            if (!string.IsNullOrEmpty(info.Producer))
                return info.Producer;

            return info.Distributor;
        }

        /// <summary>
        /// NONCONFORMANT wins over every other flag: if it is set, only its text is returned.
        /// Otherwise the texts of up to three flags are joined with ", " in a fixed order: import
        /// age, user age, irregularity. For example, ACCEPTABLE_AGE_USER together with IRREGULARITY
        /// gives the user-age text, then ", ", then the irregularity text. With none of these flags
        /// set, the result is an empty string.
        /// </summary>
        private string GetBakMarkingState(ReportInfo info)
        {
            if (info.BAKMarking.HasFlag(BAKMarkingState.NONCONFORMANT))
            {
                return BAKMarkingState.NONCONFORMANT.xGetI18nString();
            }
            else
            {
                string state = string.Empty;
                if (info.BAKMarking.HasFlag(BAKMarkingState.ACCEPTABLE_AGE_BY_IMPORT))
                {
                    state += BAKMarkingState.ACCEPTABLE_AGE_BY_IMPORT.xGetI18nString();
                }

                if (info.BAKMarking.HasFlag(BAKMarkingState.ACCEPTABLE_AGE_USER))
                {
                    if (!string.IsNullOrEmpty(state))
                    {
                        state += ", ";
                    }

                    state += BAKMarkingState.ACCEPTABLE_AGE_USER.xGetI18nString();
                }

                if (info.BAKMarking.HasFlag(BAKMarkingState.IRREGULARITY))
                {
                    if (!string.IsNullOrEmpty(state))
                    {
                        state += ", ";
                    }

                    state += BAKMarkingState.IRREGULARITY.xGetI18nString();
                }

                return state;
            }
        }

        /// <summary>
        /// Only values in the range (0, 10] are printed, formatted with three decimals. For
        /// example, "1.5" becomes "1.500" in a culture that uses '.' as its decimal separator,
        /// while "12" or "0" give an empty string. The text is parsed with the current culture. A
        /// null or unparseable value throws inside the try block and also gives an empty string.
        /// </summary>
        private string GetWeighingCorrectionFactor(ReportInfo info)
        {
            try
            {
                double correctionFactor = double.Parse(info.CorrectionFactor);
                if (correctionFactor > 10 || correctionFactor <= 0)
                    return string.Empty;

                return correctionFactor.ToString("f3");
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// For a quantification, the answer follows CannabisResultIsTrustable. For any other
        /// analysis type, the rules depend on the report's version, which is parsed as a Version;
        /// text that cannot be parsed counts as 0.0. Note that "3" alone does not parse, because
        /// Version needs at least two parts. From 3.0 on, a customer result takes precedence
        /// whenever one is present. Without a customer result, an Identified classification answers
        /// from IsMatch, and every other classification returns "Yes / No".
        /// </summary>
        private string GetIdentificationResult(ReportInfo info)
        {
            if (info.AnalysisType == AnalysisType.Quantification)
            {
                if (info.CannabisResultIsTrustable)
                    return Unix.Catalog.GetString("Yes");
                else
                    return Unix.Catalog.GetString("No");
            }
            else
            {
                // This value is only read in the branch for versions below 3.0.
                bool match = info.CustomerResult;

                Version reportInfoVersion = null;
                try
                {
                    reportInfoVersion = new Version(info.ReportInfoVersion);
                }
                catch (Exception)
                {
                    reportInfoVersion = new Version(0, 0);
                }

                if (reportInfoVersion >= new Version(3, 0))
                {
                    if (info.ClassificationType == ClassificationType.Identified)
                    {
                        if (info.HasCustomerResult)
                        {
                            if (info.CustomerResult)
                                return Unix.Catalog.GetString("Yes");
                            else
                                return Unix.Catalog.GetString("No");
                        }
                        else
                        {
                            if (info.IsMatch)
                                return Unix.Catalog.GetString("Yes");
                            else
                                return Unix.Catalog.GetString("No");
                        }
                    }
                    else
                    {
                        if (info.HasCustomerResult)
                        {
                            if (info.CustomerResult)
                                return Unix.Catalog.GetString("Yes");
                            else
                                return Unix.Catalog.GetString("No");
                        }
                        else
                        {
                            return Unix.Catalog.GetString("Yes / No");
                        }
                    }
                }
                else
                {
                    // Below version 3.0, CustomerResult is used as it is, whether or not
                    // HasCustomerResult is set.
                    if (match)
                        return Unix.Catalog.GetString("Yes");
                    else
                        return Unix.Catalog.GetString("No");
                }
            }
        }

        /// <summary>
        /// Parts are joined without checking whether they are empty, so a missing street gives
        /// "Company, , Town".
        /// </summary>
        private string GetAddress(ReportInfo info)
        {
            return string.Format("{0}, {1}, {2}", info.Company, info.Street, info.Town);
        }

        /// <summary>
        /// The print name is the PDF file's name without its folder and extension; for example,
        /// "reports/r1.pdf" gives "r1". Without a PDF file name, the fixed text is used instead.
        /// </summary>
        private string GetPrintName(ReportInfo info)
        {
            string name = "label test print";
            if (!string.IsNullOrEmpty(info.PdfFileFullName))
            {
                name = Path.GetFileNameWithoutExtension(info.PdfFileFullName);
            }

            return name;
        }

        /// <summary>
        /// Appends "%" to the input exactly as typed, without checking that it is a number. Empty
        /// input gives an empty string rather than a lone "%".
        /// </summary>
        private string GetTHCContent(ReportInfo info)
        {
            string thcContent = string.Empty;
            if (!string.IsNullOrEmpty(info.THCInput))
            {
                thcContent = info.THCInput + "%";
            }

            return thcContent;
        }

        /// <summary>
        /// Works the same way as GetTHCContent, but for the CBD input.
        /// </summary>
        private string GetCBDContent(ReportInfo info)
        {
            string thcContent = string.Empty;
            if (!string.IsNullOrEmpty(info.CBDInput))
            {
                thcContent = info.CBDInput + "%";
            }

            return thcContent;
        }

        public string Substance
        {
            get; private set;
        }

        public string Batch
        {
            get; private set;
        }

        public string Distributor
        {
            get; private set;
        }

        public string Producer
        {
            get; private set;
        }

        public string BAKMarking
        {
            get; private set;
        }

        public bool UseBakMarking
        {
            get; private set;
        }

        public string CasNumber
        {
            get; private set;
        }

        public string ReferenceQuantity
        {
            get; private set;
        }

        public string CorrectionFactor
        {
            get; private set;
        }

        public string TestId
        {
            get; private set;
        }

        public string Date
        {
            get; private set;
        }

        public string Identified
        {
            get; private set;
        }

        public string ExpiryDate
        {
            get; private set;
        }

        public string Comment
        {
            get; private set;
        }

        public string Address
        {
            get; private set;
        }

        public string THCContent
        {
            get; private set;
        }

        public string CBDContent
        {
            get; private set;
        }

        public string Variety
        {
            get; private set;
        }

        /// <summary>
        /// Unlike the other properties, this one can be changed from outside after construction.
        /// </summary>
        public bool CannabisResultIsTrustable
        {
            get; set;
        }

        public string PrintName
        {
            get; private set;
        }

        /// <summary>
        /// Holds the form's fields from every section, plus the title, so they can be searched by
        /// id. It is only built when the form comes from info.LabelPrintForm; when the form is read
        /// from a file, it stays null.
        /// </summary>
        private List<PrintField> AllFields
        {
            get; set;
        }


        /// <summary>
        /// Only set on the generic path; on the identification path it stays null.
        /// </summary>
        public PrintForm Form
        {
            get; private set;
        }

        private void SetGenericProperties(ReportInfo info)
        {
            if (info.LabelPrintForm == null)
            {
                // A form read from file (an archived report's label) was filled when the report
                // was made, so it is printed as stored and AllFields stays null.
                this.Form = DataSerializer.Read<PrintForm>(info.LabelPrintFileFullName);
                return;
            }

            this.Form = info.LabelPrintForm;

            // Flattening all sections here is what lets GetPrintField find a field by id anywhere
            // in the form.
            this.AllFields = this.Form.Sections.SelectMany(s => s.Fields).ToList();

            if (this.Form.HasTitle)
            {
                // Adding the title to the list means it can also be filled by id like any other
                // field.
                this.AllFields.Add(this.Form.Title);
            }

            // Every step below searches AllFields, so they must run after the list above is built.
            // When two steps target the same id, the later step overwrites the earlier one. For
            // example, a specimen field with the id "comment" would replace the comment set just
            // before it, and results are written last.
            this.SetGenericAddress(info);
            this.SetGenericTestDate(info);
            this.SetGenericComment(info);
            this.SetGenericTestId(info);
            this.SetGenericSelectedSubstanceName(info);
            this.SetGenericSpecimenInfo(info);
            this.SetResult(info);
        }

        private void SetGenericAddress(ReportInfo info)
        {
            // Each of these setters fills a single field with a fixed id, and does nothing if the
            // form has no field with that id.
            PrintField userAddress = this.GetPrintField("address");
            if (userAddress == null)
                return;

            userAddress.OutputValue = string.Format("{0}, {1}, {2}", info.Company, info.Street, info.Town);
        }

        private void SetGenericTestDate(ReportInfo info)
        {
            PrintField testDate = this.GetPrintField("test_date");
            if (testDate == null)
                return;

            testDate.OutputValue = info.Date.ToString("d");
        }

        private void SetGenericComment(ReportInfo info)
        {
            PrintField comment = this.GetPrintField("comment");
            if (comment == null)
                return;

            comment.OutputValue = info.Comment;
        }

        private void SetGenericTestId(ReportInfo info)
        {
            PrintField testId = this.GetPrintField("test_id");
            if (testId == null)
                return;

            testId.OutputValue = info.TestId;
        }


        private void SetGenericSelectedSubstanceName(ReportInfo info)
        {
            PrintField selectedSubstance = this.GetPrintField("selected_substance");
            if (selectedSubstance == null)
                return;

            selectedSubstance.OutputValue = info.SelectedName;
        }

        private void SetGenericSpecimenInfo(ReportInfo info)
        {
            // Copies each specimen field's OutputValue into the label field with the same id.
            // Specimen fields that have no match on the label are skipped.
            PrintForm specimenInfoForm = info.SpecimenReportForm;

            foreach (PrintField f in specimenInfoForm.Sections.SelectMany(s => s.Fields))
            {
                PrintField printField = this.GetPrintField(f.Id);
                if (printField != null)
                {
                    printField.OutputValue = f.OutputValue;
                }
            }
        }

        private void SetResult(ReportInfo info)
        {
            // The label field is matched by the model data's id and receives the result's
            // DisplayResult text.
            foreach (PlsnReportResult result in info.QuantificationResult.ReportResults)
            {
                PrintField printField = this.GetPrintField(result.PlsnModelData.Id);
                if (printField != null)
                {
                    printField.OutputValue = result.DisplayResult;
                }
            }
        }

        /// <summary>
        /// Returns null when no field has the given id. It throws InvalidOperationException if two
        /// fields share an id, for example a title with the same id as a section field. It can only
        /// be called once AllFields has been built.
        /// </summary>
        private PrintField GetPrintField(string field_id)
        {
            return this.AllFields.SingleOrDefault(f => f.Id == field_id);
        }
    }
}
