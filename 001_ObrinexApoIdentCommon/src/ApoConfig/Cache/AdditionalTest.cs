/*
 * Keeps a per-substance additional-test text together with flags that decide whether the text goes
 * into the protocol and whether the user's input counts as complete. The text is stored unchanged
 * through CacheManager. The flags are kept only in memory and are cleared by Reset.
 */
using Obrinex.AnalysisModule;
using Obrinex.ApoIdentCommon.ApoConfig.IO;

namespace Obrinex.ApoIdentCommon.ApoConfig.Cache;

public class AdditionalTest : CacheManager<AdditionalTest, string>
{
	public bool IsMandatoryForComplementaryTest { get; set; } = true;

	public AdditionalTest()
	{
		Entries = new EntryWriter<AdditionalTest>();
		Reset();
	}

	public override void Reset()
	{
		base.Reset();
		// Clears only the four protocol flags. IsMandatoryForComplementaryTest, IsTestMode,
		// AnalysisType and the other properties keep their values.
		InsertIntoProtocol = false;
		TruePositive = false;
		CustomerEvalution = false;
		IsGreenSubstance = false;
	}

	protected override string ConvertFromString(string value)
	{
		return value;
	}

	protected override string ConvertToString(string value)
	{
		return value;
	}

	protected override string GetDefaultValue()
	{
		return string.Empty;
	}

	protected override bool StateChanged()
	{
		return CurrentValue != InitialValue;
	}

	/// <summary>
	/// The clone shares this instance's Entries object, so cached texts written through either one
	/// are seen by both. The clone's value and flags start from Reset.
	/// </summary>
	public AdditionalTest Clone()
	{
		AdditionalTest clone = new()
		{
			IsMandatoryForComplementaryTest = IsMandatoryForComplementaryTest,
			Entries = Entries
		};

		clone.Reset();
		return clone;
	}

	protected override string CloneCurrentValue()
	{
		return CurrentValue;
	}

	public string ProtocolText => InsertIntoProtocol ? CurrentValue : string.Empty;

	/// <summary>
	/// The conditional operator binds after &amp;&amp;. A green substance that is a true positive
	/// yields true. In every other case both InsertIntoProtocol and CustomerEvalution must be set.
	/// </summary>
	public bool ProtocolCustomerEvaluation => IsGreenSubstance && TruePositive ? true : InsertIntoProtocol && CustomerEvalution;

	public bool IsUserInputValid
	{
		get
		{
			// The checks run in order. Test mode, a non-mandatory test or a green true positive
			// accepts an empty text. Otherwise ProtocolText must be non-empty, which also requires
			// InsertIntoProtocol.
			if (IsTestMode == true)
			{
				return true;
			}

			if (!IsMandatoryForComplementaryTest)
			{
				return true;
			}

			if (IsGreenSubstance && TruePositive)
			{
				return true;
			}

			return !string.IsNullOrEmpty(ProtocolText);
		}
	}

	public bool IsThirdPartyProtocol { get; set; }
	public bool InsertIntoProtocol { get; set; }
	public bool TruePositive { get; set; }
	public bool CustomerEvalution { get; set; }
	public bool IsGreenSubstance { get; set; }

	public AnalysisType AnalysisType { get; set; }

	public bool QuantificationConfirmed { get; set; }

	public bool IsTestMode { get; set; }
}
