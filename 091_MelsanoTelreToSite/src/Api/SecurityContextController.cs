/*
 * Exposes REST endpoints for security contexts and the trusted root certificates they hold, all
 * working through the shared OwinDbContext and the caller's UserId. Read endpoints load contexts
 * through GetSecurityContextAsync or the visible/owned queries and map entities to summaries or
 * models. Write endpoints load through GetSecurityContextForEditingAsync, change the entity, call
 * SaveChangesAsync once, then map the result. Both creation endpoints for user-chosen names go
 * through InternalCreate, which enforces name uniqueness per owner. Trusted roots are stored as
 * SecurityContextItem rows of type TrustedRootCertificate holding the encoded certificate, and
 * URLs address them by thumbprint.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using NLog;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.SecurityContext;
using System.Collections.Generic;
using Melsano.TelreTo.Site.Classes;
using System.Web.Http.Description;
using System.Data.Entity;
using System.Linq;
using Melsano.Pki;
using Melsano.CommonWebApi;

namespace Melsano.TelreTo.Site.Api {

    public class SecurityContextController : BaseApiController {

        [HttpGet]
        [Route("Api/SecurityContexts")]
        [ResponseType(typeof(List<SecurityContextSummary>))]
        public async Task<IHttpActionResult> List() {
            // The query is materialised with ToListAsync first, so ToSummary runs in memory on the
            // loaded entities rather than being translated by the query provider.
            var contexts = await OwinDbContext
                .GetSecurityContextsVisibleToUser(UserId, false)
                .ToListAsync();
            var response = contexts.ConvertAll(c => c.ToSummary());
            return Ok(response);
        }

        /// <summary>
        /// Lists the security contexts owned by a given user
        /// </summary>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpGet]
        [Route("Api/Users/{id}/SecurityContexts/")]
        [ResponseType(typeof(List<SecurityContextSummary>))]
        public async Task<IHttpActionResult> ListOfUser(string id) {
            // Unlike List, the owner comes from the route rather than from the caller, which is
            // why the endpoint carries the admin claim requirement.
            var contexts = await OwinDbContext
                .GetSecurityContextsOwnedByUser(id, false)
                .ToListAsync();
            var response = contexts.ConvertAll(c => c.ToSummary());
            return Ok(response);
        }

        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpGet]
        [Route("Api/Admin/SecurityContexts")]
        [ResponseType(typeof(List<SecurityContextSummary>))]
        public async Task<IHttpActionResult> ListSystem() {
            // Passes null as the owner, then keeps only SecurityContextTypes.System in memory
            // after ToListAsync, so the database query itself is not narrowed by type.
            var contexts = await OwinDbContext
                .GetSecurityContextsOwnedByUser(null, false)
                .ToListAsync();
            var response = contexts
                .Where(c => c.Type == SecurityContextTypes.System)
                .ToList()
                .ConvertAll(c => c.ToSummary());
            return Ok(response);
        }

        [HttpGet]
        [Route("Api/SecurityContexts/{id}")]
        [ResponseType(typeof(SecurityContextModel))]
        public async Task<IHttpActionResult> Get(Guid id) {
            // The caller's UserId is passed with the id, so the lookup is scoped to the caller;
            // the returned entity is mapped directly with ToModel.
            var securityContext = await OwinDbContext.GetSecurityContextAsync(id, UserId);
            var model = securityContext.ToModel();
            return Ok(model);
        }

        [HttpPost]
        [Route("Api/SecurityContexts")]
        [ResponseType(typeof(SecurityContextModel))]
        public async Task<IHttpActionResult> Create(SecurityContextData data) {
            // A non-admin's UserId is always replaced with their own, and an admin who leaves it
            // empty also becomes the owner. Example: an admin sending UserId "u2" creates a
            // context owned by u2, while a non-admin sending "u2" gets one owned by themselves.
            data.UserId = IsAdmin && !string.IsNullOrEmpty(data.UserId) ? data.UserId : UserId;
            return await InternalCreate(data);
        }

        /// <summary>
        /// Creates a system security context
        /// </summary>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpPost]
        [Route("Api/Admin/SecurityContexts")]
        [ResponseType(typeof(SecurityContextModel))]
        public async Task<IHttpActionResult> CreateSystem(SecurityContextData data) {
            // Unlike Create, data.UserId is passed on exactly as sent, so whatever the admin
            // supplies, including null or empty, becomes the owner given to InternalCreate.
            return await InternalCreate(data);
        }

        /// <summary>
        /// Creates the Melsano security context
        /// </summary>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpPost]
        [Route("Api/Admin/SecurityContexts/Melsano")]
        [ResponseType(typeof(SecurityContextModel))]
        public async Task<IHttpActionResult> CreateMelsano() {
            // The Melsano context has the fixed id StandardSecurityContexts.MelsanoTest, so a
            // second call fails with InvalidParamValue instead of inserting another row with that
            // id.
            if (await OwinDbContext.SecurityContexts.Where(c => c.Id == StandardSecurityContexts.MelsanoTest).FirstOrDefaultAsync() != null) {
                throw new TelreToException(ErrorCodes.InvalidParamValue, "There is already a melsano security context");
            }

            var entity = Classes.SecurityContext.CreateMelsano();
            OwinDbContext.SecurityContexts.Add(entity);
            await OwinDbContext.SaveChangesAsync();

            var model = entity.ToModel();
            // Resolving an absolute path against the request URI keeps only its scheme and
            // authority, giving the Location header for the 201 response.
            var uri = new Uri(Request.RequestUri, "/Api/SecurityContexts/" + model.Id);
            return Created(uri, model);
        }

        [HttpPut]
        [Route("Api/SecurityContexts/{id}")]
        [ResponseType(typeof(SecurityContextModel))]
        public async Task<IHttpActionResult> Put(Guid id, SecurityContextData data) {
            // Fields are only overwritten when supplied, so a body carrying just one of Name or
            // AdditionalStandardArbitrators leaves the other unchanged.
            var securityContext = await OwinDbContext.GetSecurityContextForEditingAsync(id, UserId);

            // Null or empty Name keeps the current name, and the uniqueness check is skipped when
            // the name is unchanged, so resending the same name never collides with this context's
            // own row.
            if (!string.IsNullOrEmpty(data.Name) && securityContext.Name != data.Name) {
                // Uses the same owned-by-caller query with the flag set to true that
                // InternalCreate uses for its check.
                var otherContext = OwinDbContext
                    .GetSecurityContextsOwnedByUser(UserId, true)
                    .Any(s => s.Name == data.Name);
                if (otherContext) {
                    throw new TelreToException(ErrorCodes.InvalidParamValue, "There is already a security context with the same given name");
                }
                securityContext.Name = data.Name;
            }

            // Null means keep the current arbitrators; any non-null value is converted with
            // ToEntity and replaces them.
            if (data.AdditionalStandardArbitrators != null) {
                securityContext.AdditionalStandardArbitrators = data.AdditionalStandardArbitrators.ToEntity();
            }

            // One save commits both edits together; when nothing was changed the save still runs
            // and the current state is returned.
            await OwinDbContext.SaveChangesAsync();

            var model = securityContext.ToModel();
            return Ok(model);
        }

        [HttpDelete]
        [Route("Api/SecurityContexts/{id}")]
        public async Task<IHttpActionResult> Delete(Guid id) {
            // The deletion is committed only by the SaveChangesAsync call that follows; success
            // returns 204 with no body.
            await OwinDbContext.DeleteSecurityContextAsync(id, UserId);
            await OwinDbContext.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }


        [HttpGet]
        [Route("Api/SecurityContexts/{id}/TrustedRoots")]
        [ResponseType(typeof(List<CertificateSummary>))]
        public async Task<IHttpActionResult> ListTrustedRoots(Guid id) {
            var securityContext = await OwinDbContext.GetSecurityContextAsync(id, UserId);
            var response = securityContext.GetTrustedRoots().ConvertAll(c => c.ToSummary());
            return Ok(response);
        }

        [HttpGet]
        [Route("Api/SecurityContexts/{id}/TrustedRoots/{thumbprint}")]
        [ResponseType(typeof(CertificateModel))]
        public async Task<IHttpActionResult> GetTrustedRoot(Guid id, string thumbprint) {
            var securityContext = await OwinDbContext.GetSecurityContextAsync(id, UserId);
            // The thumbprint route segment is passed to GetTrustedRoot exactly as received.
            var trustedRoot = securityContext.GetTrustedRoot(thumbprint);
            var model = trustedRoot.ToModel();
            return Ok(model);
        }

        [HttpGet]
        [Route("Api/SecurityContexts/{id}/TrustedRoots/{thumbprint}/DownloadLink")]
        public async Task<IHttpActionResult> GetTrustedRootDownloadLink(Guid id, string thumbprint) {
            // The context is looked up with the caller's UserId before the link is built; the link
            // targets the Content route below, which is authorized by download ticket instead.
            var securityContext = await OwinDbContext.GetSecurityContextAsync(id, UserId);
            return new DownloadLinkResult($"/Api/SecurityContexts/{id}/TrustedRoots/{thumbprint}/Content", null);
        }

        [AuthorizeByDownloadTicket]
        [HttpGet]
        [Route("Api/SecurityContexts/{id}/TrustedRoots/{thumbprint}/Content")]
        public async Task<IHttpActionResult> DownloadTrustedRoot(Guid id, string thumbprint) {
            // This route does not use UserId: access rests on AuthorizeByDownloadTicket, so the
            // context is loaded by id alone.
            var securityContext = await OwinDbContext
                .SecurityContexts
                .Where(c => c.Id == id)
                .FirstOrDefaultAsync();
            // A context marked DeleteRequested is reported as not found, the same as a missing
            // one.
            if (securityContext == null || securityContext.DeleteRequested) {
                throw RestServerResourceNotFoundException.Create(Entities.SecurityContext, Resources.General.SecurityContext, id.ToString());
            }

            var trustedRoot = securityContext.GetTrustedRoot(thumbprint);
            var content = trustedRoot.EncodedValue;
            // The bytes are decoded only to derive a file name; the response body is the stored
            // encoded certificate with the application/pkix-cert media type.
            var filename = Util.GetCertificateFileName(PKCertificate.Decode(content));
            return this.File(content, "application/pkix-cert", filename);
        }

        [HttpPost]
        [Route("Api/SecurityContexts/{id}/TrustedRoots")]
        [ResponseType(typeof(CertificateModel))]
        public async Task<IHttpActionResult> PostTrustedRoot(
            Guid id
        ) {

            // The certificate comes from a multipart upload read from HttpContext.Current rather
            // than a bound parameter; only the first file is used, and a request with no files
            // gets 400.
            var req = HttpContext.Current.Request;

            if (req.Files.Count == 0) {
                return BadRequest();
            }

            var file = req.Files[0];
            byte[] content;
            using (var ms = new System.IO.MemoryStream()) {
                file.InputStream.CopyTo(ms);
                content = ms.ToArray();
            }

            // Only self-signed certificates pass; non-self-signed ones are rejected under distinct
            // error codes depending on whether they are CA or end-user certificates.
            var cert = Util.DecodeCertificateWithoutChainLoading(content);

            if (!cert.IsSelfSigned) {
                if (cert.IsCA) {
                    throw new TelreToException(ErrorCodes.TrustedRootCertCannotBeIntermediateCa, "An intermediate CA certificate cannot be added as a trusted root");
                } else {
                    throw new TelreToException(ErrorCodes.TrustedRootCertCannotBeEndUser, "An end-user certificate cannot be added as a trusted root");
                }
            }

            // The SHA-1 thumbprint as hex becomes the Location path segment, matching the
            // {thumbprint} routes.
            var certThumb = Util.ConvertToHexString(cert.ThumbprintSHA1, false);

            // Validation runs before the editing lookup, so an unacceptable certificate fails
            // without loading the context.
            var securityContext = await OwinDbContext.GetSecurityContextForEditingAsync(id, UserId);
            // Duplicates are found by Equals against the existing roots and rejected with
            // InvalidParamValue.
            if (securityContext.GetTrustedRoots().Any(c => c.Equals(cert))) {
                throw new TelreToException(ErrorCodes.InvalidParamValue, $"The security context {id} already contains this trusted root");
            }

            // The stored content is taken from cert.EncodedValue, which DeleteTrustedRoot later
            // matches byte for byte.
            var item = SecurityContextItem.Create();
            item.Type = SecurityContextItemTypes.TrustedRootCertificate;
            item.CertificateContent = cert.EncodedValue;
            securityContext.Items.Add(item);

            await OwinDbContext.SaveChangesAsync();

            var uri = new Uri(Request.RequestUri, $"/Api/SecurityContexts/{id}/TrustedRoots/{certThumb}");
            var model = cert.ToModel();
            return Created(uri, model);
        }

        [HttpDelete]
        [Route("Api/SecurityContexts/{id}/TrustedRoots/{thumbprint}")]
        public async Task<IHttpActionResult> DeleteTrustedRoot(Guid id, string thumbprint) {
            var securityContext = await OwinDbContext.GetSecurityContextForEditingAsync(id, UserId);
            var trustedRoot = securityContext.GetTrustedRoot(thumbprint);
            // The backing item is found by type plus byte-for-byte equality of its content with
            // the resolved root's EncodedValue.
            var item = securityContext
                .Items
                .First(i => i.Type == SecurityContextItemTypes.TrustedRootCertificate && i.CertificateContent.SequenceEqual(trustedRoot.EncodedValue));

            // Marks the item Deleted in the change tracker so the following SaveChangesAsync
            // removes its row.
            OwinDbContext.Entry(item).State = EntityState.Deleted;
            await OwinDbContext.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Used by Create and CreateSystem once data.UserId is settled: the name must be unique
        /// among contexts owned by that UserId, then the entity is created, saved and returned as
        /// 201. Example: two users may each own a context named "Prod", but one owner cannot hold
        /// two.
        /// </summary>
        private async Task<IHttpActionResult> InternalCreate(SecurityContextData data) {
            var otherContext = OwinDbContext
                .GetSecurityContextsOwnedByUser(data.UserId, true)
                .Any(s => s.Name == data.Name);
            if (otherContext) {
                throw new TelreToException(ErrorCodes.InvalidParamValue, "There is already a security context with the same given name");
            }

            var entity = Classes.SecurityContext.Create(data.UserId, data.Name);
            OwinDbContext.SecurityContexts.Add(entity);
            await OwinDbContext.SaveChangesAsync();

            var model = entity.ToModel();
            var uri = new Uri(Request.RequestUri, "/Api/SecurityContexts/" + model.Id);
            return Created(uri, model);
        }

    }
}
