/*
 * Lists uploads to add and file ids to delete. Both lists are required, which rejects null but
 * accepts an empty list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api
{
    public class UpdateFilesRequest
    {
        [Required]
        public List<UploadModel> Add { get; set; }
        [Required]
        public List<Guid> Delete { get; set; }
    }
}
