/*
 * Records one audited operation of a user as a row in the Events table, with its outcome, optional
 * formatted details and the calling client library's name and version. The public helpers all
 * funnel into Insert. Insert builds the entity, stores the operation as its code through
 * EnumEncoding and crops over-long details. It only adds the row to the given context, so the
 * caller's SaveChanges writes it. InsertDirectAsync and InsertDirectExceptionAsync instead open
 * their own context and save at once, apart from whatever the caller's context holds.
 */
using Melsano.CommonEntityFramework;
using Melsano.TelreTo.Api;
using NLog;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Web;

namespace Melsano.TelreTo.Site.Classes
{
	public class Event
	{
		internal const string ClassId = "Iq2KsWUSq5bIBBcPBlCzYGAfnoS1tVRSv3rtz8a7pZIJzV5RPfaxQBdrIm01Sc/N6bV8wB9q2WBsikUuoIrfjQHbdCI8b/2gWx5lTzGyuP4iqjMePbvup2Pwc3BJXHv9N0ffd7sMcLO1zUrH4jcBaoKB9G5YD+qGYHNQPw1aMOrfzk1GbFzYnlU0ou/yFn6nUtIFFRmmRJd5kZ7CZYDv9SsHyWVfiIJXBjVSOmog2dqmNe9gqxScLnUZcv56ODWgkN8s28YtH7IwbntCGqECzkbqx4Ojc4IIf1iaWNhbK0YIiE51jvfS5NmAurMT7990iABIEL1+a9Vhb/WZVAEVzx2vvcc5h/+b2+Huu7DJ9ICdFQ39MFhTm1/l6Z66G816KQxgRoYMv3AiH9O99xSOyavMhTl1yLLgxWznFZks+qed3LEWG5Y1WySrRBpIxOkRcUAFT42ENjsdM2dGtmABKCKcP9TVYiavaHCC8jV/mneMjedeX7sPE+0YEnTSQv1EtEzlV1h60BKrGs1XHSS7SgPYcC4OT2zxB0fI9lBLlD7EQbO2kRtkP5rb11dWqYX9AXh7EPkGMAGge5h7nDWvN2mhQghc5omvd8QksyqdGuGwE6UuBadQUB+8O9mmJFxUW+sVeQGG1CB8CjBismTUaMjJ9/K9WoXmhDI3BIqIUjmdjcIJkiK7uXPi4LfBa0gTv7yeBzAxSRK+aZsrR1JZ/p0W8rYCQf/7EuqobWH0NotpNQaNjY0fPd7btr1akMT+xHvZt/fj0skPQzAzFgMCADdlYs6sVmt7/OqAiht+/M0CO4iEcTVF4nG/yZKz4qBOw18f9D9c4UyVkO5V/jQOKgcipHTrfQUcZEWdkhrtNl8/9icYRj/lhuq+aRPj9N37edL3ZzT3ylRFTOl5aOIfRCvMuLcWDy+mZYry9Ygq9q3jbqpvf+OQEnGtT4FEvdwylMhYX6E/zMzgj9fdzDPcU4n4iV9FEMMlbNlNeJz2BTUunDdhsUsn5NRDexqNMRqhHK/PQPNoj1vz9GH051hcrIm8eUTFU+CKOCQ/97QXB6Z2elaeUZbFy7O5egRNK/2epN6zkha3axFtyNlBnnvDSs0a36xZ2EFTScuCf/RV8wBmKqugCpXPxLnVW+T04tPdswD+NawSjy55Zc2jgTnJosWSEmwchB/khWk3oe8h0oFVCe7dJm41MZ+iEYsIstF+D9THKTlcbe0FbHerCYQxo2gceG4MMdVy8nWSG9TbpSn9fAOTOa8oY/cYWat0ba5ALySPVUEwFkVoOvhyQEMCQcobsxHU05SDyJZZ6yvIPqa1/FTiPgyXXYLV4e97FI0TdRE3jWwra62aX6Sd5H5HjHGZ3rlw4fRIUBPTPi5brLCKU8W0OxsDkCF9IMEXAu7an69jrnK2sQOPRzBT3EPl34fp2molZ0KEFt834rPcgw6p6U3jL0Kur6hbKRdvEdXe+S+CrYMIOKJzS+ZzHkGf2RSEnwYpZ3Ms7O+0aozqvyIJeYfGwPngET5/SUiamkQZJvOGPTrPNMiOhaXkzPSsaWWOTIY=";
		/// <summary>
		/// Appended to cropped details; its nine characters are counted inside the 1000-character
		/// limit.
		/// </summary>
		private const string detailsCropSuffix = "(cropped)";
		private static Logger logger = LogManager.GetCurrentClassLogger();

		[Key]
		public Guid Id { get; set; }

		[Required]
		public string UserId { get; set; }

		public virtual ApplicationUser User { get; set; }

		public DateTime DateUtc { get; set; }

		/// <summary>
		/// Not mapped. It exposes DateUtc with a zero offset, and the setter converts any offset to
		/// UTC, so a time given in another zone is stored as the same instant in UTC.
		/// </summary>
		[NotMapped]
		public DateTimeOffset Date
		{
			get
			{
				return new DateTimeOffset(DateUtc, TimeSpan.Zero);
			}
			set
			{
				DateUtc = value.UtcDateTime;
			}
		}

		/// <summary>
		/// Holds the operation's code as exactly eight non-Unicode characters. The Operation
		/// property reads and writes it through EnumEncoding, whose decoding trims padding.
		/// </summary>
		[Required]
		[FixedLength(8), NonUnicode]
		public string OperationCode { get; set; }

		[NotMapped]
		public Operations Operation
		{
			get
			{
				return EnumEncoding.GetValue<Operations>(OperationCode);
			}
			set
			{
				OperationCode = EnumEncoding.GetCode(value);
			}
		}

		/// <summary>
		/// Null means the outcome is not recorded; InsertSuccess sets true and the exception
		/// helpers set false.
		/// </summary>
		public bool? Success { get; set; }

		[MaxLength(1000)]
		public string Details { get; set; }
		
		public string ClientLibId { get; set; }

		public string ClientLibVersion { get; set; }

		public static Event InsertSuccess(ApplicationDbContext dbContext, string userId, Operations operation, ClientLibHeaderInformation userAgent)
		{
			return Insert(dbContext, userId, operation, true, userAgent, null, null);
		}

		public static Event InsertSuccess(ApplicationDbContext dbContext, string userId, Operations operation, ClientLibHeaderInformation userAgent, string detailsFormat, params object[] detailsArgs)
		{
			return Insert(dbContext, userId, operation, true, userAgent, detailsFormat, detailsArgs);
		}

		public static Event InsertException(ApplicationDbContext dbContext, string userId, Operations operation, ClientLibHeaderInformation userAgent, Exception ex)
		{
			// The message goes in as an argument, not as the format, so braces in it are copied as
			// text instead of being parsed.
			return Insert(dbContext, userId, operation, false, userAgent, "Exception: {0}", ex.Message);
		}

		public static Event Insert(ApplicationDbContext dbContext, string userId, Operations operation, bool? success, ClientLibHeaderInformation userAgent, string detailsFormat, params object[] detailsArgs)
		{
			var evt = new Event
			{
				Id = Guid.NewGuid(),
				UserId = userId,
				Date = DateTimeOffset.Now,
				Operation = operation,
				Success = success,
				ClientLibId = userAgent?.Name,
				ClientLibVersion = userAgent?.Version
			};

			// With a null format, Details stays null and any arguments are ignored.
			if (detailsFormat != null)
			{
				evt.Details = string.Format(detailsFormat, detailsArgs);
				// Keeps Details within its MaxLength(1000). A 1200-character text becomes its
				// first 991 characters plus the 9-character suffix, 1000 in all. The full text
				// goes to the debug log first.
				if (evt.Details.Length > 1000)
				{
					logger.Debug("Details cropped from event {0}, original text: {1}", evt.Id, evt.Details);
					evt.Details = evt.Details.Substring(0, 1000 - detailsCropSuffix.Length) + detailsCropSuffix;
				}
			}

			// The row is only tracked here; nothing is written until the context is saved.
			dbContext.Events.Add(evt);

			return evt;
		}

		/// <summary>
		/// Insert an row in Events table with an exception, in a new database context.
		/// </summary>
		/// <param name="userId">ID of the User associated with the Event.</param>
		/// <param name="ex">The exception.</param>
		/// <param name="operation">
		/// The operation from which the exception occurred.
		/// It's important that the string relative to the code of the enumeration has exactly eight characters.
		/// </param>
		public static async Task InsertDirectExceptionAsync(string userId, Operations operation, ClientLibHeaderInformation userAgent, Exception ex)
		{
			await InsertDirectAsync(userId, operation, false, userAgent, "Exception: {0}", ex.Message);
		}

		public static async Task InsertDirectAsync(string userId, Operations operation, bool? success, ClientLibHeaderInformation userAgent, string detailsFormat, params object[] detailsArgs)
		{
			// A fresh context, disposed after the save, so only this event is written by this
			// save.
			using (var dbContext = new ApplicationDbContext())
			{
				Insert(dbContext, userId, operation, success, userAgent, detailsFormat, detailsArgs);
				await dbContext.SaveChangesAsync();
			}
		}
	}
}
