/*
 * Stores per-user transaction limits as Entity Framework rows that are replaced or retired by soft
 * deletion rather than removed. Each row keeps a UTC creation time, an eight-character type code,
 * optional limit, tolerance and warning percentages, and a parameter string. CreateAsync flags any
 * previous limit as deleted and adds the new row, and one SaveChangesAsync call then writes both
 * changes. DeleteAsync flags one row by its id and saves.
 */
using Melsano.CommonEntityFramework;
using Melsano.TelreTo.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Threading.Tasks;


namespace Melsano.TelreTo.Site.Classes {
	public class ApiTransactionLimits {

		[Key]
		public Guid Id { get; set; }


		/// <summary>
		/// UserId is column 0 and DateCreatedUtc is column 1 of the same composite index, so
		/// lookups by user and then by date can use it.
		/// </summary>
		[Index("IX_UserId_DateCreatedUtc", 1)]
		public DateTime DateCreatedUtc { get; set; }


		[NotMapped]
		public DateTimeOffset DateCreated {
			// The stored value is treated as UTC, so the offset is always zero.
			get { return new DateTimeOffset(DateCreatedUtc, TimeSpan.Zero); }
			// Any offset is converted to UTC before storing, so 10:00 at +02:00 is stored as
			// 08:00.
			set { DateCreatedUtc = value.UtcDateTime; }
		}


		[Index("IX_UserId_DateCreatedUtc", 0)]
		public string UserId { get; set; }

		public virtual ApplicationUser User { get; set; }


		[Required, FixedLength(8), NonUnicode]
		public string TypeCode { get; set; }


		/// <summary>
		/// This property is not mapped; it only translates to and from TypeCode through
		/// EnumEncoding.
		/// </summary>
		[NotMapped]
		public TransactionTypes Type {
			get { return EnumEncoding.GetValue<TransactionTypes>(TypeCode); }
			set { TypeCode = EnumEncoding.GetCode(value); }
		}

		[Required]
		public bool Deleted { get; set; }
		public DateTime? DateDeletedUtc { get; set; }


		[NotMapped]
		public DateTimeOffset? DateDeleted {
			get {
				if (DateDeletedUtc == null)
					return null;
				else
					return new DateTimeOffset(DateDeletedUtc.Value, TimeSpan.Zero);
			}
			// A null value stays null; any other value is converted to UTC as in DateCreated.
			set { DateDeletedUtc = value.HasValue ? new DateTime?(value.Value.UtcDateTime) : null; }
		}

		public string CreatedByUserId { get; set; }

		public virtual ApplicationUser CreatedByUser { get; set; }

		public string DeletedByUserId { get; set; }

		public virtual ApplicationUser DeletedByUser { get; set; }

		public int? Limit { get; set; }
		public int? TolerancePercentage { get; set; }
		public int? WarningPercentage { get; set; }
		public string Parameter { get; set; }


		public async static Task<ApiTransactionLimits> CreateAsync(ApplicationDbContext dbContext, string userId, string createdBy, string typeCode, string parameter, int? limit, int? tolerance, int? warning, ApiTransactionLimits oldLimit) {

			// The old limit is flagged as deleted by the creator of the new one, and nothing is
			// written until the save below.
			if (oldLimit != null) delete(dbContext, oldLimit.Id, createdBy);

			var newItem = dbContext.ApiTransactionLimits.Create();
			newItem.Id = Guid.NewGuid();
			newItem.UserId = userId;
			newItem.TypeCode = typeCode;
			newItem.Parameter = parameter;
			newItem.Limit = limit;
			newItem.TolerancePercentage = tolerance;
			newItem.WarningPercentage = warning;
			newItem.DateCreatedUtc = DateTime.UtcNow;
			newItem.Deleted = false;
			newItem.CreatedByUserId = createdBy;

			var entityCreated = dbContext.ApiTransactionLimits.Add(newItem);
			await dbContext.SaveChangesAsync();

			return entityCreated;
		}

		public async static Task DeleteAsync(ApplicationDbContext dbContext, string id, string deletedBy) {

			// new Guid throws a FormatException when the id is not a GUID string, so nothing is
			// flagged in that case.
			delete(dbContext, new Guid(id), deletedBy);
			await dbContext.SaveChangesAsync();
		}

		private static void delete(ApplicationDbContext dbContext, Guid id, string deletedBy) {

			// Find checks the entities the context already tracks before it queries the database.
			var toDelete = dbContext.ApiTransactionLimits.Find(id);

			toDelete.Deleted = true;
			toDelete.DeletedByUserId = deletedBy;
			toDelete.DateDeletedUtc = DateTime.UtcNow;

		}
	}

}
