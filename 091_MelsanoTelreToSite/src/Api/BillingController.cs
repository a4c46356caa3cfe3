/*
 * Builds an admin-only report of API usage that has not yet been invoiced, with one summary per
 * user. The database first counts successful and failed transactions for each user and type code.
 * The results are then grouped again in memory by user. Each user's rows are spread across seven
 * fixed type-code slots, and a grand total is added. A type code outside those seven does not
 * appear in any slot or in the total.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Billing;
using Melsano.TelreTo.Site.Classes;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Description;
using System.Web.Http.Filters;

namespace Melsano.TelreTo.Site.Api {
	public class BillingController : BaseApiController {

		[ClaimsAuthorization("IsAdmin", "True")]
		[Route("Api/Billing"), HttpGet]
		[ResponseType(typeof(List<BillingSummary>))]
		public async Task<IHttpActionResult> List() {
			// Any failure, whether in the query or in building the summaries, becomes a 500
			// response that carries the exception.
			try {
				var billings = await getBillingsAsync();
				return Ok(billings);
			} catch (Exception ex) {
				return InternalServerError(ex);
			}
		}

		private async Task<List<BillingSummary>> getBillingsAsync() {
			// Only rows with no InvoiceId are counted. TypeCode is trimmed so that padded stored
			// codes still match the encoded constants used below. Each row counts toward exactly
			// one of Errors or Successes.
			var transactions = from t in OwinDbContext.ApiTransactions
							   where !t.InvoiceId.HasValue
							   group t by new { t.User, t.TypeCode } into n
							   select new { n.Key.User.Id, n.Key.User.CustomerId, n.Key.User.UserName, TypeCode = n.Key.TypeCode.Trim(), Errors = n.Sum(e => e.Success ? 0 : 1), Successes = n.Sum(e => e.Success ? 1 : 0) };

			// The query runs against the database here, and all grouping after this point happens
			// in memory.
			var fo = await transactions.ToListAsync();
			var finalObj = new List<BillingSummary>();

			// Each user can have several rows, one per type code. This grouping collects them so
			// that each user produces exactly one summary.
			var billingSummaries = from te in fo
								   group te by new { te.Id, te.UserName, te.CustomerId } into n
								   select n;
			foreach (var be in billingSummaries) {
				var billingSummary = new BillingSummary() {
					Id = be.Key.Id,
					UserName = be.Key.UserName,
					CustomerId = be.Key.CustomerId
				};
				// When the user has no row for a type, FirstOrDefault yields null. The
				// null-conditional access then passes null to fillCountEntry, which records the
				// slot as 0/0.
				billingSummary.nOpenSig = fillCountEntry(be.Where(e => e.TypeCode.Equals(openSig)).FirstOrDefault()?.Successes, be.Where(e => e.TypeCode.Equals(openSig)).FirstOrDefault()?.Errors);
				billingSummary.nAuths = fillCountEntry(be.Where(e => e.TypeCode.Equals(auth)).FirstOrDefault()?.Successes, be.Where(e => e.TypeCode.Equals(auth)).FirstOrDefault()?.Errors);
				billingSummary.nCADES = fillCountEntry(be.Where(e => e.TypeCode.Equals(cadesSig)).FirstOrDefault()?.Successes, be.Where(e => e.TypeCode.Equals(cadesSig)).FirstOrDefault()?.Errors);
				billingSummary.nPADES = fillCountEntry(be.Where(e => e.TypeCode.Equals(padesSig)).FirstOrDefault()?.Successes, be.Where(e => e.TypeCode.Equals(padesSig)).FirstOrDefault()?.Errors);
				billingSummary.nTimestamps = fillCountEntry(be.Where(e => e.TypeCode.Equals(timestamp)).FirstOrDefault()?.Successes, be.Where(e => e.TypeCode.Equals(timestamp)).FirstOrDefault()?.Errors);
				billingSummary.nXADES = fillCountEntry(be.Where(e => e.TypeCode.Equals(xmlSig)).FirstOrDefault()?.Successes, be.Where(e => e.TypeCode.Equals(xmlSig)).FirstOrDefault()?.Errors);
				billingSummary.nPdfMarks = fillCountEntry(be.Where(e => e.TypeCode.Equals(pdfMarks)).FirstOrDefault()?.Successes, be.Where(e => e.TypeCode.Equals(pdfMarks)).FirstOrDefault()?.Errors);
				// The total is the sum of the seven slots. For example, three successful and one
				// failed authentication plus two successful PAdES operations give Success 5 and
				// Fail 1.
				billingSummary.Total = new CountEntry() {
					Fail = billingSummary.nOpenSig.Fail + billingSummary.nAuths.Fail + billingSummary.nCADES.Fail + billingSummary.nPADES.Fail + billingSummary.nTimestamps.Fail + billingSummary.nXADES.Fail + billingSummary.nPdfMarks.Fail,
					Success = billingSummary.nOpenSig.Success + billingSummary.nAuths.Success + billingSummary.nCADES.Success + billingSummary.nPADES.Success + billingSummary.nTimestamps.Success + billingSummary.nXADES.Success + billingSummary.nPdfMarks.Success
				};
				finalObj.Add(billingSummary);
			}

			return finalObj;
		}

		/// <summary>
		/// A missing count is treated as zero, so every slot always holds a CountEntry.
		/// </summary>
		private CountEntry fillCountEntry(int? successes, int? errors) {
			return new CountEntry() {
				Fail = errors ?? 0,
				Success = successes ?? 0
			};
		}

		/// <summary>
		/// These are the type codes that the trimmed TypeCode values are compared against. The
		/// comparison is an exact, case-sensitive match.
		/// </summary>
		string openSig = EnumEncoding.GetCode(TransactionTypes.OpenSignature);
		string auth = EnumEncoding.GetCode(TransactionTypes.Authentication);
		string cadesSig = EnumEncoding.GetCode(TransactionTypes.Ades);
		string padesSig = EnumEncoding.GetCode(TransactionTypes.PadesOperations);
		string timestamp = EnumEncoding.GetCode(TransactionTypes.Timestamp);
		string xmlSig = EnumEncoding.GetCode(TransactionTypes.Xml);
		string pdfMarks = EnumEncoding.GetCode(TransactionTypes.PdfMarks);
	}
}
