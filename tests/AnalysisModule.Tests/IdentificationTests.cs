/*
 * Checks the identification model of the analysis module with xUnit, using a small model class
 * with one classification and two substances. The tests look substances up by name and id, clone
 * the class, and write it to a temporary data file and read it back. They also score fuzzy name
 * matches and check rules for classification types, result ratings, neighbour result lists and the
 * conversion of a quantifier application. Each built or read class is indexed with InitResolver
 * before any lookup. The clone is looked up without that call, so the test expects Clone to link
 * its copy itself.
 */
using System.Collections.Generic;
using System.IO;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;
using Obrinex.AnalysisModule.Identification.Result;
using Obrinex.AnalysisModule.NeighborResults;
using Obrinex.AnalysisModule.PlsStructure;
using Obrinex.AnalysisModule.Quantification;
using Obrinex.Common.IO;

namespace AnalysisModule.Tests
{
    public class IdentificationTests
    {
        /// <summary>
        /// Each call builds a fresh instance, so a test that changes it leaves the others
        /// untouched. S1 carries a Latin name, one other name and a BAK marking, which gives the
        /// lookup, clone and round-trip tests a field each to check.
        /// </summary>
        private static IdentModelClass ModelClass()
        {
            var model_class = new IdentModelClass
            {
                Id = "MC1",
                Name = "Herbs",
                Classifications =
                {
                    new IdentClassification
                    {
                        Id = "C1",
                        Name = "Chamomile group",
                        ClassificationType = ClassificationType.DifferentRestrictedSimilarity,
                        Substances =
                        {
                            new IdentSubstance { Id = "S1", PrimaryDefaultName = "Chamomile flower", PrimaryLatinName = "Matricariae flos", OtherDefaultNames = { "Camomile" }, IsVisible = true, BAKMarking = BAKMarkingState.IRREGULARITY },
                            new IdentSubstance { Id = "S2", PrimaryDefaultName = "Roman chamomile", PrimaryLatinName = "Chamomillae romanae flos", IsVisible = true }
                        }
                    }
                }
            };
            // The tests look substances up by name or id, and follow their links back to class and
            // classification, only after this call. The round-trip test calls it again on the copy
            // it reads back.
            model_class.InitResolver();
            return model_class;
        }

        [Fact]
        public void ResolverFindsSubstancesByAnyNameAndIdAndLinksThem()
        {
            IdentModelClass model_class = ModelClass();

            // "Camomile" is only in S1's OtherDefaultNames, so this match shows that other names
            // are indexed and not only the primary name.
            IdentSubstance by_other_name = model_class.GetSubstanceBySubstanceName("Camomile");
            Assert.Equal("S1", by_other_name.Id);
            Assert.Same(model_class, by_other_name.ModelClass);
            Assert.Equal("C1", by_other_name.Classification.Id);
            Assert.Equal("S2", model_class.GetSubstanceBySubstanceId("S2").Id);
            // An unknown name is expected to give null rather than throw.
            Assert.Null(model_class.GetSubstanceBySubstanceName("Peppermint"));
            // For S1 the classification is expected to list only its other substance, S2, keyed by
            // that substance's primary name.
            Assert.Equal(new[] { "Roman chamomile" }, model_class.Classifications[0].GetSubstanceNames(by_other_name).Keys);
        }

        [Fact]
        public void CloneIsIndependentOfTheStoredModelClass()
        {
            IdentModelClass model_class = ModelClass();
            // DatabaseInfo is set here so the test can show that the clone's DatabaseInfo can
            // change without touching the original's.
            model_class.DatabaseInfo = new AccessDatabaseInfo { DatabaseType = AccessDatabaseType.NotMeasurableModelServer, AnyalysisType = AnalysisType.Identification };

            IdentModelClass clone = model_class.Clone();
            clone.GetSubstanceBySubstanceId("S1").IsVisible = false;
            clone.DatabaseInfo.DatabaseType = AccessDatabaseType.UserDatabase;

            Assert.True(model_class.GetSubstanceBySubstanceId("S1").IsVisible);
            Assert.Equal(AccessDatabaseType.NotMeasurableModelServer, model_class.DatabaseInfo.DatabaseType);
            // The cloned substances must link to the clone rather than the original, and must keep
            // fields such as BAKMarking.
            Assert.Same(clone, clone.GetSubstanceBySubstanceId("S1").ModelClass);
            Assert.Equal(BAKMarkingState.IRREGULARITY, clone.GetSubstanceBySubstanceId("S1").BAKMarking);
        }

        [Fact]
        public void ModelClassSurvivesTheDataFileRoundTrip()
        {
            // A random name in the temporary folder; the finally block deletes the file even when
            // an assert fails.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                DataSerializer.Write(ModelClass(), file);
                IdentModelClass read = DataSerializer.Read<IdentModelClass>(file);
                // The copy read back is indexed again before any lookup, just as a freshly built
                // class is.
                read.InitResolver();

                Assert.Equal("Herbs", read.Name);
                // Finding S1 by its Latin name shows that PrimaryLatinName is indexed. The next
                // asserts show that the other names and the classification link came through the
                // file.
                IdentSubstance substance = read.GetSubstanceBySubstanceName("Matricariae flos");
                Assert.Equal(new List<string> { "Camomile" }, substance.OtherDefaultNames);
                Assert.Equal(ClassificationType.DifferentRestrictedSimilarity, substance.Classification.ClassificationType);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void FuzzySearchPicksTheBestNameAndScoresExactNamesOne()
        {
            IdentSubstance substance = ModelClass().GetSubstanceBySubstanceId("S1");

            // An exact match with one of S1's names must score 1.0 and report that name as the
            // best reference name.
            substance.FindFuzzyParameters("Matricariae flos");
            Assert.Equal(1.0, substance.FuzzyScore);
            Assert.Equal("Matricariae flos", substance.BestReferenceName);

            // A misspelt, lower-case form of the primary name must still pick "Chamomile flower".
            // Its score must fall between 0.9 and 0.99: close, but below an exact match.
            substance.FindFuzzyParameters("chamomille flower");
            Assert.Equal("Chamomile flower", substance.BestReferenceName);
            Assert.InRange(substance.FuzzyScore, 0.9, 0.99);

            // An unrelated name must score below 0.71.
            substance.FindFuzzyParameters("Zinc oxide");
            Assert.True(substance.FuzzyScore < 0.71);
        }

        /// <summary>
        /// In these rows only Identified and the two similarity types are NIR measurable, and only
        /// EP_FHR_M8 is user defined. SafetyPositive and Undefined are neither.
        /// </summary>
        [Theory]
        [InlineData(ClassificationType.Identified, true, false)]
        [InlineData(ClassificationType.DifferentRestrictedSimilarity, true, false)]
        [InlineData(ClassificationType.DifferentInadequateSimilarity, true, false)]
        [InlineData(ClassificationType.SafetyPositive, false, false)]
        [InlineData(ClassificationType.EP_FHR_M8, false, true)]
        [InlineData(ClassificationType.Undefined, false, false)]
        public void ClassificationTypeDecidesMeasurabilityAndUserDefinition(ClassificationType type, bool measurable, bool user_defined)
        {
            var classification = new IdentClassification { ClassificationType = type };

            Assert.Equal(measurable, classification.IsNirMeasurable);
            Assert.Equal(user_defined, classification.IsUserDefined);
        }

        /// <summary>
        /// The limit is inclusive: 0.95 against 0.95 passes, while 0.9496 fails. A rating above the
        /// limit without a class match is still not a true positive.
        /// </summary>
        [Theory]
        [InlineData(true, 0.95, 0.95, true)]
        [InlineData(true, 0.9496, 0.95, false)]
        [InlineData(false, 0.99, 0.95, false)]
        public void TruePositiveNeedsClassMatchAndRatingAtLimit(bool class_match, double rating, double min_rating, bool expected)
        {
            var result = new ApoIdentResultSet { ClassificationMatch = class_match, Rating = rating, MinRating = min_rating };

            Assert.Equal(expected, result.TruePositive);
        }

        [Fact]
        public void NeutralValuesCountOnlyInTheFirstHit()
        {
            // Each unit holds a single classifier result, so only the order of the units differs
            // between the two lists.
            var neutral = new NeighborResultUnit { SingleResults = { new NeighborClassifierResultUnit { ResultType = NeighborResultType.Neutral } } };
            var positive = new NeighborResultUnit { SingleResults = { new NeighborClassifierResultUnit { ResultType = NeighborResultType.Positive } } };

            // Only the first unit counts: neutral first gives true and neutral second gives false.
            // An empty list gives false.
            Assert.True(new NeighborResultList { neutral, positive }.HasFirstRowNeutralValues);
            Assert.False(new NeighborResultList { positive, neutral }.HasFirstRowNeutralValues);
            Assert.False(new NeighborResultList().HasFirstRowNeutralValues);
            // An RNN list with no entries counts as having no RNN result.
            Assert.False(new ApoIdentResultSet { RnnResult = new NeighborResultList() }.HasRnnResult);
        }

        [Fact]
        public void QuantifierModelClassConvertsToAQuantificationIdentModelClass()
        {
            var application = new PlsnApplication { ApplicationId = "PLSA_001", ApplicationName = "Cannabis flos", SubstanceName = "Cannabis flower", LatinName = "Cannabis flos", HasValidationDocument = true };

            // The conversion must yield a quantification class from the factory database. It keeps
            // a reference to the application and carries its validation flag. Its one substance
            // takes its id from ApplicationId, is found by SubstanceName, and is visible and NIR
            // measurable.
            IdentModelClass model_class = new QuantifierModelClass(application).ConvertToIdentModelClass();

            Assert.Equal(AnalysisType.Quantification, model_class.DatabaseInfo.AnyalysisType);
            Assert.Equal(AccessDatabaseType.FactoryDatabase, model_class.DatabaseInfo.DatabaseType);
            Assert.Same(application, model_class.PlsnApplication);
            Assert.True(model_class.HasValidationDocument);
            IdentSubstance substance = model_class.GetSubstanceBySubstanceName("Cannabis flower");
            Assert.Equal("PLSA_001", substance.Id);
            Assert.Equal(AnalysisType.Quantification, substance.AnalysisType);
            Assert.True(substance.IsVisible);
            Assert.True(substance.Classification.IsNirMeasurable);
        }
    }
}
