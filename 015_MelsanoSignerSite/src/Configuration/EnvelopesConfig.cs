namespace Melsano.Signer.Site.Configuration
{
	/// <summary>
	/// Configurations for envelopes.
	/// </summary>
	public class EnvelopesConfig {		
		/// <summary>
		/// The maximum number of files allowed in an envelope.
		/// Useful to avoid high memory usage and slow performance when signing envelopes with a large number of files.
		/// </summary>
		public int MaxNumberFiles { get; set; } = 20;
	}
}
