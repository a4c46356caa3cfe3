/*
 * Records a stored terms-of-use version by its storage id and creation time.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class TermsOfUseVersion
    {
        public int Id { get; set; }
        public string StorageId { get; set; }

        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// Persisted as UTC: setting treats the value as having a zero offset.
        /// </summary>
        public DateTime CreationDateUtc
        {
            get => CreationDate.UtcDateTime;
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
