/*
 * Request carrying the list of recipient addresses for a receipt email.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Receipts
{
	public class SendReceiptEmailRequest
	{
		public List<string> Recipients { get; set; }
	}
}
