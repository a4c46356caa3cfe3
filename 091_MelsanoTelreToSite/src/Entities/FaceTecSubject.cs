/*
 * Entity record tying a biometric subject to its enrollment session, optional current face map and
 * monthly transaction, and lists of authentication sessions and face maps. The offset-based update
 * time is not mapped; its UTC DateTime twin is the persisted column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public class FaceTecSubject
    {
        /// <summary>
        /// The key is not database-generated, so every new row needs its Id assigned before saving.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }
        public Guid BioSubjectId { get; set; }
        public BioSubject BioSubject { get; set; } = default!;
        public Guid EnrollmentId { get; set; }
        public FaceTecSession Enrollment { get; set; } = default!;
        public Guid? CurrentFaceMapId { get; set; }
        public FaceTecFaceMap? CurrentFaceMap { get; set; }
        public Guid? CurrentLiveness3dMonthlyUserTransactionId { get; set; }
        public Transaction? CurrentLiveness3dMonthlyUserTransaction { get; set; }
        public List<FaceTecSession>? Authentications { get; set; }
        public List<FaceTecFaceMap>? FaceMaps { get; set; }
        [NotMapped]
        public DateTimeOffset DateUpdated { get; set; }
        public DateTime DateUpdatedUtc
        {
            get { return DateUpdated.UtcDateTime; }
            // The incoming value is treated as UTC whatever its Kind, so 09:00 becomes
            // 09:00+00:00.
            set { DateUpdated = new DateTimeOffset(value, TimeSpan.Zero); }
        }
    }
}
