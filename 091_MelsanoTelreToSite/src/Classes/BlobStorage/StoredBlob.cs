using Melsano.CommonEntityFramework;
using Melsano.TelreTo.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Classes.BlobStorage {
    /// <summary>
    /// Represents a single blob in the database.
    /// </summary>
    public class StoredBlob {

        /// <summary>
        /// The value of this constant is not interpreted by any code in this file.
        /// </summary>
        internal const string ClassId = "xa7ZVXVlMJ15iWFv21XmfozT3VUN2xRHF88R1GJx7KABbwOjacmqOSVhRdBkZYXVHte/jBsInSvcHmV/OTTPV1V6W+esIe5HJkUtxHAm4BTTvP7lJwNZHYakHymUgCnpWHQNGDtaKsjxedyvS4iUeD/5I5OgFOB5qBHolfj8PEBggirMUN4awwHTuXMAbo/HAyuYfaSc4XYF3txB9ytAp0dEkYlSNbPriveTraDliRIGWWtRZHw6wV1iPfO5O/4N6RjuxB5oVxKfLeoh1mEUnPj+A1vH2NrEgavXeIR8uCzvDRG+n1vnPDkEItZFXQFU+CmhCVprqjlE+AAXvcXCgmJni35BQ53DODJ5tKpHPmgBtQLS9KvXmW52gUF64HwQc5G3fr9jRHLZx+CFGL9KXrPweIgdmucQfxK5mEB7htHEmj3YfylX5kKK7Yqsj/1UERNiQx/RULt2rCKp+mTKfZKYCgtE0TfqCx2no0C43cVV0JRWs9UqPWIem6WGFLJ/MFyzqrg7yBMQamJFQjxycRx+yfJ1mw842R+qkSnlYa0W96j+1cSFCtUnT7SNcSDSuWEqw8p+r6rrimZ2fV2PIheMwPtSM6XE6cbxta/SLmqo6k14QoxPEZErdPW7ayCaNYAyfBXvkOmaj01BWvCoCQDKM7eWs3jZ/dBYR8sVgcCBhnOboPX0vWQUZUV7mwtanNGmboM6P21w2SdtNvJcfugOlkWfjvWHoWh5E4phW49cKdzDpJKtZxemNu+f1VnU/rH8hzklKravn0yFbPar2ZyiFKAaoriXcMPN2M/4dYXBEuSlO+K5Oee7BFSs8XIy061+MP/lKuH0jsH/cgptrd8l5P/V5bbGpkoyONcz1EEHze+4BzTBg1MWv12hDahwelJbH1C1+U5iLlgQnHkgDph/yxEb0GwKD88/ZT5Mm9B6+Ft6odGR3Nb4oSz4daVMIsRJcS9fTF89okUGMd4AQ1PJbsCuyZzIYNsMqVD2Sptl0CCYa16x0FBm6XErQTcge0WcuJeRPvxs9o3+mSc+NV/TuHx5wtWmViRQLdzMNd5NdQqzxLjX2Hv5dGhQUou8FIyvDII+a03HHv8+otqaep+oGm9sPFy92mgwlNtDIi/z0HiRQ19u6GC4Avu4ZT7Voui/24WNfhrji9PRApqBqdyZ/TEKAvb19pvBwdje/Cq9bhRjPEiFi8IwB7B1oE8r7S38Lb0KFmYVjR9oHKnAMarZmDddNiYcxezKQldjeZFeVIQKt6D2uUkQuROmqtOk+N0O/44HJePibsdyEunbPwWdonWYdsB2h7r6pU+HCuEAaBOVX2j0q33Fu6hL7l8WhX/aJbIlAHiVXju1GN8qyoJI7NVQaMnmubvF2Oi0+vD2U8y9kDtWP8BYzn162PbtJD3slpXocggX8SRd1TBvh3mW3G7B/WkNuiGNIWSacl+pKHraPETLKCavCZnqwRH3Ix3g9CUxpqUZDKeiVhL8nYl/2pnNr+jzfbMg9KIxt1iTy5/s0wJYlCJaA1ObsAkT5aGsqbhBJz1irTMCjcQKuKSfaY5Uv+wE=";

        /// <summary>
        /// The ID of the blob.
        /// </summary>
        [Key]
        public Guid Id { get; set; }

        /// <summary>
        /// The state of the blob.
        /// 
        /// [Implementation note] Cannot be an enum type because it's not supported by the Entity
        /// Framework 5.
        /// </summary>
        [Required]
        [FixedLength(1)]
        [NonUnicode]
        public string StateCode { get; set; }

        /// <summary>
        /// The size of the blob (can be larger than 2 GB)
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// The date when the blob was created (UTC, if known)
        /// </summary>
        public DateTime CreatedUtc { get; set; }

        /// <summary>
        /// The point in time when the blob will expire.
        /// </summary>
        public DateTime? KeepAliveUntilUtc { get; set; }

        /// <summary>
        /// The reference count.
        /// </summary>
        /// <remarks>
        /// If greater than zero, the blob will not be deleted by the cleanup process.
        /// </remarks>
        [ConcurrencyCheck]
        public int ReferenceCount { get; set; }

        /// <summary>
        /// A description of the blob for consumption by administrators.
        /// </summary>
        [MaxLength(100)]
        public string Details { get; set; }

        /// <summary>
        /// The optional filename of the blob.
        /// </summary>
        [MaxLength(100)]
        public string Filename { get; set; }

        /// <summary>
        /// The optional MIME type of the blob.
        /// </summary>
        [MaxLength(64)]
        public string MimeType { get; set; }

        /// <summary>
        /// A ticket for uploading the blob, generated when the upload starts and cleared when it
        /// ends.
        /// </summary>
        [MaxLength(200)]
        public string UploadTicket { get; set; }

        /// <summary>
        /// Nullable part number with no reader here; null means no part has been recorded.
        /// </summary>
        public int? TruncatedPart { get; set; }

        /// <summary>
        /// The IV for the blob if the content is encrypted.
        /// </summary>
        [FixedLength(12)]
        public byte[] IV { get; set; }

        #region [ Not mapped ]

        /// <summary>
        /// The date when the blob was created.
        /// </summary>
        /// <remarks>
        /// Ignored by the DB, +00:00 timezone.
        /// </remarks>
        [NotMapped]
        public DateTimeOffset Created {
            // CreatedUtc is read as UTC regardless of its Kind, so the offset is always +00:00.
            get { return new DateTimeOffset(CreatedUtc, TimeSpan.Zero); }
            // Any incoming offset is normalized away, e.g. 10:00-03:00 is stored as 13:00.
            set { CreatedUtc = value.UtcDateTime; }
        }

        /// <summary>
        /// The point in time when the blob will expire.
        /// </summary>
        /// <remarks>
        /// Ignored by the DB, +00:00 timezone.
        /// </remarks>
        [NotMapped]
        public DateTimeOffset? KeepAliveUntil {
            get {
                // A null stored value maps to no expiry rather than to a default date.
                if (KeepAliveUntilUtc == null) {
                    return null;
                } else {
                    return new DateTimeOffset(KeepAliveUntilUtc.Value, TimeSpan.Zero);
                }
            }
            // Passing null clears the stored expiry; otherwise the value is converted to UTC
            // first.
            set { KeepAliveUntilUtc = value?.UtcDateTime; }
        }

        /// <summary>
        /// The state of the blob.
        /// </summary>
        /// <remarks>
        /// [Implementation note] Not stored directly in the DB because it's not supported by the
        /// Entity Framework 5.
        /// </remarks>
        [NotMapped]
        public StoredBlobState State {
            // Round-trips through the one-character code in StateCode, which the database column
            // holds.
            get { return EnumEncoding.GetValue<StoredBlobState>(StateCode); }
            set { StateCode = EnumEncoding.GetCode(value); }
        }

        /// <summary>
        /// Whether the blob is ready for download.
        /// </summary>
        [NotMapped]
        public bool IsReady {
            get { return State == StoredBlobState.Ready; }
        }

        /// <summary>
        /// Creates a new stored blob in the database.
        /// </summary>
        /// <param name="dbContext">The blob storage database to create the blob in.</param>
        /// <returns>The stored blob.</returns>
        public static StoredBlob Create(IBlobStoreContext dbContext) {
            // Creating through the DbSet lets Entity Framework hand back a proxy type if one is
            // configured.
            var blob = dbContext.StoredBlobs.Create();
            blob.Id = Guid.NewGuid();
            blob.Created = DateTimeOffset.UtcNow;
            // A new blob starts unreferenced, so cleanup may remove it once it is no longer kept
            // alive.
            blob.ReferenceCount = 0;
            // Blobs start in Creating and so IsReady stays false until the state is changed
            // elsewhere.
            blob.State = StoredBlobState.Creating;
            blob.Size = 0;
            // The blob is only added to the context; nothing is written until the caller saves
            // changes.
            return dbContext.StoredBlobs.Add(blob);
        }

        /// <summary>
        /// Increments the reference count. This will prevent the cleanup process from deleting the
        /// blob.
        /// </summary>
        public void RegisterReference() {
            // ReferenceCount is a concurrency token, so two contexts incrementing the same row
            // make the second save fail instead of losing a count.
            ReferenceCount = ReferenceCount + 1;
        }

        /// <summary>
        /// Decrements the reference count. This will allow the cleanup process to delete the blob.
        /// </summary>
        public void ReleaseReference() {
            // No lower bound is enforced here; releasing more than was registered yields a
            // negative count.
            ReferenceCount = ReferenceCount - 1;
        }

        /// <summary>
        /// Sets the KeepAlive date based on the current time.
        /// </summary>
        public void SetKeepAliveFromNow(TimeSpan? period) {
            // A null period makes the sum null, which clears KeepAliveUntil instead of setting a
            // time.
            KeepAliveUntil = DateTimeOffset.UtcNow + period;
        }

        #endregion
    }
}
