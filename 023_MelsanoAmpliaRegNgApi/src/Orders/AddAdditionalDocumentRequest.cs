/*
 * Request carrying uploaded files; Required rejects a null list but not an empty one.
 */
using Melsano.Spa.Api;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api.Orders
{
	public class AddAdditionalDocumentRequest
	{
		[Required]
		public List<UploadModel> Files { get; set; }
	}
}
