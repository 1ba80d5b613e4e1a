/*
 * Base for per-substance values that are remembered across sessions in a file of id-to-text
 * entries. A caller loads the store with LoadAutoCompletion and binds a substance with
 * SetInitialValue. The user then edits CurrentValue, and SaveAutoCompletion writes only when
 * something needs saving. Subclasses supply the default value, the text conversion, the change
 * test and the snapshot taken as InitialValue.
 */
using System.IO;
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCommon.ApoConfig.IO;

namespace Obrinex.ApoIdentCommon.ApoConfig.Cache;

public abstract class CacheManager<T, U>
{
	public U CurrentValue { get; set; } = default(U)!;
	protected U InitialValue { get; set; } = default(U)!;
	private string SubstanceId { get; set; } = null!;
	protected const string INVALID_SUBSTANCE_ID = "INVALID_SUBSTANCE_ID";

	protected EntryWriter<T> Entries { get; set; } = null!;

	private bool FoundOldSubstanceKey { get; set; }

	protected abstract U GetDefaultValue();
	protected abstract U ConvertFromString(string value);
	protected abstract string ConvertToString(U value);
	protected abstract bool StateChanged();
	protected abstract U CloneCurrentValue();

	protected CacheManager()
	{ }

	public void LoadAutoCompletion(string file_name, bool directory_changed)
	{
		EntryWriter<T> saver = new(file_name);

		// Without a directory change, the freshly read store replaces the current one even when
		// the file was empty or missing.
		if (!directory_changed)
		{
			Entries = saver;
			return;
		}

		// After a directory change, data already present in the new location wins. Otherwise the
		// entries held in memory are written there, so they carry over.
		if (saver.FoundData)
		{
			Entries = saver;
		}
		else
		{
			Entries.WriteSafe(file_name);
		}
	}

	public virtual void Reset()
	{
		// The marker value makes SaveAutoCompletion skip writing until SetInitialValue binds a
		// real substance.
		SubstanceId = (string)INVALID_SUBSTANCE_ID.Clone();
		CurrentValue = GetDefaultValue();
		InitialValue = GetDefaultValue();
		FoundOldSubstanceKey = false;
	}

	public void SetInitialValue(IdentSubstance substance, U value)
	{
		SubstanceId = substance.Id;

		if (Entries.ContainsKey(SubstanceId))
		{
			CurrentValue = ConvertFromString(Entries.GetValue(SubstanceId));
		}
		else
		{
			// An entry stored under the model class name plus the id is moved to the plain id key.
			// The flag forces the next save to write the migrated store even when the value is
			// unchanged.
			string old_key = substance.ModelClass.Name + substance.Id;

			if (Entries.ContainsKey(old_key))
			{
				CurrentValue = ConvertFromString(Entries.RemoveValue(old_key));
				Entries.AddValue(SubstanceId, CurrentValue!.ToString()!);

				// set flag for possible save. If file doesn't exist (anymore)
				FoundOldSubstanceKey = true;
			}
			else
			{
				CurrentValue = value;
			}
		}

		// The snapshot lets StateChanged later compare the edited CurrentValue against what was
		// loaded.
		InitialValue = CloneCurrentValue();
	}

	public void SaveAutoCompletion(string file_name)
	{
		if (SubstanceId == INVALID_SUBSTANCE_ID)
		{
			return;
		}

		// Writing is skipped when the value is unchanged, the file exists and no key migration is
		// pending. A missing file is therefore recreated.
		if (!StateChanged() && File.Exists(file_name) && !FoundOldSubstanceKey)
		{
			return;
		}

		Entries.AddValue(SubstanceId, ConvertToString(CurrentValue));
		Entries.WriteSafe(file_name);
		FoundOldSubstanceKey = false;
	}

}
