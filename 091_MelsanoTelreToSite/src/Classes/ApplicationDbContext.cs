using Melsano.CommonEntityFramework;
using Melsano.CommonWebApi;
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Signature;
using Melsano.TelreTo.Api.TransactionLimit;
using Melsano.TelreTo.Site.Classes.BlobStorage;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Npgsql;
using NLog;
using System;
using System.Configuration;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using Melsano.TelreTo.Site.Resources;
using Melsano.TelreTo.Api.SignaturePolicy;
using Melsano.TelreTo.Api.Timestamp;
using Melsano.TelreTo.Site.Classes.Cache;

namespace Melsano.TelreTo.Site.Classes {
	public class ApplicationDbContext : IdentityDbContext<ApplicationUser>, IBlobStoreContext, ISettingStoreContext {
		private static Logger logger = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// For cleanup operations the number of database entries to pull at once
		/// </summary>
		private const int CleanupPageSize = 100;

		/// <summary>
		/// Name of connection string to use
		/// </summary>
		public const string ConnectionStringName = "DefaultConnection";

		public static string ProviderName => ConfigurationManager.ConnectionStrings[ConnectionStringName].ProviderName;

		public ApplicationDbContext() : base(ConnectionStringName) {
	        Settings = new SettingsManager(this);
	    }

	    public SettingsManager Settings { get; private set; }

		public DbSet<Event> Events { get; set; }
		public DbSet<SignatureProcess> SignatureProcesses { get; set; }
		public DbSet<SecurityContext> SecurityContexts { get; set; }
		public DbSet<SecurityContextItem> SecurityContextItems { get; set; }
		public DbSet<IntermediateCA> IntermediateCAs { get; set; }
		public DbSet<Authentication> Authentications { get; set; }
		public DbSet<ClientSideSignature> ClientSideSignatures { get; set; }
		public DbSet<ApiTransaction> ApiTransactions { get; set; }
		public DbSet<TimestampPlan> TimestampPlans { get; set; }
		public DbSet<TimestampRequester> TimestampRequesters { get; set; }
		public DbSet<TimestampRequest> TimestampRequests { get; set; }
		public DbSet<SignaturePolicy> SignaturePolicies { get; set; }
		public DbSet<StoredBlob> StoredBlobs { get; set; }
		public DbSet<Setting> SettingsTable { get; set; }
		public DbSet<ApiTransactionLimits> ApiTransactionLimits { get; set; }
	    public DbSet<Invoice> Invoices { get; set; }


		/// <summary>
		/// Gets the ID from the "User Id" field in the database connection string. This allows the app to
		/// use a different user per environment.
		/// </summary>
		/// <returns></returns>
		public static string GetUserId() {
			string cnStr = ConfigurationManager.ConnectionStrings[ConnectionStringName].ConnectionString;
			// Takes the text between "User Id=" and the next semicolon. The match is
			// case-sensitive, so the key must be written exactly like this and followed by a
			// semicolon.
			Match m = Regex.Match(cnStr, @"User Id=(.+?);");
			if (!m.Success) {
				throw new Exception("Could not get User ID from connection string");
			}
			return m.Groups[1].Value;
		}

		/// <summary>
		/// Cleans up the database entries related to kiosk signature processes that have expired.
		/// </summary>
		/// <returns></returns>
		public async Task CleanupAsync(CancellationToken ct) {
			int removedAuths = 0;
			int removedSigs = 0;
			int removedContexts = 0;

			// Authentications
			var authStartDateLimit = (DateTimeOffset.Now - Authentication.TimeToComplete).UtcDateTime;
			List<Authentication> expiredAuths;
			do {
				// Removed rows are saved inside removeExpiredProcessAsync, so each pass asks again
				// for the first page of what is still expired instead of skipping ahead. The loop
				// ends when a pass finds nothing or cancellation is requested.
				expiredAuths = Authentications.Where(p => p.StartDateUtc < authStartDateLimit).Take(CleanupPageSize).ToList();
				foreach (var auth in expiredAuths) {
					await removeExpiredProcessAsync(auth);
					removedAuths++;
				}
			} while (expiredAuths.Any() && !ct.IsCancellationRequested);
			// Cancellation is checked only between pages, so a page already started is finished
			// first.
			if (ct.IsCancellationRequested) {
				return;
			}

			// Signature processes
			var signatureStartDateLimit = (DateTimeOffset.Now - SignatureProcess.TimeToComplete).UtcDateTime;
			List<SignatureProcess> expiredSignatures;
			do {
				expiredSignatures = SignatureProcesses.Where(p => p.StartDateUtc < signatureStartDateLimit).Take(CleanupPageSize).ToList();
				foreach (var signatureProcess in expiredSignatures) {
					await removeExpiredProcessAsync(signatureProcess);
					removedSigs++;
				}
			} while (expiredSignatures.Any() && !ct.IsCancellationRequested);
			if (ct.IsCancellationRequested) {
				return;
			}

			// Security contexts pending deletion
			var securityContextsToDelete = SecurityContexts.Where(c => c.DeleteRequested).ToList();
			foreach (var securityContext in securityContextsToDelete) {
				if (canDeleteSecurityContext(securityContext)) {
					SecurityContexts.Remove(securityContext);
					removedContexts++;
				}
			}
			await SaveChangesAsync();

			if (removedAuths > 0 || removedSigs > 0 || removedContexts > 0) {
				logger.Debug("Database cleanup removed {0} authentications, {1} signatures and {2} security contexts", removedAuths, removedSigs, removedContexts);
			}
		}

		/// <summary>
		/// Deletes all database entries associated with an authentication process
		/// </summary>
		/// <param name="auth">The authentication process (or deflated version)</param>
		/// <returns></returns>
		private async Task removeExpiredProcessAsync(Authentication auth) {
			// A failed transaction is recorded with the process start date, so the timeout is
			// counted in the period when the process began.
			ApiTransaction.Insert(this, auth.User, Api.TransactionTypes.Authentication, false, "Operation timed out after " + Authentication.TimeToComplete, applicationVersion: null)
                .Date = auth.StartDate;
			// The client-side signature is read before removing the authentication so it can be
			// removed as well, in the same save.
			var clientSideSignature = auth.ClientSideSignature;
			Authentications.Remove(auth);
			if (clientSideSignature != null) {
				ClientSideSignatures.Remove(clientSideSignature);
			}
			await SaveChangesAsync();
		}

		/// <summary>
		/// Deletes all database entries associated with a signature process
		/// </summary>
		/// <param name="signatureProcess">The signature process (or deflated version)</param>
		/// <returns></returns>
		private async Task removeExpiredProcessAsync(SignatureProcess signatureProcess) {
			ApiTransaction.Insert(this, signatureProcess.User, signatureProcess.TransactionType, false, signatureProcess.GetTransactionDetailsForTimeout(), applicationVersion: null)
                .Date = signatureProcess.StartDate;

			// Cleanup runs before the process is removed, while its data is still loaded.
			signatureProcess.Cleanup();

			var clientSideSignature = signatureProcess.ClientSideSignature;
			SignatureProcesses.Remove(signatureProcess);
			ClientSideSignatures.Remove(clientSideSignature);
			await SaveChangesAsync();
		}

		public async Task<Event> GetEvent(Guid id, string userId) {
			var entity = await Events.FirstOrDefaultAsync(c => c.Id == id);

			if (entity == null) {
				throw RestServerResourceNotFoundException.Create(Api.Entities.Event, Resources.General.Event, id.ToString());
			}

			// Access is allowed to the owner or to any admin. Otherwise
			// RestServerForbiddenOperationException is thrown. An unknown userId makes currentUser
			// null, which throws NullReferenceException instead.
			var user = entity.UserId != userId;
			if (user) {
				var currentUser = await Users.FirstOrDefaultAsync(u => u.Id == userId);
				user = !currentUser.IsAdmin;
			}
			if (user) {
				throw RestServerForbiddenOperationException.Create(Api.Entities.Event, Resources.General.Event, id.ToString());
			}

			return entity;
		}

		/// <summary>
		/// Retrieves a signature policy with the specified ID.
		///
		/// If the policy is not found, throws RestServerResourceNotFoundException.
		///
		/// This method does NOT check if the policy can be changed by any specific user. That check should be done
		/// by the caller of this method.
		/// </summary>
		/// <param name="id">The policy ID</param>
		/// <returns></returns>
		public async Task<SignaturePolicy> GetSignaturePolicyAsync(Guid id) {
			var policy = await SignaturePolicies.FirstOrDefaultAsync(p => p.Id == id);

			if (policy == null) {
				throw RestServerResourceNotFoundException.Create(Entities.SignaturePolicy, General.Policy, id.ToString());
			}

			return policy;
		}

		public async Task<SignaturePolicy> GetStandardSignaturePolicyAsync(string id) {
			Guid guid;
			// An id that is not a GUID is reported as not found, the same as an id that does not
			// exist.
			if (!Guid.TryParse(id, out guid)) {
				throw RestServerResourceNotFoundException.Create(Entities.SignaturePolicy, General.Policy, id);
			}

			var policy = await GetSignaturePolicyAsync(guid);
			// Only read-only policies count as standard policies here.
			if (!policy.IsReadOnly) {
				throw TelreToException.Create(ErrorCodes.ArgumentMismatch, "The policy {0} is not a standard policy", id);
			}

			return policy;
		}

		/// <summary>
		/// Retrieves a signature policy with the specified ID.
		///
		/// If the policy is not found, throws RestServerResourceNotFoundException.
		/// If the policy is read-only, throws TelreToException
		/// </summary>
		/// <param name="id">The policy ID</param>
		/// <returns></returns>
		public async Task<SignaturePolicy> GetSignaturePolicyForEditingAsync(Guid id) {
			var policy = await GetSignaturePolicyAsync(id);

			if (policy.IsReadOnly) {
				throw TelreToException.Create(ErrorCodes.ReadOnlyResource, "The policy {0} is read-only", id);
			}

			return policy;
		}

		public async Task DeleteSignaturePolicyAsync(Guid id) {
			var policy = await GetSignaturePolicyForEditingAsync(id);
			// Only marks the policy for removal; the caller must save changes.
			SignaturePolicies.Remove(policy);
		}

		/// <summary>
		/// Retrieves all security contexts available to the specified user
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		public IQueryable<SecurityContext> GetSecurityContextsVisibleToUser(string userId, bool includePendingDeletion = false) {
			// Contexts with no owner are shared and visible to every user. Contexts marked for
			// deletion are always left out here.
			var query = SecurityContexts.Where(c => (c.UserId == null || c.UserId == userId) && !c.DeleteRequested);
			return query;
		}

		/// <summary>
		/// Retrieves all security contexts owned by the specified user
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		public IQueryable<SecurityContext> GetSecurityContextsOwnedByUser(string userId, bool includePendingDeletion = false) {
			IQueryable<SecurityContext> query;
			if (includePendingDeletion) {
				query = SecurityContexts.Where(c => c.UserId == userId);
			} else {
				query = SecurityContexts.Where(c => c.UserId == userId && !c.DeleteRequested);
			}
			return query;
		}

		/// <summary>
		/// Retrieves a security context with the specified ID and accessible for use by the specified user.
		///
		/// If the user doesn't have access to the security context, throws RestServerForbiddenOperationException
		///
		/// This method does NOT check if the context can be changed by any specific user. That check should be done
		/// by the caller of this method.
		/// </summary>
		/// <param name="id">The security context id, as a string. Used only to support invalid conversions</param>
		/// <param name="userId">The id of the user that wants to access the context</param>
		/// <returns></returns>
		///
		public async Task<SecurityContext> GetSecurityContextAsync(string id, string userId) {
			Guid idGuid;
			if (!Guid.TryParse(id, out idGuid)) {
				throw RestServerResourceNotFoundException.Create(Entities.SecurityContext, General.SecurityContext, id);
			}

			return await GetSecurityContextAsync(idGuid, userId);
		}

		/// <summary>
		/// Retrieves a security context with the specified ID and accessible for use by the specified user.
		///
		/// If the user doesn't have access to the security context, throws RestServerForbiddenOperationException
		///
		/// This method does NOT check if the context can be changed by any specific user. That check should be done
		/// by the caller of this method.
		/// </summary>
		/// <param name="id">The security context id, as a Guid</param>
		/// <param name="userId">The id of the user that wants to access the context</param>
		/// <returns></returns>
		public async Task<SecurityContext> GetSecurityContextAsync(Guid id, string userId) {
			var entity = await SecurityContexts.FirstOrDefaultAsync(c => c.Id == id);

			// A context marked for deletion is reported as not found, so it can no longer be used
			// even while it waits for cleanup.
			if (entity == null || entity.DeleteRequested) {
				throw RestServerResourceNotFoundException.Create(Entities.SecurityContext, General.SecurityContext, id.ToString());
			}

			var user = await Users.FirstOrDefaultAsync(u => u.Id == userId);

			if (!entity.UserCanRead(user)) {
				throw RestServerForbiddenOperationException.Create(Entities.SecurityContext, General.SecurityContext, id.ToString());
			}

			return entity;
		}

		/// <summary>
		/// Retrieves a security context with the specified ID and accessible for use by the specified user.
        /// Throws RestServerForbiddenOperationException if the user can't edit the context.
		/// </summary>
		/// <param name="id">Id of the security context</param>
		/// <param name="userId">The id of the user that wants to access the context</param>
		/// <returns></returns>
		public async Task<SecurityContext> GetSecurityContextForEditingAsync(Guid id, string userId) {
			SecurityContext entity = await GetSecurityContextAsync(id, userId);
			var user = await Users.FirstOrDefaultAsync(u => u.Id == userId);
			if (!entity.UserCanChange(user)) {
				throw new RestServerForbiddenOperationException(Entities.SecurityContext.ToString(), General.SecurityContext, id.ToString(), "Edit");
			}

			return entity;
		}

		/// <summary>
		/// Removes the specified security context from the database.
        /// </summary>
		/// <param name="id">The GUID of the security context.</param>
		/// <param name="userId">The id of the user removing the context</param>
		/// <returns></returns>
		public async Task DeleteSecurityContextAsync(Guid id, string userId) {
			var securityContext = await GetSecurityContextForEditingAsync(id, userId);

			// While processes still refer to the context it is only marked as deleted. Its name is
			// replaced with its id, since ids are unique, so the old name is freed. The caller
			// must save changes.
			if (canDeleteSecurityContext(securityContext)) {
				SecurityContexts.Remove(securityContext);
			} else {
				securityContext.DeleteRequested = true;
				securityContext.Name = securityContext.Id.ToString();
			}
		}

		private bool canDeleteSecurityContext(SecurityContext securityContext) {
			var hasSigProcesses = SignatureProcesses.Any(p => p.SecurityContextId == securityContext.Id);
			var hasAuthProcesses = Authentications.Any(a => a.SecurityContextId == securityContext.Id);
			return !hasSigProcesses && !hasAuthProcesses;
		}

		public IQueryable<IntermediateCA> GetSystemIntermediateCAs() {
			var query = IntermediateCAs.Where(c => c.UserId == null);
			return query;
		}

		public IQueryable<IntermediateCA> GetIntermediateCAsOwnedByUser(string userId, bool isAdmin = false) {
			// When isAdmin is true every CA matches, including system ones with no owner.
			var query = IntermediateCAs.Where(c => c.UserId == userId || isAdmin);
			return query;
		}

		public IQueryable<IntermediateCA> GetIntermediateCAsVisibleToUser(string userId, bool isAdmin = false) {
			// CAs with a null UserId are system CAs and are visible to every user.
			var query = IntermediateCAs.Where(c => c.UserId == userId || isAdmin || c.UserId == null);
			return query;
		}

		public IQueryable<IntermediateCA> GetIntermediateCAs() {
			return IntermediateCAs;
		}

		public async Task<IntermediateCA> GetIntermediateCAAsync(string thumbprint, IQueryable<IntermediateCA> query) {
			// A thumbprint that is not valid hex, and any query failure, both end up as the same
			// not-found exception as a missing CA.
			try {
				var thumbBinary = PkiUtil.DecodeHexString(thumbprint);
				var ca = await query.FirstOrDefaultAsync(ca_ => ca_.CertificateThumbprint == thumbBinary);
				if (ca != null) {
					return ca;
				}
			} catch {}

			throw RestServerResourceNotFoundException.Create(Entities.IntermediateCA, General.IntermediateCA, thumbprint);
		}

		public async Task DeleteIntermediateCAAsync(string thumbprint, string userId, bool isAdmin) {
			var ca = await GetIntermediateCAAsync(thumbprint, GetIntermediateCAsOwnedByUser(userId, isAdmin));
			// Setting the entry state only marks the row for deletion; the caller must save
			// changes.
			Entry(ca).State = System.Data.Entity.EntityState.Deleted;
		}

		public async Task DeleteSystemIntermediateCAAsync(string thumbprint) {
			var ca = await GetIntermediateCAAsync(thumbprint, GetSystemIntermediateCAs());
			Entry(ca).State = System.Data.Entity.EntityState.Deleted;
		}

		/// <summary>
		/// Gets an ICertificateStore containing all CAs that can be used when building certification paths
		/// for a signature or authentication by the user.
		/// </summary>
		/// <returns></returns>
		public ICertificateStore GetCAStore(string userId) {
			var store = new MemoryCertificateStore();

			// add intermediate CAs
			foreach (var caEntry in GetIntermediateCAsVisibleToUser(userId, false)) {
				try {
					store.Add(PKCertificate.Decode(caEntry.CertificateContent));
				} catch (Exception ex) {
					logger.Warn(ex, "Error decoding intermediate CA {0}", caEntry.Id);
				}
			}
			// Certificates come from the user's own security contexts and from shared ones with no
			// owner. Contexts pending deletion are not filtered out.
			var ssContextItems = SecurityContextItems.Include(ci => ci.SecurityContext)
				.Where(ci => ci.SecurityContext.UserId == userId || ci.SecurityContext.UserId == null).ToList();
			foreach (var ci in ssContextItems) {
				try {
					store.Add(PKCertificate.Decode(ci.CertificateContent));
				} catch (Exception ex) {
					logger.Warn(ex, "Error decoding security context item {0}", ci.Id);
				}
			}

			return store;
		}

		/// <summary>
		/// Retrieves a timestamp plan with the specified ID.
		///
		/// If the plan is not found, throws RestServerResourceNotFoundException.
		///
		/// This method does NOT check if the plan can be changed by any specific user. That check should be done
		/// by the caller of this method.
		/// </summary>
		/// <param name="id">The plan ID</param>
		/// <returns></returns>
		public async Task<TimestampPlan> GetTimestampPlanAsync(Guid id) {
			var plan = await TimestampPlans.FirstOrDefaultAsync(p => p.Id == id);

			if (plan == null) {
				throw RestServerResourceNotFoundException.Create(Entities.TimestampPlan, General.TimestampPlan, id.ToString());
			}

			return plan;
		}

		public async Task<TimestampPlan> GetTimestampPlanAsync(string id) {
			Guid guid;
			if (!Guid.TryParse(id, out guid)) {
				throw RestServerResourceNotFoundException.Create(Entities.TimestampPlan, General.TimestampPlan, id);
			}

			var plan = await GetTimestampPlanAsync(guid);
			return plan;
		}

		/// <summary>
		/// Retrieves a timestamp plan with the specified ID.
		///
		/// If the plan is not found, throws RestServerResourceNotFoundException.
		/// If the plan is read-only, throws TelreToException
		/// </summary>
		/// <param name="id">The plan ID</param>
		/// <returns></returns>
		public async Task<TimestampPlan> GetTimestampPlanForEditingAsync(Guid id) {
			var plan = await GetTimestampPlanAsync(id);

			if (plan.IsReadOnly) {
				throw TelreToException.Create(ErrorCodes.ReadOnlyResource, "The timestamp plan {0} is read-only", id);
			}
			return plan;
		}

		public async Task DeleteTimestampPlanAsync(Guid id) {
			var plan = await GetTimestampPlanForEditingAsync(id);

			// a plan can be deleted if it's not read-only and all its requesters can be deleted
			var canBeRemoved = await CanRemoveTimestampPlanAsync(plan);

			if (canBeRemoved) {
				TimestampPlans.Remove(plan);
			} else {
				// A plan that still has a requester with timestamp requests on record cannot be
				// deleted.
				throw new RestServerForbiddenOperationException(Api.Entities.TimestampPlan.ToString(), General.TimestampPlan, id.ToString(), "The resource cannot be removed");
			}
		}

		public async Task<bool> CanRemoveTimestampPlanAsync(TimestampPlan plan) {
			if (plan.IsReadOnly) {
				return false;
			}
			// a plan can be deleted if it's not read-only and all its requesters can be deleted
			foreach (var planRequester in plan.Requesters) {
				var planRequesterCanBeRemoved = await CanRemoveTimestampRequesterAsync(planRequester.Id);
				if (!planRequesterCanBeRemoved) {
					return false;
				}
			}
			return true;
		}

		public async Task<List<TimestampRequester>> GetTimestampRequestersAsync(Guid planId, bool includePendingDeletion = false) {
			// Requesters soft-deleted through DeleteTimestampRequesterAsync are left out unless
			// asked for.
			if(includePendingDeletion)
				return await TimestampRequesters.Where(tr => tr.PlanId == planId).ToListAsync();
			return await TimestampRequesters.Where(tr => tr.PlanId == planId && !tr.Deleted).ToListAsync();
		}

		/// <summary>
		/// Retrieves a timestamp requester with the specified ID.
		///
		/// If the requester is not found, throws RestServerResourceNotFoundException.
		/// </summary>
		/// <param name="id">The timestamp requester ID</param>
		/// <returns></returns>
		public async Task<TimestampRequester> GetTimestampRequesterAsync(Guid id) {
			var plan = await TimestampRequesters.FirstOrDefaultAsync(r => r.Id == id);

			if (plan == null) {
				throw RestServerResourceNotFoundException.Create(Entities.TimestampRequester, General.TimestampRequester, id.ToString());
			}

			return plan;
		}

		public async Task DeleteTimestampRequesterAsync(Guid id) {
			var entity = await GetTimestampRequesterAsync(id);
			// a requester can be deleted if it has not been used yet
			var canBeRemoved = await CanRemoveTimestampRequesterAsync(id);

			if (canBeRemoved) {
				TimestampRequesters.Remove(entity);
			} else {
				// once a Timestamp Requester has been used, it should be kept on our database and just marked as deleted
				entity.Deleted = true;
				// we've to change the name because otherwise we'd violate the unique index with the name
				entity.Name = entity.Name + "_" + entity.Id.ToString();
			}
		}

		public async Task<bool> CanRemoveTimestampRequesterAsync(Guid id) {
			var timestampRequestExists = await TimestampRequests.AnyAsync(r => r.RequesterId == id);
			return !timestampRequestExists;
		}

		/// <summary>
		/// Retrieves a signature process with the specified token.
		///
		/// If the process is not found, throws RestServerResourceNotFoundException.
		/// If the userId parameter is given and differs from the process's user,
		/// throws RestServerForbiddenOperationException.
		/// </summary>
		/// <param name="token">The signature process token</param>
		/// <param name="userId">
		/// The id of the user that wants to access the process, or <c>null</c> to skip the owner check
		/// </param>
		/// <returns></returns>
		public async Task<SignatureProcess> GetSignatureProcessAsync(Token token, string userId = null) {
			var process = await SignatureProcesses.FirstOrDefaultAsync(s => s.ClientSideSignatureId == token.Id);

			if (process == null) {
				throw RestServerResourceNotFoundException.Create(Entities.Signature, General.SignatureProcess, token.Value);
			}

			// avoid user changes in the signing
			// if the given userId is different from the one of the process then raises an exception
			if (userId != null && process.UserId != userId) {
                throw RestServerForbiddenOperationException.Create(Entities.Signature, General.SignatureProcess, token.Value);
			}

			return process;
		}

		public async Task<ClientSideSignature> GetClientSideSignatureAsync(Token token) {
			logger.Trace("Locating ClientSideSignature -- Id: {0}", token.Id);

			var signature = await ClientSideSignatures.FirstOrDefaultAsync(c => c.Id == token.Id);

			if (signature == null) {
				logger.Debug($"ClientSideSignature not found -- Id: {token.Id}");
				throw RestServerResourceNotFoundException.Create(Entities.PendingSignature, General.PendingSignature, token.Value);
			}

			logger.Trace($"ClientSideSignature found -- Id: {token.Id}");
			return signature;
		}

		/// <summary>
		/// Retrieves an authentication process with the specified token.
		///
		/// If the process is not found, throws RestServerResourceNotFoundException.
		/// </summary>
		/// <param name="token">The authentication token</param>
		/// <param name="userId">The id of the user that wants to access the context</param>
		/// <returns></returns>
		public async Task<Authentication> GetAuthProcessAsync(Token token, string userId) {
			var process = await Authentications.FirstOrDefaultAsync(s => s.ClientSideSignatureId == token.Id);

			if (process == null) {
				throw RestServerResourceNotFoundException.Create(Entities.Authentication, General.Authentication, token.Value);
			}

			// Unlike GetSignatureProcessAsync, the owner check here is always done, and a null
			// userId matches only a process with no owner.
			if (process.UserId != userId) {
				throw RestServerForbiddenOperationException.Create(Entities.Authentication, General.Authentication, token.Value);
			}

			return process;
		}

		/// <summary>
		/// Retrieves all API Transactions for a given UserID
		/// </summary>
		/// <param name="userId"></param>
		/// <returns></returns>
		public IQueryable<ApiTransaction> GetApiTransactions(string userId) {
			var query = ApiTransactions.Where(t => t.UserId == userId).OrderByDescending(t => t.DateUtc);
			return query;
		}

		/// <summary>
		/// Retrieves an API Transaction with the specified id
		///
		/// If the API Transaction is not found, throws RestServerResourceNotFoundException.
		/// </summary>
		/// <param name="id">The API Transaction ID</param>
		/// <returns></returns>
		public async Task<ApiTransaction> GetApiTransaction(Guid id) {
			var transaction = await ApiTransactions.FirstOrDefaultAsync(t => t.Id == id);

			if (transaction == null) {
				throw RestServerResourceNotFoundException.Create(Entities.ApiTransaction, General.ApiTransaction, id.ToString());
			}

			return transaction;
		}

		/// <summary>
		/// Retrieves an API Transaction with the specified ID and accessible for use by the specified user.
		///
		/// If the user doesn't have access to the API Transaction, throws RestServerForbiddenOperationException
		/// </summary>
		/// <param name="id">The API Transaction id, as a string. Used only to support invalid conversions</param>
		/// <param name="userId">The id of the user that wants to access the context</param>
		/// <returns></returns>
		///
		public async Task<ApiTransaction> GetApiTransaction(string id, string userId) {
			Guid idGuid;
			if (!Guid.TryParse(id, out idGuid)) {
				throw RestServerResourceNotFoundException.Create(Entities.ApiTransaction, General.ApiTransaction, id);
			}

			var entity = await GetApiTransaction(idGuid);

			var user = entity.UserId != userId;
			// Same rule as GetEvent: the owner or an admin. An unknown userId ends in
			// NullReferenceException.
			if (user) {
				var currentUser = await Users.FirstOrDefaultAsync(u => u.Id == userId);
				user = !currentUser.IsAdmin;
			}
			if (user) {
				throw RestServerForbiddenOperationException.Create(Entities.ApiTransaction, General.ApiTransaction, id);
			}

			return entity;
		}

		/// <summary>
		/// Retrieves a transaction limit with the specified ID.
		/// </summary>
		/// <param name="id">The transaction limit ID</param>
		/// <returns>The TransactionLimitModel object</returns>
		public async Task<TransactionLimitModel> GetTransactionLimitModelByIdAsync(Guid id) {
			// Left join of limits to timestamp plans on Parameter equal to the plan id as text. A
			// limit with no matching plan still comes back, with Parameter set to null. Returns
			// null when the id is missing or the limit is marked deleted.
			var result = await ApiTransactionLimits.Where(c => c.Id == id && c.Deleted == false)
				.GroupJoin(TimestampPlans,
					limit => limit.Parameter,
					timestampPlan => timestampPlan.Id.ToString(),
					(limit, joint) => new {
						limit, 
						joint
					})
				.SelectMany(
					tuple => tuple.joint.DefaultIfEmpty(),
					(tuple, timestampPlan) => new TransactionLimitModel {
						Id = tuple.limit.Id,
						Limit = tuple.limit.Limit,
						Tolerance = tuple.limit.TolerancePercentage,
						TypeCode = tuple.limit.TypeCode,
						Warning = tuple.limit.WarningPercentage,
						Parameter = timestampPlan.Name,
						UserId = tuple.limit.UserId
					}
				).FirstOrDefaultAsync();

			return result;
		}

		/// <summary>
		/// Retrieves all transaction limits associated with an userId.
		/// </summary>
		/// <param name="userId">User ID</param>
		/// <returns>An array of TransactionLimitModel objects</returns>
		public IQueryable<TransactionLimitModel> GetTransactionLimitsByUserId(string userId) {
			// Same left join as GetTransactionLimitModelByIdAsync, but UserId is not filled in on
			// the returned models.
			var query = ApiTransactionLimits.Where(c => c.UserId == userId && c.Deleted == false)
				.GroupJoin(TimestampPlans,
					limit => limit.Parameter,
					timestampPlan => timestampPlan.Id.ToString(),
					(limit, joint) => new {
						limit,
						joint
					})
				.SelectMany(
					tuple => tuple.joint.DefaultIfEmpty(),
					(tuple, timestampPlan) => new TransactionLimitModel {
						Id = tuple.limit.Id,
						Limit = tuple.limit.Limit,
						Tolerance = tuple.limit.TolerancePercentage,
						TypeCode = tuple.limit.TypeCode,
						Warning = tuple.limit.WarningPercentage,
						Parameter = timestampPlan.Name
					}
				);
			return query;
		}

		/// <summary>
		/// Retrieves all transaction limits associated with an userId and TypeCode.
		/// </summary>
		/// <param name="userId">User ID</param>
		/// <param name="typeCode">Type code</param>
		/// <param name="parameter">Parameter</param>
		/// <returns>An array of ApiTransactionLimits objects</returns>
		public IQueryable<ApiTransactionLimits> GetTransactionLimitsByUserIdAndTypeCode(string userId, string typeCode, string parameter) {
			var query = ApiTransactionLimits.Where(c => c.UserId == userId && c.TypeCode == typeCode && c.Deleted == false);
			// An empty or null parameter matches only limits whose Parameter is null, never ones
			// with an empty string.
			if (!string.IsNullOrEmpty(parameter)) {
				query = query.Where(c => c.Parameter == parameter);
			} else {
				query = query.Where((c => c.Parameter == null));
			}			
			return query;
		}

		/// <summary>
		/// Retrieves a specified transaction limit
		/// </summary>
		/// <param name="id">The transaction limit Guid</param>
		/// <returns>ApiTransactionLimits object</returns>
		public async Task<ApiTransactionLimits> GetTransactionLimitByIdAsync(Guid id) {
			return await ApiTransactionLimits
				.Where(c => c.Id == id && c.Deleted == false)
				.FirstOrDefaultAsync();
		}

		/// <summary>
		/// Retrieves a list of transaction limits for the system, by mapping the
		/// transaction limits and using the type code with the ts parameter appended.
		/// </summary>
		/// <returns>An array of TransactionLimitSetting</returns>
		public async Task<Dictionary<string, TransactionLimitSetting>> GetTransactionLimitsForSystemAsync()
		{
			var tstCode = EnumEncoding.GetCode(TransactionTypes.Timestamp);
			var result = await ApiTransactionLimits
				.Where(c => c.Deleted == false && c.UserId == null)
				.Select(limit => new TransactionLimitSetting {
					Key = limit.TypeCode.Trim() + (limit.TypeCode.Trim() == tstCode && !string.IsNullOrEmpty(limit.Parameter) ? "_" + limit.Parameter : ""),
					Limit = limit.Limit,
					Tolerance = limit.TolerancePercentage,
					Warning = limit.WarningPercentage
				})
				.ToDictionaryAsync(t => t.Key);

			return result;
		}
		
		/// <summary>
		/// Retrieves a list of transaction limits for the users, by mapping the
		/// transaction limits and using the type code with the ts parameter appended.
		/// </summary>
		/// <returns>An array of TransactionLimitSetting</returns>
		public async Task<Dictionary<string, TransactionLimitSetting>> GetTransactionLimitsForUsersAsync()
		{
			var tstCode = EnumEncoding.GetCode(TransactionTypes.Timestamp);
			var result = await ApiTransactionLimits
				.Where(c => c.Deleted == false && c.UserId != null)
				.Select(limit => new TransactionLimitSetting {
					Key = limit.UserId + "_" + limit.TypeCode.Trim() + (limit.TypeCode.Trim() == tstCode && !string.IsNullOrEmpty(limit.Parameter) ? "_" + limit.Parameter : ""),
					Limit = limit.Limit,
					Tolerance = limit.TolerancePercentage,
					Warning = limit.WarningPercentage
				})
				.ToDictionaryAsync(t => t.Key);

			return result;
		}

		/// <summary>
		/// Retrieves a count of transactions for the users, by mapping the
		/// transaction count and using the type code with the ts parameter appended.
		/// </summary>
		/// <returns>An array of TransactionLimitCount</returns>
		public async Task<Dictionary<string, TransactionLimitCount>> GetTransactionCountMonthlyForUsersAsync() {
			var tstCode = EnumEncoding.GetCode(TransactionTypes.Timestamp);

			// The month window is half-open and in UTC: for any day in March it covers from March
			// 1 00:00 up to, but not including, April 1 00:00.
			var currentDateTime = DateTime.UtcNow.Date;
			var firstDayOfMonth = new DateTime(currentDateTime.Year, currentDateTime.Month, 1);
			var firstDayNextMonth = firstDayOfMonth.AddMonths(1);
				
			var result = await ApiTransactions
                .Where(t => t.Success == true && t.DateUtc >= firstDayOfMonth && t.DateUtc < firstDayNextMonth)
                .GroupBy(t => new {
					t.UserId,
					t.TypeCode,
					t.Parameter
				})
				.Select(tc => new TransactionLimitCount {
					Key = tc.Key.UserId + "_" + tc.Key.TypeCode.Trim() + (tc.Key.TypeCode.Trim() == tstCode && !String.IsNullOrEmpty(tc.Key.Parameter) ? "_" + tc.Key.Parameter.Trim() : ""),
					UserId = tc.Key.UserId,
					TypeCode = tc.Key.TypeCode.Trim(),
					Count = tc.Count()
				})
				.ToListAsync();

			var resultDict = new Dictionary<string, TransactionLimitCount>();
			// Several rows can share a key here: non-timestamp keys leave out the parameter, so
			// groups that differ only by parameter land on one key and their counts are added
			// together. Timestamp rows with a parameter already have distinct keys; a repeat
			// timestamp key is kept at its first count.
			foreach (var transLimit in result) {
				if (resultDict.TryGetValue(transLimit.Key, out var tempCount)) {
					// Timestamp counts are not compressed, since their Key already holds the parameter
					if (tempCount.TypeCode != EnumEncoding.GetCode(TransactionTypes.Timestamp)) {
						// Compress the count of transactions because we're not using the parameter in the Key, like Timestamp transactions
						tempCount.Count += transLimit.Count;
					}
				} else {
					resultDict.Add(transLimit.Key, transLimit);
				}
			}

			return resultDict;
		}

		/// <summary>
		/// Retrieves a list of users that have been blocked
		/// </summary>
		/// <returns>List of blocked Users</returns>
		public async Task<List<string>> GetBlockedUsersAsync() {
			var result = await Users.Where(u => u.IsBlocked == true).Select(u => u.Id).ToListAsync();
			return result;
		}

		/// <summary>
		/// Retrieves the process that originated this client-side signature/authentication
		/// </summary>
		/// <param name="token">The signature token</param>
		/// <returns>A SignatureProcess or Authentication</returns>
		public async Task<object> GetClientSideSignatureOriginatorAsync(Token token) {
			logger.Trace("Locating ClientSideSignature originator -- Id: {0}", token.Id);

			// is it an authentication?
			var authProcess = await Authentications.FirstOrDefaultAsync(s => s.ClientSideSignatureId == token.Id);
			if (authProcess != null) {
				logger.Trace("ClientSideSignature originator found: authProcess {0}", authProcess.Id);
				return authProcess;
			}

			// original signature process?
			var signatureProcess = await SignatureProcesses.FirstOrDefaultAsync(s => s.ClientSideSignatureId == token.Id);
			if (signatureProcess != null) {
				logger.Trace("ClientSideSignature originator found: signatureProcess {0}", signatureProcess.Id);
				return signatureProcess;
			}

			logger.Debug($"ClientSideSignature originator not found -- Id: {token.Id}");
			throw new Exception("Could not find the process that originated the client-side signature " + token.Id);
		}

		/// <summary>
		/// Retrieves an user
		/// </summary>
		/// <param name="id">The user id</param>
		/// <returns>An user</returns>
		public async Task<ApplicationUser> GetUserAsync(string id) {
			var process = await Users.FirstOrDefaultAsync(u => u.Id == id);
			if (process == null) {
				throw RestServerResourceNotFoundException.Create(Entities.User, General.User, id);
			}
			return process;
		}

		protected override void OnModelCreating(DbModelBuilder modelBuilder) {
			base.OnModelCreating(modelBuilder);
			modelBuilder.AddCommonConventions();
		}

		#region Settings managing

		public RegionAndTime GetRegionAndTimePreferencesForNewUsers() {
			return new RegionAndTime {
				CultureName = Settings.NewcomerCulture,
				DateFormat = Settings.NewcomerDateFormat,
				TimeZoneId = Settings.NewcomerTimeZone,
			};
		}

		public void SetRegionAndTimePreferencesForNewUsers(RegionAndTime data) {
			// The async setting writes are run on the thread pool and waited on, so this
			// synchronous method returns only once all three are stored, and any error is rethrown
			// to the caller.
			Task.Run(async () => {
				await Settings.SetAsync(Api.Settings.NewcomerCulture, data.CultureName);
				await Settings.SetAsync(Api.Settings.NewcomerDateFormat, data.DateFormat.ToString());
                await Settings.SetAsync(Api.Settings.NewcomerTimeZone, data.TimeZoneId);
			}).GetAwaiter().GetResult();
		}
		#endregion
	}
}
