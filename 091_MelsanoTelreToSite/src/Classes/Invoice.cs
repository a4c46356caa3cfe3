/*
 * Entity for a user's invoice, which groups that user's API transactions up to a cut-off date.
 * CreateDirectAsync inserts the invoice and, in the same database transaction, attaches every not
 * yet invoiced transaction of the user dated before MaxDate. DeleteDirectAsync removes an invoice
 * through the spDeleteInvoice stored procedure. Both methods raise the context's command timeout
 * for the call and restore it afterwards.
 */
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Threading.Tasks;
using System.Web;

namespace Melsano.TelreTo.Site.Classes
{
	public class Invoice
	{
		[Key]
		public Guid Id { get; set; }

		[Required]
		public string UserId { get; set; }

		public virtual ApplicationUser User { get; set; }

		public virtual ICollection<ApiTransaction> Transactions { get; set; }

		public DateTime DateCreatedUtc { get; set; }

		[NotMapped]
		public DateTimeOffset DateCreated
		{
			get
			{
				return new DateTimeOffset(DateCreatedUtc, TimeSpan.Zero);
			}
			set
			{
				DateCreatedUtc = value.UtcDateTime;
			}
		}

		/// <summary>
		/// Exclusive cut-off: transactions dated exactly at MaxDate stay uninvoiced and remain
		/// available for a later invoice.
		/// </summary>
		public DateTime MaxDateUtc { get; set; }

		[NotMapped]
		public DateTimeOffset MaxDate
		{
			get
			{
				return new DateTimeOffset(MaxDateUtc, TimeSpan.Zero);
			}
			set
			{
				MaxDateUtc = value.UtcDateTime;
			}
		}
		
		public static async Task<Invoice> CreateDirectAsync(ApplicationDbContext dbContext, string userId, DateTimeOffset maxDate)
		{
			int timeout;
			// A missing or non-numeric InvoiceCreationTimeoutSeconds setting falls back to 300
			// seconds; a setting of "600" gives 600.
			if (!int.TryParse(ConfigurationManager.AppSettings["InvoiceCreationTimeoutSeconds"] ?? "", out timeout))
			{
				timeout = 300;
			}

			// ensure that the invoice can be created even if the database is processing a COSTLY query
			var originalTimeout = dbContext.Database.CommandTimeout;
			try
			{
				dbContext.Database.CommandTimeout = timeout;
				using (var transaction = dbContext.Database.BeginTransaction())
				{
					var invoice = dbContext.Invoices.Create();
					invoice.Id = Guid.NewGuid();
					invoice.UserId = userId;
					invoice.MaxDate = maxDate; // store in UTC
					invoice.DateCreated = DateTimeOffset.Now;

					dbContext.Invoices.Add(invoice);
					// The UPDATE below points rows at this Id, so the invoice row is saved first,
					// inside the same transaction.
					await dbContext.SaveChangesAsync();

					var idParam = new SqlParameter("@Id", invoice.Id) { DbType = DbType.Guid };
					var userIdParam = new SqlParameter("@UserId", userId) { DbType = DbType.String };
					var maxDateParam = new SqlParameter("@MaxDate", maxDate.UtcDateTime) { DbType = DbType.DateTime };

					await dbContext.Database.ExecuteSqlCommandAsync("UPDATE ApiTransactions SET InvoiceId = @Id WHERE InvoiceId IS NULL AND UserId = @UserId AND DateUtc < @MaxDate",
						idParam, userIdParam, maxDateParam);

					// Reached only if both statements succeed. An exception before it leaves the
					// transaction uncommitted, and disposing it rolls back both the invoice and
					// the assignments.
					transaction.Commit();
					return invoice;
				}
			}
			finally
			{
				// Restores the timeout even on failure, because the caller's context may be used
				// again afterwards.
				dbContext.Database.CommandTimeout = originalTimeout;
			}
		}

		public async Task DeleteDirectAsync(ApplicationDbContext dbContext)
		{
			int timeout;
			if (!int.TryParse(ConfigurationManager.AppSettings["InvoiceCreationTimeoutSeconds"] ?? "", out timeout))
			{
				timeout = 300;
			}

			var originalTimeout = dbContext.Database.CommandTimeout;
			try
			{
				dbContext.Database.CommandTimeout = timeout;
				// On Npgsql, spDeleteInvoice is called as a function with SELECT and an EF
				// positional parameter; other providers get EXEC with a SqlParameter.
				if (ApplicationDbContext.ProviderName == "Npgsql")
				{
					await dbContext.Database.ExecuteSqlCommandAsync("SELECT dbo.spDeleteInvoice({0})", Id);
				}
				else
				{
					// Use the spDeleteInvoice() stored procedure because it's optimized for these kinds of queries (transactions are a LOT slower)
					var invoiceIdParam = new SqlParameter("@Id", this.Id) { DbType = DbType.Guid };
					await dbContext.Database.ExecuteSqlCommandAsync("EXEC dbo.spDeleteInvoice @Id", invoiceIdParam);
				}
			}
			finally
			{
				dbContext.Database.CommandTimeout = originalTimeout;
			}
		}
	}
}
