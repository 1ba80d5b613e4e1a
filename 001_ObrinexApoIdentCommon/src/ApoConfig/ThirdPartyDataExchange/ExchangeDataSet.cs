/*
 * Holds one substance record exchanged with a third-party system. It can copy the listed values
 * into a new instance and check that required fields are present, reporting the first missing one
 * as a localized message.
 */
using System;
using Obrinex.Unix;

namespace Obrinex.ApoIdentCommon.ApoConfig.ThirdPartyDataExchange;

public class ExchangeDataSet
{
	public string ThirdPartyKey { get; set; } = null!;
	public string PrimarySubstanceName { get; set; } = null!;
	public string ObrinexSubstanceId { get; set; } = null!;
	public string Producer { get; set; } = null!;
	public string BatchNumber { get; set; } = null!;
	public string TypeOfDate { get; set; } = null!;
	public DateTime? ExpirationDate { get; set; }
	public string CasNumber { get; set; } = null!;
	public string User { get; set; } = null!;
	public string ObrinexProtocolPdf { get; set; } = null!;
	public string WeightCorrFactor { get; set; } = null!;
	public bool HasWeightCorrFactor { get; set; }
	public string Application { get; set; } = null!;

	public ExchangeDataSet Clone()
		=> new ExchangeDataSet
		{
			ThirdPartyKey = ThirdPartyKey,
			PrimarySubstanceName = PrimarySubstanceName,
			ObrinexSubstanceId = ObrinexSubstanceId,
			Producer = Producer,
			BatchNumber = BatchNumber,
			TypeOfDate = TypeOfDate,
			ExpirationDate = ExpirationDate,
			CasNumber = CasNumber,
			ObrinexProtocolPdf = ObrinexProtocolPdf,
			User = User,
			WeightCorrFactor = WeightCorrFactor,
			HasWeightCorrFactor = HasWeightCorrFactor
		};

	/// <summary>
	/// Fields are checked in the order name, batch number, producer, user, expiry date, and only
	/// the first failure is reported. With both batch number and user empty, the batch message is
	/// returned. An empty string means every checked field is present. ThirdPartyKey, CasNumber and
	/// the remaining fields are not checked.
	/// </summary>
	public string Check()
	{
		if (string.IsNullOrEmpty(PrimarySubstanceName))
		{
			return Catalog.GetString("Cannot find substance name.");
		}

		if (string.IsNullOrEmpty(BatchNumber))
		{
			return Catalog.GetString("Cannot find a batch number.");
		}

		if (string.IsNullOrEmpty(Producer))
		{
			return Catalog.GetString("Cannot find a producer name.");
		}

		if (string.IsNullOrEmpty(User))
		{
			return Catalog.GetString("Cannot find user name.");
		}

		if (!ExpirationDate.HasValue)
		{
			return Catalog.GetString("Cannot find valid expiry date.");
		}

		return string.Empty;
	}
}
