/*
 * File changes in one request: uploads to add and Guid ids to delete, both lists marked required.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api
{
    public class UpdateFilesRequest
    {
        [Required]
        public List<UploadModel> Add { get; set; }

        [Required]
        public List<Guid> Delete { get; set; }
    }
}
