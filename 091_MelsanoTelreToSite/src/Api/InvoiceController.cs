/*
 * Exposes invoice endpoints for creating, reading, listing and deleting a user's invoices through
 * the shared OwinDbContext and UserManager from BaseApiController. Creation and deletion are
 * limited to admins by claim, while the read actions check in code that the caller is an admin or
 * owns the data. Both create actions first look for an existing invoice with the same user and
 * MaxDate in UTC: the first rejects the duplicate, the second returns the existing invoice
 * instead. Each action logs at its start and end through one static logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.TelreTo.Api;
using System.Threading.Tasks;
using System.Data.Entity;
using Melsano.TelreTo.Api.Invoice;
using Melsano.TelreTo.Site.Classes;
using Microsoft.AspNet.Identity;
using NLog;
using WebApiThrottle;
using Net = System.Net;

namespace Melsano.TelreTo.Site.Api {
	[RouteAttribute("Api/Invoices")]
	public class InvoiceController : BaseApiController {

		private static Logger logger = LogManager.GetCurrentClassLogger();

		// For admin users only.
		[ClaimsAuthorization("IsAdmin", "True")]
		[ResponseType(typeof(InvoiceModel))]
		[RouteAttribute("Api/Users/{UserId}/Invoices")]
		[HttpPost]
		public async Task<IHttpActionResult> Post(string userId, InvoicePostRequest request) {
			// The interpolated UserId is the signed-in caller from the base controller, while
			// userId is the route value naming the invoice owner.
			logger.Debug($"Action started: POST Api/Invoices -- userId: {UserId}, request.UserId: {userId}");

			var user = await UserManager.FindByIdAsync(userId);
			if (user == null) {
				logger.Info($"User not found: POST Api/Invoices -- request.UserId: {userId}");
				// Nothing is created for an unknown user; the caller gets 404 before any invoice
				// lookup.
				return NotFound();
			}

			// need to be different from all other invoices...
			if (await OwinDbContext.Invoices.AnyAsync(i => i.UserId == user.Id && i.MaxDateUtc == request.MaxDate.UtcDateTime)) {
				// Comparing through UtcDateTime lets offsets that name the same moment match, so
				// 14:00 at +02:00 conflicts with a stored 12:00 UTC.
				throw new TelreToException(ErrorCodes.InvoiceMaxDateConflicts);
			}

			var invoice = await Invoice.CreateDirectAsync(OwinDbContext, user.Id, request.MaxDate);

			var model = invoice.ToModel(OwinDbContext);

			var location = new Uri(Request.RequestUri, $"/Api/Invoices/{model.Id}");

			logger.Trace($"Action ended: POST Api/Invoices -- userId: {UserId}, request.UserId: {userId}");
			return Created(location, model);
		}

        // For admin users only.
        [ClaimsAuthorization("IsAdmin", "True")]
        [ResponseType(typeof(InvoicePostResponse))]
		[RouteAttribute("Api/v2/Users/{UserId}/Invoices")]
		[HttpPost]
		public async Task<IHttpActionResult> PostV2(string userId, InvoicePostRequest request)
        {
            logger.Debug($"Action started: POST Api/v2/Invoices -- userId: {UserId}, request.UserId: {userId}");

            var user = await UserManager.FindByIdAsync(userId);
            if (user == null) {
                logger.Info($"User not found: POST Api/v2/Invoices -- request.UserId: {userId}");
                return NotFound();
            }

            var response = new InvoicePostResponse();

            // Unlike Post, a duplicate user and UTC MaxDate is not an error: the matching invoice
            // is returned with Created false, so repeating the request does not create a second
            // invoice.
            var invoice = await OwinDbContext.Invoices.FirstOrDefaultAsync(i => i.UserId == user.Id && i.MaxDateUtc == request.MaxDate.UtcDateTime);
            if (invoice != null) {
                response.Created = false;

            } else {
                invoice = await Invoice.CreateDirectAsync(OwinDbContext, user.Id, request.MaxDate);
                response.Created = true;
            }

            response.Invoice = invoice.ToModel(OwinDbContext);

            logger.Trace($"Action ended: POST Api/v2/Invoices -- userId: {UserId}, request.UserId: {userId}");

            // Both branches answer 200 with the same wrapper, so callers tell a new invoice from
            // an existing one by response.Created rather than by status code.
            return Ok(response);
        }


        [ResponseType(typeof(InvoiceModel))]
		[RouteAttribute("Api/Invoices/{id}")]
		[HttpGet]
		public async Task<IHttpActionResult> Get(Guid id) {

			logger.Debug($"Action started: GET Api/Invoices/{id} -- userId: {UserId}");

			var invoice = await OwinDbContext.Invoices.FindAsync(id);
			if (invoice == null) {
				logger.Info($"Invoice not found: GET Api/Invoices/{id}");
				return NotFound();
			}
			// Admins may read any invoice, and other callers only their own; the invoice is loaded
			// first, so a missing id gives 404 even for a caller who would be refused.
			if (!IsAdmin && invoice.UserId != UserId) {
				logger.Info($"Unauthorized access to another user's invoice: GET Api/Invoices/{id} -- logged in userId: {UserId} userId: {invoice.UserId}");
				return Unauthorized();
			}
			var model = invoice.ToModel(OwinDbContext);

			logger.Debug($"Action ended: GET Api/Invoices/{id} -- userId: {UserId}");

			return Ok(model);
		}

		[ResponseType(typeof(IEnumerable<InvoiceSummary>))]
		[RouteAttribute("Api/Invoices")]
		[HttpGet]
		public async Task<IHttpActionResult> Get() {

			logger.Debug("Action started: GET Api/Invoices -- userId: " + UserId);

			// ToSummary runs in memory on the materialized list, and sorting uses the summary's
			// MaxDate; a user with no invoices gets an empty list.
			var invoices = await OwinDbContext.Invoices.Where(i => i.UserId == UserId).ToListAsync();
            var result = invoices
                .Select(i => {
                    var model = i.ToSummary();
                    return model;
                })
                .OrderBy(i => i.MaxDate)
                .ToList();

            logger.Debug("Action ended: GET Api/Invoices -- userId: " + UserId);

            return Ok(result);
		}


		[ResponseType(typeof(IEnumerable<InvoiceSummary>))]
		[RouteAttribute("Api/Users/{id}/Invoices")]
		[HttpGet]
		public async Task<IHttpActionResult> ListOfUser(string id) {

			logger.Debug("Action started: GET Api/Invoices -- userId: " + id);
			
			// The same owner-or-admin rule as the single-invoice read, but checked before any
			// query, so a refused caller never touches the database.
			if (!IsAdmin && id != UserId) { 
				logger.Info("Unauthorized access to another user's invoice: GET Api/Invoices -- logged in userId: " + UserId + " userId: " + id);
				return Unauthorized();
			}

			var invoices = await OwinDbContext.Invoices.Where(i => i.UserId == id).ToListAsync();
            var result = invoices
                .Select(i => {
                    var model = i.ToSummary();
                    return model;
                })
                .OrderBy(i => i.MaxDate)
                .ToList();

            logger.Debug("Action ended: GET Api/Invoices -- userId: " + id);

            return Ok(result);
		}

		// Deletes an invoice from the database.
		[ClaimsAuthorization("IsAdmin", "True")]
		[RouteAttribute("Api/Invoices/{id}")]
		[HttpDelete]
		public async Task<IHttpActionResult> Delete(Guid id) {

			logger.Debug($"Action started: DELETE Api/Invoices -- userId: {UserId}, invoiceId: {id}");

			var invoice = await OwinDbContext.Invoices.FindAsync(id);
			if (invoice == null) {
				logger.Info($"Invoice not found: DELETE Api/Invoices -- userId: {UserId}, invoiceId: {id}");
				return NotFound();
			}

			// The invoice's own DeleteDirectAsync does the removal against the shared context.
			await invoice.DeleteDirectAsync(OwinDbContext);

			logger.Trace($"Action ended: DELETE Api/Invoices -- userId: {UserId}, invoiceId: {id}");

			return Ok();
		}

	}

}
