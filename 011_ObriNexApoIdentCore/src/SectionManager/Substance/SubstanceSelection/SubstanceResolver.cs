/*
 * Keeps a list of identification model classes and answers substance lookups across all of them.
 * Distinct names of visible substances are cached in a set that is built on first read and emptied
 * whenever a model class is added or removed or the resolver is cleared. The auto-completion list
 * is built from those cached names. Each name is paired with the classifications that contain it
 * as a visible substance. It is also tagged as quantification when any quantification-type class
 * knows the name.
 */
using System.Collections.Generic;
using System.Linq;

using Obrinex.AnalysisModule;
using Obrinex.AnalysisModule.Authentication;
using Obrinex.AnalysisModule.Identification;

namespace Obrinex.ApoIdentCore.SectionManager.Substance.SubstanceSelection;

public class SubstanceResolver
{
    public void Clear()
    {
        SubstanceNamesCache.Clear();
        ModelClasses.Clear();
    }

    public void AddModelClass(IdentModelClass model_class)
    {
        ModelClasses.Add(model_class);
        SubstanceNamesCache.Clear();
    }

    /// <summary>
    /// Removes only the first model class from a user database; the cache is emptied only when such
    /// a class was found.
    /// </summary>
    public void RemoveUserdefinedModelClass()
    {
        var ucl = ModelClasses.FirstOrDefault(x => x.DatabaseInfo.DatabaseType == AccessDatabaseType.UserDatabase);

        if (ucl != null)
        {
            ModelClasses.Remove(ucl);
            SubstanceNamesCache.Clear();
        }
    }

    public List<IdentModelClass> AllModelClasses
    {
        // Returns the internal list itself, not a copy.
        get
        {
            return ModelClasses;
        }
    }

    public List<IdentModelClass> MasterModelClasses
    {
        get
        {
            return ModelClasses.Where(x => x.DatabaseInfo.DatabaseType == AccessDatabaseType.FactoryDatabase).ToList();
        }
    }

    public List<SubstanceListAutoCompletionEntry> AutoCompletionEntries
    {
        get
        {
            var list = new List<SubstanceListAutoCompletionEntry>();

            foreach (var name in AllSubstanceNames)
            {
                var classifications = GetClassifications(name);
                var analysis_type = AnalysisType.Invalid;

                // Entries default to Invalid; only names known to a quantification-type class get
                // Quantification.
                if (IsQuantifierSubstance(name))
                {
                    analysis_type = AnalysisType.Quantification;
                }

                var entry = new SubstanceListAutoCompletionEntry(name, classifications, analysis_type);

                list.Add(entry);
            }

            list.Sort();

            return list;
        }
    }

    public HashSet<string> AllSubstanceNames
    {
        get
        {
            // An empty cache counts as not built, so with no visible names the query runs again on
            // every read.
            if (SubstanceNamesCache.Count == 0)
            {
                SubstanceNamesCache =
                    ModelClasses.SelectMany(x => x.Classifications)
                        .SelectMany(x => x.Substances)
                        .Where(x => x.IsVisible)
                        .SelectMany(x => x.AllSubstanceNames)
                        .Distinct()
                        .ToHashSet();
            }

            return SubstanceNamesCache;
        }
    }

    public IdentModelClass NotMeasurableModelClass
    {
        get
        {
            // Yields null when no class is stored; otherwise the caller gets the result of Clone
            // rather than the stored instance.
            return not_measurable_model_class?.Clone();
        }

        private set
        {
            not_measurable_model_class = value;
        }
    }

    private HashSet<string> SubstanceNamesCache { get; set; } = [];

    /// <summary>
    /// Gives one classification per model class holding the name as a visible substance, so a name
    /// found in two classes yields two entries.
    /// </summary>
    private List<IdentClassification> GetClassifications(string substance_name)
    {
        var classifications =
            ModelClasses.Where(x => x.GetSubstanceBySubstanceName(substance_name) != null)
                .Where(x => x.GetSubstanceBySubstanceName(substance_name).IsVisible)
                .Select(x => x.GetSubstanceBySubstanceName(substance_name).Classification);

        return classifications.ToList();
    }

    /// <summary>
    /// Lookup runs up to three times per model class; a hidden substance is dropped even when
    /// found.
    /// </summary>
    public List<IdentSubstance> GetSubstanceInfosByName(string substance_name)
    {
        var list =
            ModelClasses.Where(x => x.GetSubstanceBySubstanceName(substance_name) != null)
                .Where(x => x.GetSubstanceBySubstanceName(substance_name).IsVisible)
                .Select(x => x.GetSubstanceBySubstanceName(substance_name));

        return list.ToList();
    }

    public List<IdentSubstance> GetSubstanceInfosById(string substance_id)
    {
        var list =
            ModelClasses.Where(x => x.GetSubstanceBySubstanceId(substance_id) != null)
                .Where(x => x.GetSubstanceBySubstanceId(substance_id).IsVisible)
                .Select(x => x.GetSubstanceBySubstanceId(substance_id));

        return list.ToList();
    }

    /// <summary>
    /// Unlike the other lookups, visibility is not checked here.
    /// </summary>
    public bool IsQuantifierSubstance(string substance_name)
    {
        var res =
            ModelClasses.Where(m => m.DatabaseInfo.AnyalysisType == AnalysisType.Quantification)
                .Any(m => m.GetSubstanceBySubstanceName(substance_name) != null)
        ;

        return res;
    }

    private IdentModelClass not_measurable_model_class;

    private List<IdentModelClass> ModelClasses = [];
}
