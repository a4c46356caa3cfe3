using FendaVan.Servicos.Api.NotaryServices;
using System.Collections.Generic;

namespace FendaVan.Servicos.Api.NotaryRecords
{
    /// <summary>
    /// Returns the updated files along with the service status, which may change after the update.
    /// </summary>
    public class NotaryRecordUpdateFileResponse
    {
        /// <summary>
        /// The updated files
        /// </summary>
        public IEnumerable<ServiceFileModel> Files { get; set; }


        /// <summary>
        /// The new status of the service
        /// </summary>
        public NotaryServiceStatus Status { get; set; }
    }
}
