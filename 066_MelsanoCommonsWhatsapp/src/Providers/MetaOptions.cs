/*
 * Settings for the Meta provider: API base address, access token and sending phone number id.
 */
namespace Melsano.Commons.Whatsapp.Providers;

public class MetaOptions
{
	public string Endpoint { get; set; } = "https://graph.facebook.com";
	public string? AccessToken { get; set; }
	public string PhoneNumberId { get; set; }
}
