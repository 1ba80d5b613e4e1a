// Part of the analysis servers' stand-in (see Program.cs): the ident module. Its model class
// (data/ident/model_class.xml) has one reference spectrum per substance (references/<id>.csv) and
// a lowest rating that still identifies it (min_ratings.csv). Beside it, the module lists the
// substances it cannot measure (not_measurable.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Identification.Result;
using Obrinex.Common.IO;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;

namespace AnalysisServer
{
    public class IdentModule : Module
    {
        public IdentModule(string data_dir)
            : base("Ident module", data_dir)
        {
            ModelClass = DataSerializer.Read<IdentModelClass>(Path.Combine(data_dir, "model_class.xml"));
            ModelClass.InitResolver();
            not_measurable = DataSerializer.Read<IdentModelClass>(Path.Combine(data_dir, "not_measurable.xml"));
            foreach (IdentSubstance substance in ModelClass.GetAllSubstances())
            {
                references[substance.Id] = CSV.Read(Path.Combine(data_dir, "references", substance.Id + ".csv")).Absorbance;
            }

            foreach (List<string> row in PlainCSV.Read(Path.Combine(data_dir, "min_ratings.csv")).Values.Skip(1))
            {
                min_ratings[row[0]] = double.Parse(row[1], CultureInfo.InvariantCulture);
            }
        }

        public IdentModelClass ModelClass { get; }

        protected override void HandleAnalysis(string method, BinaryReader reader, BinaryWriter writer)
        {
            switch (method)
            {
                case "LoadModelData":
                    writer.Write(2);
                    WriteText(writer, AccessDatabaseType.FactoryDatabase.ToString());
                    WriteXml(writer, ModelClass);
                    WriteText(writer, AccessDatabaseType.NotMeasurableModelServer.ToString());
                    WriteXml(writer, not_measurable);
                    break;
                case "UpdateAuthentificationSet":
                    string model_class_id = ReadText(reader);
                    string substance_id = ReadText(reader);
                    selected_substance = model_class_id == ModelClass.Id ? ModelClass.GetSubstanceBySubstanceId(substance_id) : null;
                    break;
                case "Classify":
                    ApoIdentResultSet result = Classify(ReadSpectrum(reader));
                    LastResult = result;
                    WriteXml(writer, result);
                    break;
                case "GetValidationDocument":
                    CheckModelClass(ReadText(reader));
                    WriteBlock(writer, File.ReadAllBytes(Path.Combine(DataDir, "validation.pdf")));
                    break;
                case "GetAdditionalTestDocument":
                    string id = ReadText(reader);
                    if (id != null)
                    {
                        CheckModelClass(id);
                    }

                    WriteBlock(writer, File.ReadAllBytes(Path.Combine(DataDir, "additional_tests.pdf")));
                    break;
                case "GetIdentUpdateChanges":
                    WriteBlock(writer, null);
                    break;
                default:
                    throw new Exception("Unknown request " + method);
            }
        }

        /// <summary>
        /// Ranks the reference spectra by their correlation with the spectrum (then by distance)
        /// and rates the substance of the authentication set by its correlation.
        /// </summary>
        public ApoIdentResultSet Classify(Spectrum spectrum)
        {
            IdentSubstance substance = selected_substance ?? throw new Exception("No substance is selected for the identification.");
            var matches = ModelClass.GetAllSubstances()
                .Select(reference => (reference, comparison: Compare(spectrum.Absorbance, references[reference.Id])))
                .OrderByDescending(m => m.comparison.correlation)
                .ThenBy(m => m.comparison.distance)
                .ToList();
            var best = matches[0];
            double rating = Math.Max(0, matches.First(m => m.reference == substance).comparison.correlation);

            var result = new ApoIdentResultSet
            {
                ClassificationMatch = best.reference.Classification == substance.Classification,
                Rating = rating,
                MinRating = min_ratings[substance.Id],
                MatchId = best.reference.Id,
                MatchRating = Math.Max(0, best.comparison.correlation),
                SpectrumBackProjection = best.comparison.sample,
                MatchBackProjection = best.comparison.match,
                IdentifierName = ModelClass.Name,
                Date = DateTime.Now,
                AnalysisMethodVersion = ServerInfo.Version.ModuleVersion
            };
            foreach (var (reference, comparison) in matches)
            {
                result.PcaMatches.Add(new NormalizedPcaMatch
                {
                    EvaluationClassificationName = reference.Classification.Name,
                    ClassificationName = reference.Classification.Name,
                    SampleId = reference.Id,
                    Significance = Math.Max(0, comparison.correlation),
                    Correlation = comparison.correlation,
                    Confidence = Math.Max(0, 1 - comparison.distance / comparison.spread),
                    Distance = comparison.distance
                });
            }

            Log("Classify for {0}: best match {1}, rating {2:f4}", substance.Id, result.MatchId, result.Rating);
            return result;
        }

        /// <summary>
        /// Sample and reference on the sample's wavelengths where both have data: their
        /// correlation, the root mean square of their difference and the sample's standard
        /// deviation.
        /// </summary>
        private static (double correlation, double distance, double spread, DataSet sample, DataSet match) Compare(DataSet sample, DataSet reference)
        {
            double low = Math.Max(sample.XMin(), reference.XMin());
            double high = Math.Min(sample.XMax(), reference.XMax());
            double[] x = sample.X.Where(v => v >= low && v <= high).ToArray();
            double[] s = x.Select(v => Interpolate(sample, v)).ToArray();
            double[] r = x.Select(v => Interpolate(reference, v)).ToArray();

            double s_mean = s.DefaultIfEmpty().Average();
            double r_mean = r.DefaultIfEmpty().Average();
            double covariance = s.Zip(r, (a, b) => (a - s_mean) * (b - r_mean)).Sum();
            double s_variance = s.Sum(a => (a - s_mean) * (a - s_mean));
            double r_variance = r.Sum(b => (b - r_mean) * (b - r_mean));
            double correlation = s_variance > 0 && r_variance > 0 ? covariance / Math.Sqrt(s_variance * r_variance) : 0;
            double distance = Math.Sqrt(s.Zip(r, (a, b) => (a - b) * (a - b)).DefaultIfEmpty().Average());
            double spread = Math.Sqrt(s_variance / Math.Max(1, s.Length));

            return (correlation, distance, spread, new DataSet(x, s) { Label = "Sample" }, new DataSet(x, r) { Label = reference.Id });
        }

        private void CheckModelClass(string model_class_id)
        {
            if (model_class_id != ModelClass.Id)
            {
                throw new Exception("Unknown model class " + model_class_id);
            }
        }

        private readonly Dictionary<string, DataSet> references = new Dictionary<string, DataSet>();
        private readonly Dictionary<string, double> min_ratings = new Dictionary<string, double>();
        private readonly IdentModelClass not_measurable;
        private IdentSubstance selected_substance;
    }
}
