/*
 * Serves HTTP endpoints for signature policies. Listing all policies or those of one type, and
 * reading a single policy, carry no IsAdmin claim requirement; creating, partially updating,
 * deleting and testing a policy sit under Api/Admin routes that require the IsAdmin claim. Each
 * action works through OwinDbContext: it loads entities, maps them to summary or full models, and
 * calls SaveChangesAsync only after its validation, so a TelreToException thrown while validating
 * comes before anything is saved. Test differs in that a certificate failure is returned as an
 * error model carrying validation results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.CommonWebApi;
using Melsano.CommonWebApi.Attributes;
using Melsano.Pki;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SignaturePolicy;
using Melsano.TelreTo.Site.Attributes;
using Melsano.TelreTo.Site.Classes;
using NLog;

namespace Melsano.TelreTo.Site.Api {

    /// <summary>
    /// Controller whose actions each use the shared OwinDbContext from BaseApiController; write
    /// actions commit with SaveChangesAsync before mapping the result.
    /// </summary>
    public class SignaturePolicyController : BaseApiController {

        /// <summary>
        /// Retrieve a list of all available signature policies.
        /// </summary>
        /// <returns>The list of available policies. This action does not return all policy details.</returns>
        [HttpGet, Route("Api/SignaturePolicies"), ResponseType(typeof(List<SignaturePolicySummary>))]
        public async Task<IHttpActionResult> List() {
            var list = await OwinDbContext.SignaturePolicies.ToListAsync();
            var listModel = list.ConvertAll(p => p.ToSummary());
            return Ok(listModel);
        }

        /// <summary>
        /// Retrieve a list of available signature policies filtered by type.
        /// </summary>
        /// <param name="type">Type of policies to return.</param>
        /// <returns>The list of available policies. This action does not return all policy details.</returns>
        [HttpGet, Route("Api/SignaturePolicies/ListByType/{type}"), ResponseType(typeof(List<SignaturePolicySummary>))]
        public async Task<IHttpActionResult> List(string type) {
            SignaturePolicyTypes parsedType;
            // Enum.TryParse without ignoreCase matches names case-sensitively and also accepts
            // numeric strings, so "0" parses to the zero value and is rejected here together with
            // unknown names.
            if (!Enum.TryParse(type, out parsedType) || parsedType == default(SignaturePolicyTypes)) {
                throw new TelreToException(ErrorCodes.ValidationError, "The type is not valid");
            }
            // Policies are filtered by the stored type code, not by the enum, so the parsed value
            // is converted first.
            var typeCode = parsedType.GetCode();
            var list = await OwinDbContext.SignaturePolicies.Where(sp => sp.TypeCode == typeCode).ToListAsync();
            var listModel = list.ConvertAll(p => p.ToSummary());
            return Ok(listModel);
        }

        /// <summary>
        /// Get the specified signature policy.
        /// </summary>
        /// <param name="id">The unique identifier of the desired signature policy.</param>
        /// <returns>The specified signature policy.</returns>
        [HttpGet, Route("Api/SignaturePolicies/{id}"), ResponseType(typeof(SignaturePolicyModel))]
        public async Task<IHttpActionResult> Get(Guid id) {
            var t = await OwinDbContext.GetSignaturePolicyAsync(id);
            var result = t.ToModel();
            return Ok(result);
        }

        /// <summary>
        /// Create a new (non-standard) signature policy.
        /// </summary>
        /// <param name="data">Data of the signature policy to create.</param>
        /// <returns>The created signature policy.</returns>
        [HttpPost, Route("Api/Admin/SignaturePolicies"), ResponseType(typeof(SignaturePolicyModel)), ClaimsAuthorization("IsAdmin", "True")]
        public async Task<IHttpActionResult> Create(SignaturePolicyData data) {
            if (string.IsNullOrWhiteSpace(data.Name)) {
                throw new TelreToException(ErrorCodes.ValidationError, "The name field is required");
            }
            if (data.Type == null) {
                throw new TelreToException(ErrorCodes.ValidationError, "The type field is required");
            }

            // Names must be unique, so creation fails with a conflict before any entity is added.
            if (OwinDbContext.SignaturePolicies.Any(p => p.Name == data.Name)) {
                throw new TelreToException(ErrorCodes.ValidationConflict, "There is already a policy with the same given name");
            }

            var entity = SignaturePolicy.Create(OwinDbContext, data.Name, data.Type.Value);

            // Nothing is persisted until this save; the entity's Id is read only after it, when
            // building the location URL.
            await OwinDbContext.SaveChangesAsync();

            var model = entity.ToModel();
            var resourceUrl = new Uri(Request.RequestUri, "/Api/SignaturePolicies/" + entity.Id);
            return Created(resourceUrl, model);
        }

        /// <summary>
        /// Change the specified (non-standard) signature policy.
        /// </summary>
        /// <param name="id">The unique identifier of the policy to change.</param>
        /// <param name="data">Data of the signature policy to change.</param>
        /// <returns>The changed signature policy.</returns>
        [HttpPut, Route("Api/Admin/SignaturePolicies/{id}"), ResponseType(typeof(SignaturePolicyModel)), ClaimsAuthorization("IsAdmin", "True")]
        public async Task<IHttpActionResult> Put(Guid id, SignaturePolicyData data) {
            // Partial update: a null field leaves the stored value unchanged, while an empty
            // string clears or resets it.
            var entity = await OwinDbContext.GetSignaturePolicyForEditingAsync(id);

            // Comparing with the current name first lets a client resend the policy's own name
            // without tripping the uniqueness check.
            if (!string.IsNullOrWhiteSpace(data.Name) && data.Name != entity.Name) {
                if (OwinDbContext.SignaturePolicies.Any(p => p.Name == data.Name)) {
                    throw new TelreToException(ErrorCodes.ValidationConflict, "There is already a policy with the same given name");
                }
                entity.Name = data.Name;
            }

            // The type is applied before the underlying policy so that a new type resets the
            // underlying policy to that type's default, and the check at the underlying-policy
            // step compares against the new type.
            if (data.Type != null) {
                if (entity.Type != data.Type.Value) {
                    entity.Type = data.Type.Value;
                    entity.UnderlyingPolicyId = SignaturePolicy.GetDefaultPolicyId(entity.Type);
                }
            }
            if (data.UnderlyingPolicyId != null) {
                // An empty string means "reset to the default for the current type", not "clear".
                if (data.UnderlyingPolicyId == "") {
                    entity.UnderlyingPolicyId = SignaturePolicy.GetDefaultPolicyId(entity.Type);
                } else {
                    var underlyingPolicy = await OwinDbContext.GetStandardSignaturePolicyAsync(data.UnderlyingPolicyId);
                    if (underlyingPolicy.Type != entity.Type) {
                        throw new TelreToException(ErrorCodes.ValidationMismatch, "The underlying policy's type must be the same as the policy");
                    }
                    entity.UnderlyingPolicyId = underlyingPolicy.Id;
                }
            }
            if (data.SecurityContextId != null) {
                if (data.SecurityContextId == "") {
                    // Clearing sets the foreign key to null, while assigning a context sets the
                    // navigation property instead.
                    entity.SecurityContextId = null;
                } else {
                    // The lookup receives the caller's UserId along with the context id.
                    entity.SecurityContext = await OwinDbContext.GetSecurityContextAsync(data.SecurityContextId, UserId);
                }
            }
            if (data.TimestampPlanId != null) {
                if (data.TimestampPlanId == "") {
                    entity.TimestampPlanId = null;
                } else {
                    entity.TimestampPlan = await OwinDbContext.GetTimestampPlanAsync(data.TimestampPlanId);
                }
            }

            await OwinDbContext.SaveChangesAsync();

            var model = entity.ToModel();
            return Ok(model);
        }

        /// <summary>
        /// Delete the specified (non-standard) signature policy.
        /// </summary>
        /// <param name="id">The unique identifier of the policy to delete.</param>
        [HttpDelete, Route("Api/Admin/SignaturePolicies/{id}"), ClaimsAuthorization("IsAdmin", "True")]
        public async Task<IHttpActionResult> Delete(Guid id) {
            // The delete is only committed by the following save.
            await OwinDbContext.DeleteSignaturePolicyAsync(id);
            await OwinDbContext.SaveChangesAsync();
            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Ensures that the configured timestamp requesters and security context are configured and working properly.
        /// </summary>
        /// <param name="id">The unique identifier of the policy to test.</param>
        [HttpPost, Route("Api/Admin/SignaturePolicies/{id}/Test"), ClaimsAuthorization("IsAdmin", "True")]
        public async Task<IHttpActionResult> Test(Guid id) {

            var policy = await OwinDbContext.GetSignaturePolicyAsync(id);
            // The plan and the security context used are the policy's effective ones, not only
            // those set directly on it.
            var timestampPlan = policy.EffectiveTimestampPlan;
            if (timestampPlan == null) {
                throw new TelreToException(ErrorCodes.SignaturePolicyWithoutTimestampPlan, "No Timestamp Plan configured");
            }
            var store = OwinDbContext.GetCAStore();
            // The null-conditional call yields null when there is no effective security context,
            // which is reported by the same error as a missing arbitrator.
            var trustArbitrator = policy.EffectiveSecurityContext?.GetTrustArbitrator(store);
            if (trustArbitrator == null) {
                throw new TelreToException(ErrorCodes.SignaturePolicyWithoutSecurityContext, "No Security Context configured");
            }

            foreach (var requester in timestampPlan.UsableRequesters) {
                var tsaCertificate = requester.TsaCertificate;
                // A requester with no known TSA certificate gets one by making a dummy timestamp
                // request.
                if (tsaCertificate == null) {
                    try {

                        requester.MakeDummyRequest();
                    } catch {
                        throw new TelreToException(ErrorCodes.TspServerAuthenticationError,
                            $"The requester {requester.Id} has failed");
                    }
                    tsaCertificate = requester.TsaCertificate;
                }
                var validationResults = tsaCertificate.Validate(trustArbitrator);
                if (!validationResults.IsValid) {
                    var errorModel = ErrorModel.Create(ErrorCodes.UntrustedTspTsaCertificate, "Validation failed for requester {0}", requester.Id);
                    errorModel.ValidationResults = validationResults.ToModel();
                    // The first requester whose certificate fails validation ends the test; later
                    // requesters are not checked.
                    return this.ApiError(errorModel);
                }
            }

            // Also reached when the plan has no usable requesters, since the loop then runs zero
            // times.
            return StatusCode(HttpStatusCode.NoContent);
        }
    }
}
