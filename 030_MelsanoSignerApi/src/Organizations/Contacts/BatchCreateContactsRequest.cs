/*
 * Batch contact creation request with a required type, a list of create requests and an upload id
 * string.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Organizations.Contacts
{
	public class BatchCreateContactsRequest
	{
		[Required]
		public BatchCreateContactsType Type { get; set; }
		public List<CreateContactRequest> Contacts { get; set; }
		public string UploadId { get; set; }
	}
}
