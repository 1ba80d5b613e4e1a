/*
 * Caches a grace period, made of a value text and a unit, per substance, using GracePeriodEntry's
 * "value::unit" text form for storage.
 */
using Obrinex.ApoIdentCommon.ApoConfig.IO;

namespace Obrinex.ApoIdentCommon.ApoConfig.Cache;

public class GracePeriod : CacheManager<GracePeriod, GracePeriodEntry>
{
	public GracePeriod()
	{
		Entries = new EntryWriter<GracePeriod>();
		Reset();
	}

	/// <summary>
	/// A fresh object keeps InitialValue from being the same instance as CurrentValue. Otherwise
	/// edits to CurrentValue's properties would also change the snapshot, and StateChanged would
	/// not see them.
	/// </summary>
	protected override GracePeriodEntry CloneCurrentValue()
	{
		return new GracePeriodEntry
		{
			GracePeriodUnit = CurrentValue.GracePeriodUnit,
			GracePeriodValue = CurrentValue.GracePeriodValue
		};
	}

	protected override GracePeriodEntry ConvertFromString(string value)
	{
		return new GracePeriodEntry(value);
	}

	protected override string ConvertToString(GracePeriodEntry value)
	{
		return value.ToString();
	}

	protected override GracePeriodEntry GetDefaultValue()
	{
		return new GracePeriodEntry();
	}

	/// <summary>
	/// Compares both fields rather than the object references.
	/// </summary>
	protected override bool StateChanged()
	{
		return CurrentValue.GracePeriodUnit != InitialValue.GracePeriodUnit || CurrentValue.GracePeriodValue != InitialValue.GracePeriodValue;
	}
}
