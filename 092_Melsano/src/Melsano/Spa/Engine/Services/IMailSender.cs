using System.Collections.Generic;
using System.Net.Mail;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Defines a public API to send an email.
	/// </summary>
	public interface IMailSender
	{
		/// <summary>
		/// Sends an email.
		/// </summary>
		Task SendAsync(string toAddress, string subject, string body, bool isBodyHtml, List<Attachment> attachments = null, List<string> replyToAddresses = null, string senderName = null);
	}
}
