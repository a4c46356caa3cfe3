namespace Melsano.Signer.Site.Configuration {

	/// <summary>
	/// Configuration of the support chat ("SupportChat" section), given to the client app as SupportChatConfigModel
	/// </summary>
	public class SupportChatConfig {
	}

}
