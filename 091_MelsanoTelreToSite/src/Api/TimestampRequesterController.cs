/*
 * Admin-claim-guarded Web API actions manage the timestamp requesters of a timestamp plan:
 * listing, reading, creating, editing, reordering, setting credentials or a client certificate,
 * deleting and test-calling them. Each action loads entities through OwinDbContext helpers,
 * changes them and persists with one SaveChangesAsync before returning a model or 204. Post and
 * Put share the static URL and OID checks at the bottom. Enabling a requester that is not
 * available enqueues a Hangfire refresh job.
 */
using Melsano.CommonWebApi;
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.TimestampRequest;
using Melsano.TelreTo.Api.TimestampRequester;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Jobs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using NLog;
using System.Data.Entity;
using Hangfire;

namespace Melsano.TelreTo.Site.Api {
	/// <summary>
	/// Routes starting with "~/" override this prefix, so listing, creating and reordering live
	/// under the owning plan's URL instead.
	/// </summary>
	[RoutePrefix("Api/TimestampRequesters")]
	[ClaimsAuthorization("IsAdmin", "True")]
	public class TimestampRequesterController : BaseApiController {

        static Logger logger = LogManager.GetCurrentClassLogger();

		[HttpGet]
		[Route("~/Api/TimestampPlans/{planId}/Requesters")]
		[ResponseType(typeof(List<TimestampRequesterSummary>))]
		public async Task<IHttpActionResult> List(Guid planId) {
			var list = await OwinDbContext.GetTimestampRequestersAsync(planId, false);
            // Ascending priority matches the 10, 20, 30 values written by Reorder, so the list
            // comes back in the configured order.
            var models = list.OrderBy(r => r.Priority).Select(r => r.ToSummary()).ToList(); // it seems it's desirable to order the result
			return Ok(models);
		}

		[HttpGet]
		[Route("{id}")]
		[ResponseType(typeof(TimestampRequesterModel))]
		public async Task<IHttpActionResult> Get(Guid id) {
            var entity = await OwinDbContext.GetTimestampRequesterAsync(id);
			var model = entity.ToModel();
			return Ok(model);
		}

        [HttpGet]
        [Route("{id}/Requests")]
        [ResponseType(typeof(List<TimestampRequestList>))]
        public async Task<IHttpActionResult> ListRequests(Guid id, int start=0, int count=10) {
            var entity = await OwinDbContext.GetTimestampRequesterAsync(id);
            // Newest first; the unpaged query is kept so that both the page and the total can be
            // taken from it.
            IQueryable<TimestampRequest> q = OwinDbContext.TimestampRequests
                .Where(r => r.RequesterId == entity.Id)
                .OrderByDescending(r => r.DateUtc);
            // With start=20 and count=10 this returns the 21st to 30th newest requests; near the
            // end fewer rows come back, and Count below reports the real number.
            List<TimestampRequest> list = await q.Skip(start).Take(count).ToListAsync();
            var o = new TimestampRequestList() {
                Requests = list.Select(r => r.ToModel()).ToList(),
                Start = start,
                Count = list.Count,
                TotalCount = q.Count()
            };
            return Ok(o);
        }

        [HttpGet]
        [Route("{id}/TsaCertificate")]
        [ResponseType(typeof(CertificateModel))]
        public async Task<IHttpActionResult> GetTsaCertificate(Guid id) {
            var entity = await OwinDbContext.GetTimestampRequesterAsync(id);
            var cert = entity.TsaCertificate;
            // A requester with no TSA certificate yet answers 204 rather than an error.
            if (cert == null) {
                return StatusCode(HttpStatusCode.NoContent);
            }
            var model = cert.ToModel();
            return Ok(model);
        }

		[HttpPost]
		[Route("~/Api/TimestampPlans/{planId}/Requesters")]
		[ResponseType(typeof(TimestampRequesterModel))]
		public async Task<IHttpActionResult> Post(Guid planId, TimestampRequesterData data) {
            var plan = await OwinDbContext.GetTimestampPlanAsync(planId);
            if (string.IsNullOrEmpty(data.Name)) {
                return BadRequest("The name field is required");
            }
            if (string.IsNullOrEmpty(data.Url)) {
                return BadRequest("The url field is required");
            }
            if (!IsUrlValid(data.Url)) {
				return BadRequest("The URL supplied is invalid");
			}
			// The policy ID is optional; only a non-empty value has to be a dotted OID.
			if (!string.IsNullOrEmpty(data.TsaPolicyId) && !isOidValid(data.TsaPolicyId)) {
				return BadRequest("The TSA Policy ID supplied is invalid");
			}
            // Names are unique only within the plan, compared exactly against the plan's current
            // requesters.
            if (plan.Requesters.Any(r => r.Name == data.Name)) {
                return BadRequest("There is already a requester with the same given name");
            }
            var entity = TimestampRequester.Create(OwinDbContext, plan, data.Name, data.Url, data.TsaPolicyId);
            await OwinDbContext.SaveChangesAsync();
			var model = entity.ToModel();
            // The leading slash makes the path host-rooted, so the Location header is the
            // request's scheme and host plus /Api/TimestampRequesters/{id}.
            var location = new Uri(Request.RequestUri, $"/Api/TimestampRequesters/{entity.Id}");
			return Created(location, model);
		}

		[HttpPut]
		[Route("~/Api/TimestampPlans/{planId}/Priorities")]
		public async Task<IHttpActionResult> Reorder(Guid planId, List<Guid> ids) {
            var plan = await OwinDbContext.GetTimestampPlanAsync(planId);
			// Join walks ids in the given order and drops ids that are not usable requesters of
			// this plan, so okRequesters keeps the caller's ordering and a shorter result reveals
			// unknown ids.
			var okRequesters = ids.Join(plan.UsableRequesters, id => id, r => r.Id, (id, r) => r).ToList();
			if (ids.Count != okRequesters.Count) {
				return BadRequest("The list contains unknown ids");
			}
			// Requesters left out of the list would keep stale priorities, so the list must be as
			// long as the plan's usable requesters.
			if (okRequesters.Count != plan.UsableRequesters.Count()) {
				return BadRequest("One or more requesters are missing from the list");
			}
			for (var i = 0; i < okRequesters.Count; i++) {
				// Position becomes priority in steps of ten: the first id gets 10, the second 20,
				// the third 30.
				okRequesters[i].Priority = (i + 1) * 10;
			}
            await OwinDbContext.SaveChangesAsync();
			return StatusCode(HttpStatusCode.NoContent);
		}

		[HttpPut]
		[Route("{id}")]
		[ResponseType(typeof(TimestampRequesterModel))]
		public async Task<IHttpActionResult> Put(Guid id, TimestampRequesterData data) {
            var entity = await OwinDbContext.GetTimestampRequesterAsync(id);

            // Partial update: a null or empty URL leaves the stored one unchanged, so the URL
            // cannot be cleared here.
            if (!string.IsNullOrEmpty(data.Url)) {
                if (!IsUrlValid(data.Url)) {
                    return BadRequest("The URL is invalid");
                }
                entity.Url = data.Url;
            }
            // Null leaves the policy ID unchanged, while an empty string skips validation and
            // clears it.
            if (data.TsaPolicyId != null) {
                if (!string.IsNullOrEmpty(data.TsaPolicyId) && !isOidValid(data.TsaPolicyId)) {
                    return BadRequest("The TSA Policy ID is invalid");
                }
                entity.TsaPolicyId = data.TsaPolicyId;
            }

			if (!string.IsNullOrEmpty(data.Name) && data.Name != entity.Name) {
                // The name check runs against the database, excluding this requester itself and
                // limited to its plan.
                if (OwinDbContext.TimestampRequesters.Any(r => r.Id != entity.Id && r.PlanId == entity.PlanId && r.Name == data.Name)) {
                    return BadRequest("There is already a requester with the same given name");
                }
                entity.Name = data.Name;
			}
            
            if (data.AuthenticationMethod != null) {
                entity.AuthenticationMethod = data.AuthenticationMethod.Value;
            }

            if (data.IsEnabled != null) {
                entity.IsEnabled = data.IsEnabled.Value;
                // Only an enable request on a requester not currently available starts a
                // background refresh, identified by the requester id.
                if (entity.IsEnabled && !entity.IsAvailable) {
                    BackgroundJob.Enqueue(() => RefreshTimestampRequesterJob.RunAsync(entity.Id, JobCancellationToken.Null));
                }
            }

            await OwinDbContext.SaveChangesAsync();
			var model = entity.ToModel();
			return Ok(model);
		}

		[HttpPut]
		[Route("{id}/BasicCredentials")]
		public async Task<IHttpActionResult> PutCredentials(Guid id, TimestampRequesterBasicAuthData data) {
			var entity = await OwinDbContext.GetTimestampRequesterAsync(id);
            // Both values are overwritten as sent, so omitted fields are stored as null.
            entity.Username = data.Username;
            entity.Password = data.Password;
            await OwinDbContext.SaveChangesAsync();
			return StatusCode(HttpStatusCode.NoContent);
		}

		[HttpPut]
		[Route("{id}/OAuthBearerToken")]
		public async Task<IHttpActionResult> PutOAuthToken(Guid id, TimestampRequesterOAuthData data) {
			var entity = await OwinDbContext.GetTimestampRequesterAsync(id);
            entity.OAuthBearerToken = data.Token;
            await OwinDbContext.SaveChangesAsync();
			return StatusCode(HttpStatusCode.NoContent);
		}

		[HttpPut]
		[Route("{id}/SslCertificate")]
		public async Task<IHttpActionResult> PutCertificate(Guid id, CertificateSummary data) {
			var entity = await OwinDbContext.GetTimestampRequesterAsync(id);
            // The thumbprint arrives as a hex string; if the certificate then resolves to null,
            // the exception skips SaveChangesAsync and the new thumbprint is not persisted.
            entity.AuthCertificateThumbprint = PkiUtil.DecodeHexString(data.Thumbprint);
            if (entity.AuthCertificate == null) {
                throw RestServerResourceNotFoundException.Create(Entities.Certificate, Resources.General.Certificate, data.Thumbprint);
            }
            await OwinDbContext.SaveChangesAsync();
			return StatusCode(HttpStatusCode.NoContent);
		}

		[HttpDelete]
		[Route("{id}")]
		public async Task<IHttpActionResult> Delete(Guid id) {
            await OwinDbContext.DeleteTimestampRequesterAsync(id);
            await OwinDbContext.SaveChangesAsync();
            return StatusCode(HttpStatusCode.NoContent);
        }

        [HttpPost]
        [Route("{id}/Test")]
        public async Task<IHttpActionResult> Test(Guid id) {
            var entity = await OwinDbContext.GetTimestampRequesterAsync(id);
            try {
                // A failing dummy request is turned into an error; success answers 204.
                entity.MakeDummyRequest();
            } catch (TimestampRequestException ex) {
                // The RFC 3161 status and status strings become the message, e.g. "(RFC3161 Status
                // Code: 2); " followed by the strings joined with "; ". This exception is not
                // caught by the catch below, since sibling catch clauses do not handle each
                // other's throws.
                throw new Exception(string.Format("(RFC3161 Status Code: {0}); ", ex.StatusCode) + string.Join("; ", ex.StatusStrings));
            } catch (Exception ex) {
                // Any other failure is wrapped with the test-failure error code, keeping the
                // original as inner exception.
                throw new TelreToException(ErrorCodes.TimestampRequesterTestException, "The test failed; " + ex.Message, ex);
            }
            return StatusCode(HttpStatusCode.NoContent);
        }

		static bool IsUrlValid(string url) {
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri);
		}

		static bool isOidValid(string oid) {
			// Requires digit groups separated by single dots: "1.2.840" matches, while "1..2",
			// ".1" and "1." do not; arc values are not range-checked.
			return Regex.IsMatch(oid, @"^\d+(\.\d+)*$");
		}

    }
    
}
