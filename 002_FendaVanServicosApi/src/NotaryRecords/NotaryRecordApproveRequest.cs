/*
 * Approval input: the record draft text plus any accompanying uploaded files.
 */
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.NotaryRecords
{
    public class NotaryRecordApproveRequest
    {
        public string RecordDraft { get; set; }
        public List<UploadModel> Files { get; set; }
    }
}
