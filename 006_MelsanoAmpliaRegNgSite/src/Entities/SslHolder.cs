/*
 * Represents the holder of an SSL certificate, storing DNS names, address fields and a business
 * category. It fills Holder's Identifier, Name and GrammaticalGender from the serial number, the
 * primary DNS name and a fixed male gender. Each assignment to the serial number or primary DNS
 * name also refreshes its normalized copy.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.Commons;
using Melsano.Pki;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class SslHolder : Holder
{
	public const int DnsNameMaxLength = 200;

	public override string Identifier
	{
		get { return SerialNumber; }
	}
	
	public override string Name
	{
		get { return PrimaryDnsName; }
	}
			

	public override GrammaticalGenders GrammaticalGender
	{
		get { return GrammaticalGenders.Male; }
	}

	[MaxLength(20)]
	public string SerialNumber
	{
		get { return serialNumber; }
		set
		{
			serialNumber = value;
			NormalizedSerialNumber = value?.DbNormalize();
		}
	}
	string serialNumber;

	[MaxLength(20)]
	public string NormalizedSerialNumber { get; private set; }

	/// <summary>
	/// new hides the base CountryCode, so code typed as Holder sees the base member, not this one.
	/// </summary>
	[MaxLength(2)]
	public new string CountryCode { get; set; }

	[MaxLength(100)]
	public string OrganizationUnit { get; set; }

	[MaxLength(DnsNameMaxLength)]
	public string PrimaryDnsName
	{
		get { return primaryDnsName; }
		set
		{
			primaryDnsName = value;
			NormalizedPrimaryDnsName = value?.DbNormalize();
		}
	}
	string primaryDnsName;

	[MaxLength(DnsNameMaxLength)]
	public string NormalizedPrimaryDnsName { get; private set; }

	[MaxLength(200)]
	public string State { get; set; }

	[MaxLength(200)]
	public string Locality { get; set; }

	[MaxLength(200)]
	public string StreetAddress { get; set; }

	public string AlternativeDnsNames { get; set; }

	[NotMapped]
	public List<string> AlternativeDnsNamesList
	{
		// Builds a fresh list on every read, so adding to the returned list changes nothing;
		// assign a whole list instead. Example: "a.com,,b.com" reads as [a.com, b.com].
		get
		{
			if (string.IsNullOrEmpty(AlternativeDnsNames))
			{
				return new List<string>();
			}

			return AlternativeDnsNames.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
		}
		set
		{
			// An empty list stores an empty string and null stores null; both read back as an
			// empty list.
			AlternativeDnsNames = value != null ? string.Join(",", value) : null;
		}
	}

	[NotMapped]
	public BusinessCategories? BusinessCategory { get; set; }

	[MaxLength(6)]
	public string BusinessCategoryCode
	{
		get
		{
			if (!BusinessCategory.HasValue)
			{
				return null;
			}

			return EnumEncoding.GetCode(BusinessCategory.Value);
		}
		set
		{
			BusinessCategory = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<BusinessCategories>(value);
		}
	}

	[MaxLength(2)]
	public string EVCountryCode { get; set; }
}
