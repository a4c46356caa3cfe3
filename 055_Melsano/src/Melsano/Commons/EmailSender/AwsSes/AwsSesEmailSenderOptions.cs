/*
 * Settings for sending mail through Amazon SES: the region, several credential sources, the sender
 * address and optional SDK logging switches.
 */
namespace Melsano.Commons.EmailSender.AwsSes
{
	public class AwsSesEmailSenderOptions
	{
		public string Region { get; set; }

		public string AccessKey { get; set; }
		public string SecretKey { get; set; }
		public string InstanceProfileRole { get; set; }
		public bool AssumeRoleWithWebIdentity { get; set; }

		public string SenderAddress { get; set; }
		
		/// <summary>
		/// A null value leaves the SDK's own logging default in place.
		/// </summary>
		public bool? LogResponse { get; set; }
		public bool? LogMetrics { get; set; }
	}
}
