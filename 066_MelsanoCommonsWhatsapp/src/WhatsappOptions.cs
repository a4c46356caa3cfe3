/*
 * Global Whatsapp settings, plus helpers that turn them into a three-way answer. The answer is
 * false when disabled and true when a Type is named; it is null when the settings leave the choice
 * to the factory, which decides from the providers.
 */
namespace Melsano.Commons.Whatsapp;

public class WhatsappOptions
{
	/// <summary>
	/// Optional type of Whatsapp service to use.
	/// Specify "Meta" to use Meta.
	/// Specify "Simulator" if you want to simulate Whatsapp sending to console instead of sending.
	/// Specify "Zenvia" if you want to use the Zenvia provider.
	/// </summary>
	public string Type { get; set; } = string.Empty;
	/// <summary>
	/// Use optional FallbackType when Type is not specified and more than 1 provider is registered that returns true for IsConfigured()
	/// (Meta unless set; the simulator counts as configured by default).
	/// </summary>
	public string? FallbackType { get; set; } = "Meta";
	/// <summary>
	/// Set to true to prevent delivery of Whatsapp messages regardless of configuration and set Type 
	/// </summary>
	public bool Disabled { get; set; }
	/// <summary>
	/// Must equal the hub.verify_token query value in the webhook handshake.
	/// </summary>
	public string WebhookToken { get; set; }
	/// <summary>
	/// Key for the HMAC-SHA256 webhook signature check; an empty value skips the check.
	/// </summary>
	public string AppSecret { get; set; }
}

public static class WhatsappOptionsExtensions
{
	/// <summary>
	/// Never returns false; an empty Type gives null.
	/// </summary>
	public static bool? IsConfigured(this WhatsappOptions options)
	{
		if (!string.IsNullOrEmpty(options.Type)) {
			return true;
		}
		return null;
	}
	/// <summary>
	/// Returns null if the Whatsapp service options say nothing about it
	/// </summary>
	public static bool? IsEnabled(this WhatsappOptions options)
	{
		if (options.Disabled) {
			return false;
		}
		return options.IsConfigured();
	}
}
