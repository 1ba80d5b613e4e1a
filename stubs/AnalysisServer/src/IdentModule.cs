// Part of the analysis servers' stand-in (see Program.cs): the ident module. Its model classes
// (data/ident/model_class.xml, and each folder beside it with a model_class.xml) have one reference
// spectrum per substance (references/<id>.csv) and a lowest rating that still identifies it
// (min_ratings.csv). A library class (excipients/) also has the single classifiers of its library
// match (classifiers.csv). Beside them, the module lists the substances it cannot measure
// (not_measurable.xml).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Identification.Result;
using Obrinex.AnalysisModule.NeighborResults;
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
            model_classes.Add(new ReferenceClass(data_dir));
            foreach (string dir in Directory.GetDirectories(data_dir).Where(d => File.Exists(Path.Combine(d, "model_class.xml"))).Order())
            {
                model_classes.Add(new ReferenceClass(dir));
            }

            not_measurable = DataSerializer.Read<IdentModelClass>(Path.Combine(data_dir, "not_measurable.xml"));
        }

        protected override void HandleAnalysis(string method, BinaryReader reader, BinaryWriter writer)
        {
            switch (method)
            {
                case "LoadModelData":
                    writer.Write(model_classes.Count + 1);
                    foreach (ReferenceClass model_class in model_classes)
                    {
                        WriteText(writer, AccessDatabaseType.FactoryDatabase.ToString());
                        WriteXml(writer, model_class.ModelClass);
                    }

                    WriteText(writer, AccessDatabaseType.NotMeasurableModelServer.ToString());
                    WriteXml(writer, not_measurable);
                    break;
                case "UpdateAuthentificationSet":
                    string model_class_id = ReadText(reader);
                    string substance_id = ReadText(reader);
                    selected_class = model_classes.FirstOrDefault(c => c.ModelClass.Id == model_class_id);
                    selected_substance = selected_class?.ModelClass.GetSubstanceBySubstanceId(substance_id);
                    break;
                case "Classify":
                    WriteXml(writer, Classify(ReadSpectrum(reader)));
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
        /// Ranks the reference spectra of the selected model class by their correlation with the
        /// spectrum (then by distance) and rates the substance of the authentication set by its
        /// correlation. A library class adds its library match, which identifies only where each
        /// single classifier of its first hit is positive.
        /// </summary>
        public ApoIdentResultSet Classify(Spectrum spectrum)
        {
            IdentSubstance substance = selected_substance ?? throw new Exception("No substance is selected for the identification.");
            ReferenceClass data = selected_class;
            var matches = data.ModelClass.GetAllSubstances()
                .Select(reference => (reference, comparison: Compare(spectrum.Absorbance, data.References[reference.Id])))
                .OrderByDescending(m => m.comparison.correlation)
                .ThenBy(m => m.comparison.distance)
                .ToList();
            var best = matches[0];
            double rating = Math.Max(0, matches.First(m => m.reference == substance).comparison.correlation);

            var result = new ApoIdentResultSet
            {
                ClassificationMatch = best.reference.Classification == substance.Classification,
                Rating = rating,
                MinRating = data.MinRatings[substance.Id],
                MatchId = best.reference.Id,
                MatchRating = Math.Max(0, best.comparison.correlation),
                SpectrumBackProjection = best.comparison.sample,
                MatchBackProjection = best.comparison.match,
                IdentifierName = data.ModelClass.Name,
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

            if (data.Classifiers.Count > 0)
            {
                result.RnnResult = new NeighborResultList();
                result.RnnResult.AddRange(matches.Select(m => LibraryHit(data, m.reference, spectrum.Absorbance)));
                result.ClassificationMatch &= result.RnnResult[0].SingleResults.All(r => r.ResultType == NeighborResultType.Positive);
                Log("Library match for {0}: first hit {1}, {2}", substance.Id, result.RnnResult[0].ResponseId,
                    string.Join(", ", result.RnnResult[0].SingleResults.Select(r => r.Name + " " + r.ResultType)));
            }

            Log("Classify for {0}: best match {1}, rating {2:f4}", substance.Id, result.MatchId, result.Rating);
            return result;
        }

        /// <summary>
        /// A hit of the library match: each single classifier of the hit's classification places
        /// the sample between the other classification's reference (0) and the hit's (1); up to
        /// its lower bound it is negative, from its upper bound positive, between them neutral.
        /// </summary>
        private static NeighborResultUnit LibraryHit(ReferenceClass data, IdentSubstance hit, DataSet sample)
        {
            var unit = new NeighborResultUnit { EvaluationIMClassificationName = hit.Classification.Name, ResponseId = hit.Id };
            foreach (var (_, other, lower, upper) in data.Classifiers.Where(c => c.classification == hit.Classification.Id))
            {
                IdentClassification other_classification = data.ModelClass.Classifications.First(c => c.Id == other);
                double position = Position(sample, data.References[hit.Id], data.References[other_classification.Substances[0].Id]);
                unit.SingleResults.Add(new NeighborClassifierResultUnit
                {
                    Name = other_classification.Name,
                    ClassificationName = hit.Classification.Name,
                    ResultType = position >= upper ? NeighborResultType.Positive : position <= lower ? NeighborResultType.Negative : NeighborResultType.Neutral
                });
            }

            return unit;
        }

        /// <summary>
        /// Where the sample lies on the line from the other reference (0) to the hit's reference
        /// (1), on the sample's wavelengths: the projection of sample minus other onto hit minus
        /// other.
        /// </summary>
        private static double Position(DataSet sample, DataSet hit, DataSet other)
        {
            double projection = 0;
            double length = 0;
            for (int i = 0; i < sample.Count; i++)
            {
                double base_value = Interpolate(other, sample.X[i]);
                double direction = Interpolate(hit, sample.X[i]) - base_value;
                projection += (sample.Y[i] - base_value) * direction;
                length += direction * direction;
            }

            return length > 0 ? projection / length : 0;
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
            if (!model_classes.Any(c => c.ModelClass.Id == model_class_id))
            {
                throw new Exception("Unknown model class " + model_class_id);
            }
        }

        /// <summary>
        /// A model class with its reference spectra, lowest ratings and the single classifiers of
        /// its library match (none for a class without classifiers.csv).
        /// </summary>
        private class ReferenceClass
        {
            public ReferenceClass(string dir)
            {
                ModelClass = DataSerializer.Read<IdentModelClass>(Path.Combine(dir, "model_class.xml"));
                ModelClass.InitResolver();
                foreach (IdentSubstance substance in ModelClass.GetAllSubstances())
                {
                    References[substance.Id] = CSV.Read(Path.Combine(dir, "references", substance.Id + ".csv")).Absorbance;
                }

                foreach (List<string> row in PlainCSV.Read(Path.Combine(dir, "min_ratings.csv")).Values.Skip(1))
                {
                    MinRatings[row[0]] = double.Parse(row[1], CultureInfo.InvariantCulture);
                }

                string classifiers = Path.Combine(dir, "classifiers.csv");
                foreach (List<string> row in File.Exists(classifiers) ? PlainCSV.Read(classifiers).Values.Skip(1) : Enumerable.Empty<List<string>>())
                {
                    Classifiers.Add((row[0], row[1], double.Parse(row[2], CultureInfo.InvariantCulture), double.Parse(row[3], CultureInfo.InvariantCulture)));
                }
            }

            public IdentModelClass ModelClass { get; }

            public Dictionary<string, DataSet> References { get; } = new Dictionary<string, DataSet>();

            public Dictionary<string, double> MinRatings { get; } = new Dictionary<string, double>();

            /// <summary>
            /// Classification id, the other classification's id, lower and upper bound.
            /// </summary>
            public List<(string classification, string other, double lower, double upper)> Classifiers { get; } = new List<(string, string, double, double)>();
        }

        private readonly List<ReferenceClass> model_classes = new List<ReferenceClass>();
        private readonly IdentModelClass not_measurable;
        private ReferenceClass selected_class;
        private IdentSubstance selected_substance;
    }
}
