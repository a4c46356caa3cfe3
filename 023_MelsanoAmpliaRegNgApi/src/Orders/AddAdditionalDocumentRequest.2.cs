/*
 * Request body holding a list of uploaded files; [Required] rejects a null list, but an empty list
 * still passes.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class AddAdditionalDocumentRequest
    {
        [Required]
        public List<UploadModel> Files { get; set; }
    }
}
