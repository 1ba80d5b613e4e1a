/*
 * Checks the substance catalogue against a model class read from the test data. A not-measurable
 * class from the server seeds a user extension whose visible substances then appear in the
 * catalogue. Data-exchange requests are refused when incomplete, resolved by substance id,
 * resolved by a fuzzy name match once the user picks a preselected substance, or reported as
 * unknown. ModelClass and Request build the inputs; the catalogue reports outcomes through its
 * events and selection properties.
 */
using System;
using System.IO;
using System.Linq;
using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCommon.ApoConfig.Cache;
using Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;
using Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;
using Obrinex.Common.IO;

namespace ApoIdentCore.Tests
{
  /// <summary>
  /// The substance catalogue with the stand-in's model class: the user's substances and the
  /// requests of a data exchange.
  /// </summary>
  public class SubstancesCatalogTests
  {
    [Fact]
    public void TheServersNotMeasurableClassStartsTheUserExtensionWhichTheCatalogueLists()
    {
      var catalog = new SubstancesCatalog();
      catalog.AddModelClass(ModelClass(AccessDatabaseType.NotMeasurableModelServer));
      // The server's not-measurable class alone adds no completion entries.
      Assert.Empty(catalog.AutoCompletionEntries);

      string file = Path.Combine(Directory.CreateTempSubdirectory("apoident-catalog-").FullName, "user_defined_substances.xml");
      var extension = new ModelExtension();
      // Add writes the extension file, using the server's class as the basis of the user's class.
      extension.Add(catalog.NotMeasurableModelClassFromServer, file);
      Assert.True(File.Exists(file));
      catalog.RefreshUserDefinedSubstances(extension.ModelClass);
      Assert.Contains("Talc", catalog.AutoCompletionEntries.Select(e => e.SubstanceName));

      // Refreshing replaces the user class; one without visible substances is left out, and a
      // factory class is not taken for the user's.
      extension.ModelClass.GetAllSubstances().ToList().ForEach(s => s.IsVisible = false);
      catalog.RefreshUserDefinedSubstances(extension.ModelClass);
      Assert.Empty(catalog.AutoCompletionEntries);
      catalog.RefreshUserDefinedSubstances(ModelClass(AccessDatabaseType.FactoryDatabase));
      Assert.Empty(catalog.AutoCompletionEntries);
    }

    [Fact]
    public void ExchangeRequestsAreResolvedByIdThenByNameAndIncompleteOrUnknownOnesRefused()
    {
      var catalog = new SubstancesCatalog();
      catalog.AddModelClass(ModelClass(AccessDatabaseType.FactoryDatabase));
      string error = null, unknown = null;
      bool fuzzy = false;
      catalog.ExchangeDataErrorDetected += message => error = message;
      catalog.NoExchangeSubstanceIdentified += message => unknown = message;
      catalog.ExchangeFuzzySubstanceNameIdentified += (s, e) => fuzzy = true;

      // An empty batch number raises the error event with this message, and nothing is selected.
      catalog.SelectSubstance(Request("Paracetamol", "SUB_002", batch: ""));
      Assert.Equal("Cannot import data, due to missing data: Cannot find a batch number.", error);
      Assert.False(catalog.IsSubstanceSelected);

      // The id resolves the substance even though the name differs, and the request's name is kept
      // as the trade name.
      catalog.SelectSubstance(Request("Paracetamol 500", "SUB_002"));
      Assert.Equal(SubstanceSelectionType.ThirdParty, catalog.SelectionType);
      Assert.Equal("SUB_002", catalog.Substance.Id);
      Assert.Equal("Paracetamol 500", catalog.SubstanceTradeName);

      // An unknown id falls back to a fuzzy name match, which raises its event but selects nothing
      // until a preselected substance is marked and EndSelectSubstance is called.
      catalog.SelectSubstance(Request("Paracetamol", "OBX-0815"));
      Assert.True(fuzzy);
      Assert.False(catalog.IsSubstanceSelected);
      catalog.PreselectedSubstances.Single(s => s.Id == "SUB_002").FromUserSelected = true;
      catalog.EndSelectSubstance();
      Assert.Equal("SUB_002", catalog.Substance.Id);

      // Neither id nor name resolves, so the unknown-substance event fires with a message naming
      // the application given in the request.
      catalog.SelectSubstance(Request("Xylitol", "OBX-0815"));
      Assert.Equal("Cannot find or resolve substance name 'Xylitol'. If you want to delete this import data, please use the 'Dr. Lennartz Laborprogramm'-application.", unknown);
    }

    static IdentModelClass ModelClass(AccessDatabaseType type)
    {
      // Read fresh on every call, so each caller sets its own database type without sharing an
      // instance.
      var model_class = DataSerializer.Read<IdentModelClass>(Path.Combine(AppContext.BaseDirectory, "data", "ident", "model_class.xml"));
      model_class.DatabaseInfo = new AccessDatabaseInfo { DatabaseType = type, AnyalysisType = AnalysisType.Identification };
      // Called after DatabaseInfo is set, so the resolver is built on the finished class.
      model_class.InitResolver();
      return model_class;
    }

    /// <summary>
    /// Defaults form a complete request; only the batch can be overridden, to produce a
    /// missing-data case.
    /// </summary>
    static ExchangeDataSet Request(string name, string id, string batch = "B-1") => new ExchangeDataSet
    {
      ThirdPartyKey = "4711",
      PrimarySubstanceName = name,
      ObrinexSubstanceId = id,
      Producer = "Fagron",
      BatchNumber = batch,
      User = "Meier",
      ExpirationDate = new DateTime(2027, 12, 31),
      Application = "Dr. Lennartz Laborprogramm"
    };
  }
}
