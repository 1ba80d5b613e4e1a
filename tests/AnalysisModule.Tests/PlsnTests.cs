/*
 * Checks the PLSN analysis structure. Application descriptions and a global info file are written
 * as XML into a temporary folder for each test. They are then loaded through PlsnModelStructure or
 * PlsnApplicationLoader, checked for consistency and used to classify predicted contents.
 * Application builds a description with two models and two classifiers, and the classification
 * cases are traced against its limits. Result builds the matching predictions by model id. The
 * report and Sep tests cover how a content and its standard error are formatted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Obrinex.AnalysisModule.PlsnStructure;
using Obrinex.AnalysisModule.PlsStructure;
using static Obrinex.AnalysisModule.PlsnStructure.PlsnDetectionCriterion.ComparisonOperator;

namespace AnalysisModule.Tests
{
    public class PlsnTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own temporary root,
        /// and Dispose deletes it with everything written under it.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("plsn_").FullName;

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Packs a criterion for one model: the content must pass the lower limit under lower_op
        /// and the upper limit under upper_op, both given in percent.
        /// </summary>
        private static PlsnDetectionCriterion Criterion(string model_id, double lower, PlsnDetectionCriterion.ComparisonOperator lower_op, double upper, PlsnDetectionCriterion.ComparisonOperator upper_op)
        {
            return new PlsnDetectionCriterion { ModelId = model_id, LowerLimitInPercent = lower, LowerLimitComparisonOperator = lower_op, UpperLimitInPercent = upper, UpperLimitComparisonOperator = upper_op };
        }

        /// <summary>
        /// THC type: THC >= 5 and < 100, CBD >= 0 and < 1; CBD type: THC >= 0 and < 1, CBD >= 5
        /// and <= 100.
        /// </summary>
        private static PlsnApplication Application(string id = "PLSA_001", string name = "Cannabis")
        {
            var application = new PlsnApplication
            {
                ApplicationId = id,
                ApplicationName = name,
                ModelData = { new PlsnModelData { Id = "PLSM_001", Name = "THC", Label = "THC" }, new PlsnModelData { Id = "PLSM_002", Name = "CBD", Label = "CBD" } },
                Classifiers =
                {
                    new PlsnClassifier { Id = "PLSC_001", Name = "THC type", DetectionCriteria = { Criterion("PLSM_001", 5, GreaterThanOrEqual, 100, LessThan), Criterion("PLSM_002", 0, GreaterThanOrEqual, 1, LessThan) } },
                    new PlsnClassifier { Id = "PLSC_002", Name = "CBD type", DetectionCriteria = { Criterion("PLSM_001", 0, GreaterThanOrEqual, 1, LessThan), Criterion("PLSM_002", 5, GreaterThanOrEqual, 100, LessThanOrEqual) } },
                },
                Sep = new PlsnSep { NumberOfSigma = 2, OutputFormat = "0.0" },
            };
            // Classification falls back to this classifier when no other one matches, and its name
            // is what the no-result assertions below read.
            application.NoResultClassifier.Id = PlsnClassifier.NO_RESULT_CLASSIFIER_ID;
            application.NoResultClassifier.Name = "Not defined";
            return application;
        }

        /// <summary>
        /// Builds one prediction per model, keyed by the same model ids as the criteria, so
        /// Result(12.0, 0.3) means 12 % for PLSM_001 and 0.3 % for PLSM_002.
        /// </summary>
        private static PlsnResultSet Result(double thc, double cbd)
        {
            return new PlsnResultSet
            {
                SingleResults =
                {
                    new PlsnSingleResult { ModelId = "PLSM_001", ContentInPercent = thc },
                    new PlsnSingleResult { ModelId = "PLSM_002", ContentInPercent = cbd },
                }
            };
        }

        /// <summary>
        /// Writes the description under the file name the loaders read and returns the folder,
        /// which the loader test opens directly.
        /// </summary>
        private string MakeApplicationDir(PlsnApplication application, string dir_name)
        {
            var dir = Path.Combine(root, dir_name);
            Directory.CreateDirectory(dir);
            PlsnApplication.Write(application, Path.Combine(dir, "application_description.xml"));
            return dir;
        }

        private void MakeGlobalInfo()
        {
            // The structure reads its release information from this file at the root, beside the
            // application folders.
            PlsnMetaData.Write(new PlsnMetaData { ReleaseId = "R-7", Guid = Guid.NewGuid(), CreationDate = new DateTime(2024, 1, 2) }, Path.Combine(root, "global_application_info.xml"));
        }

        [Fact]
        public void StructureLoadsAnApplicationFolderAndClassifiesItsPrediction()
        {
            MakeApplicationDir(Application(), "cannabis_application");
            // This folder has no description file, and the structure is expected not to count it
            // as an application.
            Directory.CreateDirectory(Path.Combine(root, "not_an_app"));
            MakeGlobalInfo();

            var structure = new PlsnModelStructure(root);

            Assert.Equal("R-7", structure.ApplicationInfo.ReleaseId);
            var loader = Assert.Single(structure.Applications);
            Assert.Same(loader, structure.GetApplicationBy("Cannabis"));
            Assert.Null(structure.GetApplicationBy("Other"));
            Assert.Null(loader.ValidationFilePath);
            var application = loader.Description;
            Assert.Equal("PLSA_001", application.ApplicationId);
            // 12.0 lies in [5, 100) and 0.3 in [0, 1), so THC type matches; 0.2 and 8.0 fit only
            // the limits of CBD type.
            Assert.Equal("THC type", application.Classify(Result(12.0, 0.3)).Name);
            Assert.Equal("CBD type", application.Classify(Result(0.2, 8.0)).Name);
            // 3.0 is below THC type's lower limit of 5 and not below CBD type's upper limit of 1
            // for PLSM_001, so neither classifier matches and the no-result classifier is
            // returned.
            var none = application.Classify(Result(3.0, 3.0));
            Assert.True(none.IsNoResult);
            Assert.Equal("Not defined", none.Name);
        }

        [Fact]
        public void StructureWithoutApplicationFolderThrows()
        {
            MakeGlobalInfo();

            // Only the global info file exists, so construction is expected to fail because there
            // is no application folder.
            var e = Assert.Throws<Exception>(() => new PlsnModelStructure(root));
            Assert.Contains("Could not find any application", e.Message);
        }

        [Fact]
        public void FlaggedValidationDocumentMustExist()
        {
            // The slash in the name is expected to become an underscore in the validation file
            // name, as the path built below shows.
            var application = Application(name: "Can/nabis");
            application.HasValidationDocument = true;
            var dir = MakeApplicationDir(application, "c_application");

            // With HasValidationDocument set but no PDF present, loading fails; once the file
            // exists, the loader reports its full path.
            Assert.Throws<Exception>(() => new PlsnApplicationLoader(dir));

            Directory.CreateDirectory(Path.Combine(dir, "validation_doc"));
            var pdf = Path.Combine(dir, "validation_doc", "Can_nabis_validation.pdf");
            File.WriteAllText(pdf, "%PDF");
            Assert.Equal(pdf, new PlsnApplicationLoader(dir).ValidationFilePath);
        }

        [Fact]
        public void ConsistentApplicationsPassTheChecks()
        {
            // Two applications that differ in both id and name pass without an exception.
            PlsnModelStructure.CheckDataConsistency(new List<PlsnApplication> { Application(), Application("PLSA_002", "Other") });
        }

        /// <summary>
        /// Each action alters one field of an otherwise valid application: a shorter application
        /// id, a model id and a classifier id with other prefixes, a classifier id equal to the
        /// first one, a model name equal to the first one, a classifier without its criterion for
        /// PLSM_002, and a criterion naming a model that does not exist.
        /// </summary>
        public static IEnumerable<object[]> Inconsistencies()
        {
            yield return new object[] { (Action<PlsnApplication>)(a => a.ApplicationId = "PLSA_12") };
            yield return new object[] { (Action<PlsnApplication>)(a => a.ModelData[1].Id = "PLS_002") };
            yield return new object[] { (Action<PlsnApplication>)(a => a.Classifiers[1].Id = "CLS_002") };
            yield return new object[] { (Action<PlsnApplication>)(a => a.Classifiers[1].Id = "PLSC_001") };
            yield return new object[] { (Action<PlsnApplication>)(a => a.ModelData[1].Name = "THC") };
            yield return new object[] { (Action<PlsnApplication>)(a => a.Classifiers[0].DetectionCriteria.RemoveAt(1)) };
            yield return new object[] { (Action<PlsnApplication>)(a => a.Classifiers[0].DetectionCriteria[1].ModelId = "PLSM_009") };
        }

        [Theory]
        [MemberData(nameof(Inconsistencies))]
        public void ChecksRejectBadIdsAndBrokenRelations(Action<PlsnApplication> spoil)
        {
            var application = Application();
            spoil(application);

            // Every kind of alteration is expected to end in the same exception type, with a
            // message that mentions inconsistencies.
            var e = Assert.Throws<Exception>(() => PlsnModelStructure.CheckDataConsistency(new List<PlsnApplication> { application }));
            Assert.Contains("inconsistencies", e.Message);
        }

        [Fact]
        public void ApplicationsMayNotShareIdOrName()
        {
            // The first pair shares only the id; the second pair shares only the name, which the
            // default argument leaves as Cannabis.
            Assert.Throws<Exception>(() => PlsnModelStructure.CheckDataConsistency(new List<PlsnApplication> { Application(), Application("PLSA_001", "Other") }));
            Assert.Throws<Exception>(() => PlsnModelStructure.CheckDataConsistency(new List<PlsnApplication> { Application(), Application("PLSA_002") }));
        }

        [Theory]
        [InlineData(GreaterThanOrEqual, 5.0, true)]
        [InlineData(GreaterThan, 5.0, false)]
        [InlineData(GreaterThan, 5.1, true)]
        [InlineData(LessThanOrEqual, 5.0, true)]
        [InlineData(LessThan, 5.0, false)]
        [InlineData(LessThan, 4.9, true)]
        [InlineData((PlsnDetectionCriterion.ComparisonOperator)99, 5.0, false)]
        public void LowerBoundOperatorDecidesAtTheLimit(PlsnDetectionCriterion.ComparisonOperator lower_op, double content, bool holds)
        {
            // Only the lower limit of 5 is under test; the upper limit of 1000 with LessThan holds
            // for every content used, so a match depends on lower_op alone. The undefined operator
            // value 99 is expected never to match.
            var application = new PlsnApplication { Classifiers = { new PlsnClassifier { Id = "PLSC_001", DetectionCriteria = { Criterion("PLSM_001", 5, lower_op, 1000, LessThan) } } } };
            var result = new PlsnResultSet { SingleResults = { new PlsnSingleResult { ModelId = "PLSM_001", ContentInPercent = content } } };

            Assert.Equal(holds, application.Classify(result).Id == "PLSC_001");
        }

        [Fact]
        public void FirstMatchingClassifierWinsAndUpperBoundIsChecked()
        {
            var application = Application();
            // Inserted first, Low overlaps THC type for THC contents from 5 up to just below 10,
            // so list position decides which classifier wins.
            application.Classifiers.Insert(0, new PlsnClassifier { Id = "PLSC_003", Name = "Low", DetectionCriteria = { Criterion("PLSM_001", 0, GreaterThanOrEqual, 10, LessThan), Criterion("PLSM_002", 0, GreaterThanOrEqual, 1, LessThan) } });

            // 9.9 fits both Low and THC type, and Low comes first; 10.0 is not below Low's upper
            // limit, so THC type matches; 100.0 fails THC type's LessThan 100 and every other
            // classifier. A result set without single results is expected to pick the first
            // classifier.
            Assert.Equal("Low", application.Classify(Result(9.9, 0.5)).Name);
            Assert.Equal("THC type", application.Classify(Result(10.0, 0.5)).Name);
            Assert.True(application.Classify(Result(100.0, 0.5)).IsNoResult);
            Assert.Equal("Low", application.Classify(new PlsnResultSet()).Name);
        }

        [Fact]
        public void ClassifierWithoutCriterionForAModelThrows()
        {
            var application = Application();
            // The first classifier loses its criterion for PLSM_002, so classifying a prediction
            // that holds that model is expected to throw.
            application.Classifiers[0].DetectionCriteria.RemoveAt(1);

            Assert.Throws<InvalidOperationException>(() => application.Classify(Result(12.0, 0.1)));
        }

        [Fact]
        public void ReportResultShowsContentPlusMinusSigmaTimesStandardError()
        {
            // Fixes the decimal separator to a point, which the expected strings below depend on.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var report = new PlsnReportResult
            {
                PlsnModelData = new PlsnModelData { Label = "THC", LowerLimit = 0, UpperLimit = 35 },
                PlsnSep = new PlsnSep { NumberOfSigma = 2, OutputFormat = "0.0" },
            };

            // Without a single result only the label is shown; with a result but HasValidResult
            // unset, n/a follows two en spaces.
            report.Update();
            Assert.Equal("THC", report.DisplayResult);

            report.PlsnSingleResult = new PlsnSingleResult { ContentInPercent = 12.34, StandardError = 0.5 };
            report.Update();
            Assert.Equal("THC\u2002\u2002n/a", report.DisplayResult);

            // Now the content and sigma times standard error are shown: 2 × 0.5 = 1.0 in format
            // 0.0, so 12.34 becomes 12.3% ± 1.0%, with a narrow no-break space after the sign. The
            // HTML form puts only the content in bold.
            report.HasValidResult = true;
            report.Update();
            Assert.Equal("THC\u2002\u200212.3% ±\u202F1.0%", report.DisplayResult);
            Assert.Equal("THC\u2002\u2002<b>12.3%</b> ±\u202F1.0%", report.HtmlDispayResult);

            // With three sigma and format 0.00, the same result gives 3 × 0.5 = 1.50 and keeps
            // both decimals of 12.34.
            report.PlsnSep = new PlsnSep { NumberOfSigma = 3, OutputFormat = "0.00" };
            report.Update();
            Assert.Equal("THC\u2002\u200212.34% ±\u202F1.50%", report.DisplayResult);
        }

        [Fact]
        public void SepGivesThePercentageOfOneToThreeSigma()
        {
            // Only one to three sigma have a percentage; 4 is expected to fail with
            // KeyNotFoundException, as a dictionary lookup would.
            Assert.Equal(68.3, new PlsnSep { NumberOfSigma = 1 }.GetStandardStatisticalPercentage());
            Assert.Equal(99.7, new PlsnSep { NumberOfSigma = 3 }.GetStandardStatisticalPercentage());
            Assert.Throws<KeyNotFoundException>(() => new PlsnSep { NumberOfSigma = 4 }.GetStandardStatisticalPercentage());
        }
    }
}
