/*
 * Holds a grace period as a free-text value and a unit, converting to and from text of the form
 * value, "::", unit name.
 */
using System;
using Obrinex.ApoIdentCommon.ApoConfig.Enums;

namespace Obrinex.ApoIdentCommon.ApoConfig.Cache;

public class GracePeriodEntry
{
	private const string SEPARATOR = "::";

	public string GracePeriodValue { get; set; } = string.Empty;
	public GracePeriodTypes GracePeriodUnit { get; set; }

	public GracePeriodEntry()
	{ }

	/// <summary>
	/// Expects at least two pieces, and the second must be a GracePeriodTypes member name or
	/// Enum.Parse throws. The value must not contain "::", because only the first two pieces are
	/// read.
	/// </summary>
	public GracePeriodEntry(string value)
	{
		string[] pair = value.Split(new string[] { SEPARATOR }, StringSplitOptions.None);
		GracePeriodValue = pair[0] ?? string.Empty;
		GracePeriodUnit = (GracePeriodTypes)Enum.Parse(typeof(GracePeriodTypes), pair[1]);
	}

	public GracePeriodEntry Clone()
	{
		return new GracePeriodEntry
		{
			GracePeriodUnit = GracePeriodUnit,
			GracePeriodValue = GracePeriodValue
		};
	}

	/// <summary>
	/// For value "30" and a unit U this yields "30::U", which the string constructor parses back.
	/// </summary>
	public override string ToString()
	{
		return (GracePeriodValue ?? string.Empty) + SEPARATOR + GracePeriodUnit.ToString();
	}
}
