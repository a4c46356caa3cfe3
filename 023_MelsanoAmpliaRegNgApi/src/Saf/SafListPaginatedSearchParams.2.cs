using DataAnnotations = System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;
using System;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Saf
{
    /// <summary>
    /// Paginated search for SAF occurrences. It adds occurrence, order and date filters to the
    /// validation search parameters.
    /// </summary>
    public class SafListPaginatedSearchParams : ValidationSafListPaginatedSearchParams
    {
        [DataAnnotations.MaxLength(50)]
        public string OrderNumber { get; set; }

        /// <summary>
        /// Indicador para considerar ocorrências sem fotos (default: false).
        /// </summary>
        public bool AllowPhotoless { get; set; }
        
        /// <summary>
        /// Número da ocorrência.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Se retorna ocorrências com informantes pendentes de sincronização.
        /// </summary>
        public bool? PendingSync { get; set; }

        /// <summary>
        /// Se retorna ocorrências com informantes pendentes de processamento pelo appliance.
        /// </summary>
        public bool? PendingProcess { get; set; }

        /// <summary>
        /// Only the calendar date is used here, with no time or offset; the pair limits the
        /// occurrence date range.
        /// </summary>
        [NoTimeZone]
        [DateOnly]
        public DateTime? StartDate { get; set; }

        [NoTimeZone]
        [DateOnly]
        public DateTime? EndDate { get; set; }
    }
}
