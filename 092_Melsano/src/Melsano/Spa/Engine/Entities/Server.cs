using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Spa.Engine.Entities
{
    public class Server
    {
        /// <summary>
        /// GUID assigned to this server instance
        /// Different instances can have the same name, but must have different Guids
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        /// <summary>
        /// Friendly name of the server
        /// </summary>
        [Required]
        [MaxLength(300)]
        public string Name { get; set; }

        [NotMapped]
        public DateTimeOffset StartDate { get; set; }

        /// <summary>
        /// Stored as UTC; the offset of StartDate is dropped on save and read back as zero.
        /// </summary>
        public DateTime StartDateUtc
        {
            get => StartDate.UtcDateTime;
            set => StartDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// For watchdog to detect application instances that need restarted
        /// </summary>
        [NotMapped]
        public DateTimeOffset LastHeartbeat { get; set; }

        /// <summary>
        /// Stored as UTC so heartbeats from servers in different time zones compare directly.
        /// </summary>
        public DateTime LastHeartbeatUtc
        {
            get => LastHeartbeat.UtcDateTime;
            set => LastHeartbeat = new DateTimeOffset(value, TimeSpan.Zero);
        }

        /// <summary>
        /// For self-managed servers to detect failures and notify the watchdog
        /// </summary>
        public bool IsHealthy { get; set; }

        [Required]
        [MaxLength(100)]
        public string FailedHealthCheck { get; set; }
    }
}
