// Part of the analysis servers' stand-in (see Program.cs): the quantifier module. Its PLSN
// applications are read by 002's PlsnModelStructure from data/quantifier/applications; each model
// has a calibration in models/<model id>.csv: "Offset;<value>", "StandardError;<value>", then one
// regression coefficient per wavelength, "<nm>;<coefficient>".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Obrinex.AnalysisModule.PlsStructure;
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.Spectroscopy;
using Obrinex.Spectroscopy.IO;

namespace AnalysisServer
{
    public class QuantifierModule : Module
    {
        public QuantifierModule(string data_dir)
            : base("Quantifier module", data_dir)
        {
            Structure = new PlsnModelStructure(Path.Combine(data_dir, "applications"));
            foreach (string file in Directory.GetFiles(Path.Combine(data_dir, "models"), "*.csv"))
            {
                var calibration = new Calibration();
                var x = new List<double>();
                var y = new List<double>();
                foreach (List<string> row in PlainCSV.Read(file).Values)
                {
                    if (row[0] == "Offset")
                    {
                        calibration.Offset = double.Parse(row[1], CultureInfo.InvariantCulture);
                    }
                    else if (row[0] == "StandardError")
                    {
                        calibration.StandardError = double.Parse(row[1], CultureInfo.InvariantCulture);
                    }
                    else if (double.TryParse(row[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double wavelength))
                    {
                        x.Add(wavelength);
                        y.Add(double.Parse(row[1], CultureInfo.InvariantCulture));
                    }
                }

                calibration.RegressionVector = new DataSet(x, y);
                calibrations[Path.GetFileNameWithoutExtension(file)] = calibration;
            }
        }

        public PlsnModelStructure Structure { get; }

        protected override void HandleAnalysis(string method, BinaryReader reader, BinaryWriter writer)
        {
            switch (method)
            {
                case "LoadModelData":
                    writer.Write(Structure.Applications.Count);
                    foreach (PlsnApplicationLoader application in Structure.Applications)
                    {
                        WriteXml(writer, application.Description);
                    }
                    break;
                case "UpdateAuthentificationSet":
                    string application_id = ReadText(reader);
                    ReadText(reader);
                    selected_application = Structure.Applications.FirstOrDefault(a => a.Description.ApplicationId == application_id)?.Description;
                    break;
                case "Quantify":
                    WriteXml(writer, Quantify(ReadSpectrum(reader)));
                    break;
                case "GetValidationDocument":
                    WriteBlock(writer, File.ReadAllBytes(GetApplication(ReadText(reader)).ValidationFilePath));
                    break;
                case "GetAdditionalTestDocument":
                    WriteBlock(writer, File.ReadAllBytes(GetApplication(ReadText(reader)).AdditionalTestFilePath));
                    break;
                default:
                    throw new Exception("Unknown request " + method);
            }
        }

        /// <summary>
        /// Each model's content of the application of the authentication set: offset plus the
        /// regression vector times the absorbance at its wavelengths.
        /// </summary>
        public PlsnResultSet Quantify(Spectrum spectrum)
        {
            PlsnApplication application = selected_application ?? throw new Exception("No application is selected for the quantification.");
            var result = new PlsnResultSet
            {
                Identifier = spectrum.Id ?? string.Empty,
                Date = DateTime.Now,
                Absorbance = spectrum.Absorbance,
                AnalysisMethodeVersion = ServerInfo.Version.ModuleVersion
            };
            foreach (PlsnModelData model in application.ModelData)
            {
                Calibration calibration = calibrations[model.Id];
                DataSet vector = calibration.RegressionVector;
                double content = calibration.Offset + vector.X.Select((x, i) => vector.Y[i] * Interpolate(spectrum.Absorbance, x)).Sum();
                result.SingleResults.Add(new PlsnSingleResult
                {
                    ModelId = model.Id,
                    ModelName = model.Name,
                    ContentInPercent = content,
                    StandardError = calibration.StandardError
                });
            }

            Log("Quantify for {0}: {1}", application.ApplicationId, string.Join(", ", result.SingleResults.Select(r => r.ModelName + " " + r.ContentInPercent.ToString("f2", CultureInfo.InvariantCulture))));
            return result;
        }

        private PlsnApplicationLoader GetApplication(string application_id)
        {
            return Structure.Applications.FirstOrDefault(a => a.Description.ApplicationId == application_id)
                ?? throw new Exception("Unknown application " + application_id);
        }

        private class Calibration
        {
            public double Offset { get; set; }

            public double StandardError { get; set; }

            public DataSet RegressionVector { get; set; }
        }

        private readonly Dictionary<string, Calibration> calibrations = new Dictionary<string, Calibration>();
        private PlsnApplication selected_application;
    }
}
