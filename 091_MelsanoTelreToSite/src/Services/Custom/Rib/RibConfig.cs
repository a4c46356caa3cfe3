/*
 * Options for this customization; both office-metadata flags default to required and validity
 * defaults to 30 days.
 */
namespace Melsano.TelreTo.Site.Services.Custom.Rib;

public class RibConfig
{
	public bool RequireOfficeMetadataOnSubscriptionForm { get; set; } = true;

	public bool RequireOfficeMetadata { get; set; } = true;

	public int DocumentValidityDays { get; set; } = 30;
}
