/*
 * Opens a notary record. Record type and description are required, while the uploaded file list
 * carries no Required attribute.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace FendaVan.Servicos.Api.NotaryRecords
{
    public class CreateNotaryRecordRequest
    {
        [Required]
        public string RecordType { get; set; }

        [Required]
        public string RecordDescription { get; set; }

        public List<UploadModel> Files { get; set; }
    }
}
