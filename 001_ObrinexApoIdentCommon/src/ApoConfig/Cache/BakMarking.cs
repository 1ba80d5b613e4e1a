/*
 * Caches a BAKMarkingState per substance, writing it as the enum's text and reading it back by
 * case-insensitive name matching.
 */
using Obrinex.AnalysisModule.Identification;
using Obrinex.ApoIdentCommon.ApoConfig.IO;

namespace Obrinex.ApoIdentCommon.ApoConfig.Cache;

public class BakMarking : CacheManager<BakMarking, BAKMarkingState>
{
	public bool IsActive { get; set; } = false;

	public BakMarking()
	{
		Entries = new EntryWriter<BakMarking>();
		Reset();
	}

	/// <summary>
	/// Copies IsActive and shares the Entries store, while the marking state itself starts again
	/// from NONE.
	/// </summary>
	public BakMarking Clone()
	{
		BakMarking clone = new()
		{
			IsActive = IsActive,
			Entries = Entries
		};

		clone.Reset();
		return clone;
	}

	protected override BAKMarkingState GetDefaultValue()
	{
		return BAKMarkingState.NONE;
	}

	protected override BAKMarkingState ConvertFromString(string value)
	{
		// NONCONFORMANT takes precedence: if its name appears anywhere in the text, the other
		// names are ignored.
		if (value.ToLower().Contains(BAKMarkingState.NONCONFORMANT.ToString().ToLower()))
		{
			return BAKMarkingState.NONCONFORMANT;
		}
		else
		{
			// Otherwise each of the three other names that is found adds its flag. Text containing
			// both "irregularity" and "acceptable_age_user" yields IRREGULARITY |
			// ACCEPTABLE_AGE_USER, and text matching none of them yields NONE.
			BAKMarkingState state = BAKMarkingState.NONE;
			if (value.ToLower().Contains(BAKMarkingState.ACCEPTABLE_AGE_BY_IMPORT.ToString().ToLower()))
			{
				state |= BAKMarkingState.ACCEPTABLE_AGE_BY_IMPORT;
			}
			if (value.ToLower().Contains(BAKMarkingState.ACCEPTABLE_AGE_USER.ToString().ToLower()))
			{
				state |= BAKMarkingState.ACCEPTABLE_AGE_USER;
			}
			if (value.ToLower().Contains(BAKMarkingState.IRREGULARITY.ToString().ToLower()))
			{
				state |= BAKMarkingState.IRREGULARITY;
			}
			return state;
		}
	}

	protected override string ConvertToString(BAKMarkingState value)
	{
		return value.ToString();
	}

	protected override bool StateChanged()
	{
		return !(CurrentValue == InitialValue);
	}

	protected override BAKMarkingState CloneCurrentValue()
	{
		return CurrentValue;
	}
}
