using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{

    /// <summary>
    /// Represents a timestamping service (AC-Timestamp in Brazil)
    /// </summary>
    public class TimestampProvider : IConfigurableEntity
    {
        /// <summary>
        /// Version 7 UUID identifier
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        /// <summary>
        /// Code name of the provider indicated in the request
        /// </summary>
        [Required, MaxLength(50)]
        public string Name { get; set; }

        /// <summary>
        /// Human friendly name of the provider, to be shown on admin pages
        /// </summary>
        [MaxLength(100)]
        public string DisplayName { get; set; }

        /// <summary>
        /// These are the calls made to this provider, each linked back through
        /// TimestampProviderCall.ProviderId.
        /// </summary>
        public List<TimestampProviderCall> Calls { get; set; }
    }
}
