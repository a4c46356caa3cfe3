/*
 * Configuration keys numbered 0 to 12; attributes mark which ones are Required and which hold
 * Sensitive values.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	public enum Settings
	{
		[Required]
		IsPrivateInstance = 0,
		[Melsano.DataAnnotations.Sensitive]
		SdkLicense = 1,
		[Required]
		NewcomerCulture = 2,
		[Required]
		NewcomerDateFormat = 3,
		[Required]
		NewcomerTimeZone = 4,
		[Required]
		StorageService = 5,
		/// <summary>
		/// Members without an attribute, such as this one, are neither Required nor Sensitive.
		/// </summary>
		LocalStorageDirectory = 6,
		[Melsano.DataAnnotations.Sensitive]
		AzureConfiguration = 7,
		[Melsano.DataAnnotations.Sensitive]
		AmazonS3Configuration = 8,
		[Required]
		CacheConfiguration = 9,
		[Required]
		BStamperConfiguration = 10,
		BStamperUri = 11,
		BStamperApiKey = 12
	}
}
