/*
 * Manages security contexts: loading one with its trust arbitrator, and creating, updating and
 * deleting them. Each context row points, through TrustArbitratorStorageId, to a separately stored
 * trust arbitrator JSON that holds standard PKIs and trusted root certificates.
 * updateTrustArbitratorAsync derives the context's signature flags from that JSON each time it is
 * written. Create and update both validate the request, merge roots from uploaded files into the
 * arbitrator, record a business event and save the database changes in one call. Blobs that are no
 * longer referenced are deleted by a queued background job, and only after the save has succeeded.
 */
using Hangfire;
using Melsano.Commons.TrustArbitrator.Pki;
using Melsano.NFEio.Client;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.SecurityContexts;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Melsano.Signer.Site.Business.Repositories;

namespace Melsano.Signer.Site.Business
{
    public class SecurityContextService
    {
        private readonly AppDbContext dbContext;
        private readonly BlobStorage blobStorage;
        private readonly SecurityContextRepository securityContextRepository;
        private readonly ModelConverter mc;
        private readonly JsonService jsonService;
        private readonly BusinessService business;
        private readonly ExceptionBuilder exception;
        private readonly IJobScheduler jobScheduler;
        private readonly ITimeService timeService;
        private readonly TelrivikConfig telrivikConfig;

        public SecurityContextService(
             AppDbContext dbContext,
             ITimeService timeService,
             BlobStorage blobStorage,
             SecurityContextRepository securityContextRepository,
             ModelConverter mc,
             JsonService jsonService,
             BusinessService business,
             ExceptionBuilder exception,
             IJobScheduler jobScheduler,
            IOptions<TelrivikConfig> telrivikConfig
         )
        {
            this.dbContext = dbContext;
            this.timeService = timeService;
            this.blobStorage = blobStorage;
            this.securityContextRepository = securityContextRepository;
            this.mc = mc;
            this.jsonService = jsonService;
            this.business = business;
            this.exception = exception;
            this.jobScheduler = jobScheduler;
            // Only the bound Value is kept. Its Enabled and Homologation settings decide whether
            // addNonStandardRootsAsync manages the embedded root.
            this.telrivikConfig = telrivikConfig.Value;
        }


        /// <summary>
        /// Reads the context row, fetches its arbitrator JSON by storage id, and combines both into
        /// one model.
        /// </summary>
        public async Task<SecurityContextModel> GetAsync(Guid id)
        {
            var securityContext = await securityContextRepository.SelectByIdAsync(id);
            var trustArbitrator = await jsonService.GetTrustArbitratorAsync(securityContext.TrustArbitratorStorageId);
            return mc.ToModel(securityContext, trustArbitrator);
        }

        public async Task<AuthenticationTypesModel> GetAuthenticationTypesAsync(Guid id)
        {
            var securityContext = await securityContextRepository.SelectByIdAsync(id);
            return mc.ToModel(securityContext.AuthenticationTypes);
        }

        /// <summary>
        /// Writes the arbitrator under the context's current storage id and recomputes both flags
        /// from it, so callers must set StandardPkis and roots first. The flags are only set on the
        /// entity; the caller's SaveChangesAsync persists them. Example: with no roots and only
        /// RegistroCivil selected, both flags become true; with no roots and no PKIs, both become
        /// false.
        /// </summary>
        private async Task updateTrustArbitratorAsync(SecurityContext securityContext, TrustArbitratorJson trustArbitrator)
        {
            await jsonService.UpdateTrustArbitratorAsync(securityContext.TrustArbitratorStorageId, trustArbitrator);
            securityContext.AllowDigitalSignature = trustArbitrator.TrustedRoots.Any() || trustArbitrator.StandardPkis.Any();
            securityContext.AllowTelrivikSignature = trustArbitrator.StandardPkis.Contains(JsonStandardPkis.RegistroCivil);
        }

        public async Task CreateAsync(SecurityContextData data)
        {
            // Validation runs first, with no arbitrator, so an empty request fails before any
            // entity or JSON is created.
            validateCreateOrUpdate(data);
            var securityContext = securityContextRepository.Create(data);
            
            // Standard PKIs are set here, before updateTrustArbitratorAsync, which derives the
            // flags from them.
            var trustArbitrator = new TrustArbitratorJson
            {
                StandardPkis = securityContextRepository.GetStandardPkis(data.StandardPkis)
            };
            await addNonStandardRootsAsync(trustArbitrator, data);
            await updateTrustArbitratorAsync(securityContext, trustArbitrator);
            
            business.AddEvent(EventTypes.SecurityContextCreated, securityContext);
            // The new row, its flags and the event are committed together.
            await dbContext.SaveChangesAsync();
        }
        
        
        public async Task UpdateAsync(Guid id, SecurityContextData data)
        {
            var securityContext = await securityContextRepository.SelectByIdAsync(id);
            var oldStorageId = securityContext.TrustArbitratorStorageId;
            
            // The current arbitrator is edited in place: requested removals run first, then
            // additions, so a root that is both removed and re-uploaded ends up present.
            var trustArbitrator = await jsonService.GetTrustArbitratorAsync(oldStorageId);
            
            removeTrustedRoots(trustArbitrator, data);
            await addNonStandardRootsAsync(trustArbitrator, data);
            // Validation sees the arbitrator after the edits, so a request that selects nothing
            // still passes while stored roots remain.
            validateCreateOrUpdate(data, trustArbitrator);
            securityContextRepository.Update(securityContext, data);
            
            // A fresh storage id is used instead of overwriting, so the blob under oldStorageId
            // stays unchanged while the database still points at it.
            var newStorageId = Guid.NewGuid();
            
            trustArbitrator.StandardPkis = securityContextRepository.GetStandardPkis(data.StandardPkis);
            securityContext.TrustArbitratorStorageId = newStorageId;
            await updateTrustArbitratorAsync(securityContext, trustArbitrator);

            business.AddEvent(EventTypes.SecurityContextUpdated, securityContext);
            await dbContext.SaveChangesAsync();
            // Deletion of the old blob is queued only after SaveChangesAsync returns. If saving
            // throws, this line is never reached and the row still references the old JSON.
            jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.TrustArbitrators, oldStorageId.ToString(), JobCancellationToken.Null));
        }

        public async Task DeleteAsync(Guid id)
        {
            var securityContext = await securityContextRepository.SelectByIdAsync(id);
            // The row is marked deleted with an update date first, so it survives as a
            // soft-deleted record when documents still reference it.
            securityContext.IsDeleted = true;
            securityContext.UpdateDate = timeService.GetDateNow();

            business.AddEvent(EventTypes.SecurityContextDeleted, securityContext);

            var deleteTrustArbitrator = false;

            // Example: if any document has this SecurityContextId, the row stays with IsDeleted
            // true and its arbitrator blob is kept. Otherwise the row is removed outright and blob
            // deletion is queued.
            var securityContextIsUsed = await dbContext.Documents.AnyAsync(d => d.SecurityContextId == id);

            if (!securityContextIsUsed)
            {
                dbContext.Remove(securityContext);
                deleteTrustArbitrator = true;
            }

            await dbContext.SaveChangesAsync();

            // The job is queued after the save, so the blob is not deleted if the row removal
            // fails to commit.
            if (deleteTrustArbitrator)
            {
                jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.TrustArbitrators, securityContext.TrustArbitratorStorageId.ToString(), JobCancellationToken.Null));
            }
        }
        
        private void removeTrustedRoots(TrustArbitratorJson taj, SecurityContextData data)
        {
            // The null-conditional check returns early for both a null list and an empty one.
            if (data.TrustedRootsToDelete?.Any() != true)
            {
                return;
            }
            
            foreach (var thumbprint in data.TrustedRootsToDelete)
            {
                taj.RemoveTrustedRootByThumbprint(thumbprint);
            }
        }

        private async Task addNonStandardRootsAsync(TrustArbitratorJson taj, SecurityContextData data)
        {
            // Only when both Enabled and Homologation are set is the embedded PEM root kept in
            // step with the RegistroCivil flag: it is added when that flag is selected and removed
            // when it is not, on create and on update. In any other configuration this step leaves
            // the arbitrator's roots alone.
            if (telrivikConfig.Enabled && telrivikConfig.Homologation)
            {
                var rootTelrivik = PKCertificate.Decode(@"-----BEGIN CERTIFICATE-----
MIIG+TCCBOGgAwIBAgIUE609BsuG3oxbKJZ5Gv9sm9/+tbUwDQYJKoZIhvcNAQEL
BQAwgZcxCzAJBgNVBAYTAkJSMSEwHwYDVQQKExhSZWdpc3RybyBDaXZpbCBkbyBC
cmFzaWwxLDAqBgNVBAsTI09wZXJhZG9yIE5hY2lvbmFsIGRvIFJlZ2lzdHJvIENp
dmlsMTcwNQYDVQQDEy5BQyBSYWl6IGRvIFJlZ2lzdHJvIENpdmlsIGRvIEJyYXNp
bCB2MiBIT01PTE9HMCAXDTI0MTEyODE4NDUyMVoYDzIxMjQxMTI5MTg0NTIxWjCB
lzELMAkGA1UEBhMCQlIxITAfBgNVBAoTGFJlZ2lzdHJvIENpdmlsIGRvIEJyYXNp
bDEsMCoGA1UECxMjT3BlcmFkb3IgTmFjaW9uYWwgZG8gUmVnaXN0cm8gQ2l2aWwx
NzA1BgNVBAMTLkFDIFJhaXogZG8gUmVnaXN0cm8gQ2l2aWwgZG8gQnJhc2lsIHYy
IEhPTU9MT0cwggIiMA0GCSqGSIb3DQEBAQUAA4ICDwAwggIKAoICAQCkTyd01sLJ
fbUEC03TPdbxXt2qBEJM0hozNqzTR+Jbypc9aEUsaR3siHj0a/4VKL98azq9HdMj
kev+c5/8GVrQens9jppfWeOvgf8qsF00C3CRV6h+sO88ZyTnVUL5djv+X5AIg8qI
X+ac6kr+p53Kk+kx75cIpkq7nsc5mafILVCheE86JHU7B/s3ANchbk5SuU+Ok0UY
JVmqRT5U/WE3SuVI8vxTNDoRHmDVfoCf6R7MKTSlEBgJmEhrE22tHymC3czq68Y8
FZftiT3BVMcbFusga0E3XOpBFuYjUs/OCS8/m/29PHEGkD/O8UOP60dvxwGptNhg
oLyIdX7o7XhgHLltSOpMJYjfOeBNBR5ezvFlMv88GzxZNCLb/NIJ2II0Sk+b7/y7
/lyjzyTL33Z+A3/cwmuomZcZHVDwxpd05mLmGYz6oTXgJCO48NVNE5or6ahcrPe9
hbIvXC02jxKKu6AZ+k5T5dm8WgCcx74OKx/Zj5Y+22SUc5IEA5gYXC7nJblSEvKt
g9sMjFDhFcgIvisAUtvDFTPCbCqgR1UdrwCINA3Pryx1iZoN98+7fKoa438tcdIW
TOreJfpn4D4Ua7GDMe45HJOxc3jCPnUWaJtgnXJyZt4cQT62F7pkovH3GZjx+I/d
lxUffqkQ9Xj5v6NZU970Xtn4+I6xwE0uBwIDAQABo4IBNzCCATMwHQYDVR0OBBYE
FKczN71nviwiC4hqyaOEVgz03FwHMB8GA1UdIwQYMBaAFKczN71nviwiC4hqyaOE
Vgz03FwHMBIGA1UdEwEB/wQIMAYBAf8CAQIwCwYDVR0PBAQDAgEGMFcGA1UdHwRQ
ME4wTKBKoEiGRmh0dHBzOi8vaG1sZy5zaWduYXR1cmUucmVnaXN0cm9jaXZpbC5v
cmcuYnIvYXBpL2ljcC9sY3ItYWMtcmFpei12Mi5jcmwwbAYDVR0gBGUwYzBhBgwr
BgEEAYO0aAIBAQEwUTBPBggrBgEFBQcCARZDVVJJOmh0dHBzOi8vaG1sZy5zaWdu
YXR1cmUucmVnaXN0cm9jaXZpbC5vcmcuYnIvYXBpL2ljcC9kcGMtdjEuaHRtbDAJ
BgNVHREEAjAAMA0GCSqGSIb3DQEBCwUAA4ICAQCKRuYNU/0iJkzNmvGtq914Jmrl
gsTwOizbiv9oLcYB7dKiKJd4sZSdGRyQzI9uUfJInkfzPzZzwtJux8dfjDxcb7+i
Idze30DSZmvbtUZkXIMj68Qkl20CMZylkbV0TPO5+67wWXxsRZmhGApEEZ8+o0yU
aRZedV90kDYeDlrH/PTw1YIaKzEsf2l03r7FaAc0KQ3e1JSHK8FugAf5YsoNgUi2
Zj2wA0A1crPOuPY8mSVaxhaECJ1tpK91yDyL9JMY++JKXLl4hvD4G0N03c6y4p7a
2GO9YT75L838yesxS4Dtgel26CmewuYzN30611QMi52+CXS9Ouc32mqzDRsXc5OU
Q52x2/N47IzzY1hiDB37AqaIZKoOhoQaYb/dUP119x14r/4aCmt1REshnIJcmORm
JyITXDHbNHnnMvLxabT3NBdYJd4PyGs6jXS3O4bwwzWIb4gY5OgkslU8n3MpCkLT
TwSsO//YS8BXMwy3G/+Xvb8+JiKmuQwiiEVRjAlh+6uTApzv5SYHP4pG43G08Qoa
9srnHZiBIRuF9Bm2q5B6Lw5hGrmDa+5IIW2lyEkYjIjP58QCTS+JpEfO4rPWkmwX
qTtQGjPdAYGwmBEGexOQVOpB/06spx+JwhJHjjHQnCyH6qaQH4AxNsx01rbl/Me/
CjeRZD+P1vbXXyCN3w==
-----END CERTIFICATE-----
");

                if (data.StandardPkis.RegistroCivil)
                {
                    taj.AddTrustedRootIfNotAdded(rootTelrivik);
                }
                else
                {
                    taj.RemoveTrustedRoot(rootTelrivik);
                }
            }

            // A null or empty TrustedRootsToAdd ends the method after the embedded-root step.
            if (data.TrustedRootsToAdd?.Any() != true)
            {
                return;
            }
            foreach (var uploadModel in data.TrustedRootsToAdd)
            {
                // Each upload id names a file in the Uploads folder. Its content is decoded as a
                // certificate, and a null result is skipped without adding anything.
                var trustedRootFileContent = await blobStorage.GetAsync(BlobStorageFolders.Uploads, uploadModel.Id);
                var rootCertificate = EngineUtil.DecodeExternalCertificate<ErrorCodes>(trustedRootFileContent);

                if (rootCertificate != null)
                {
                    taj.AddTrustedRootIfNotAdded(rootCertificate);
                }
            }
        }

        /// <summary>
        /// Rejects a request that selects nothing and has no stored roots left. On create the
        /// arbitrator is null and counts as holding no stored roots.
        /// </summary>
        private void validateCreateOrUpdate(SecurityContextData data, TrustArbitratorJson trustArbitrator = null)
        {
            // Only properties of type bool whose value is true count. Example: AuthenticationTypes
            // with every flag false and StandardPkis with only RegistroCivil true yields one
            // entry, which alone satisfies the check below.
            var authenticationTypes = GetTrueBooleanProperties(data.AuthenticationTypes);
            var StandardPkis = GetTrueBooleanProperties(data.StandardPkis);
            // Null lists are replaced by empty ones, so the combined check treats missing and
            // empty alike.
            var trustedRootsToAdd = data.TrustedRootsToAdd ?? new List<UploadModel>();
            var trustedRootsToDelete = data.TrustedRootsToDelete ?? new List<string>();

            if (!authenticationTypes.Any() &&
                !StandardPkis.Any() &&
                !trustedRootsToAdd.Any() &&
                !trustedRootsToDelete.Any() &&
                (trustArbitrator == null || !trustArbitrator.TrustedRoots.Any()))
            {
                throw exception.Api(ErrorCodes.SecurityContext_Empty);
            }
        }

        /// <summary>
        /// Reflects over the runtime type's public properties and keeps those whose type is exactly
        /// bool and whose current value is true. Properties of type bool? are ignored, and a null
        /// object yields an empty sequence. The result is lazy, so the values are read when it is
        /// enumerated.
        /// </summary>
        public IEnumerable<PropertyInfo> GetTrueBooleanProperties(object obj)
        {
            if (obj == null)
            {
                return Enumerable.Empty<PropertyInfo>();
            }
            return obj.GetType().GetProperties().Where(pro => pro.PropertyType == typeof(bool) && (bool)pro.GetValue(obj));
        }
    }
}
