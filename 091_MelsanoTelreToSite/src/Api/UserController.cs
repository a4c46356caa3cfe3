using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.User;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.Cache;
using Melsano.TelreTo.Site.Models;
using Melsano.TelreTo.Site.Providers;
using Microsoft.AspNet.Identity;

namespace Melsano.TelreTo.Site.Api {
	public class UserController : BaseApiController {

		/// <summary>
		/// Returns a paginated list of users.
		/// </summary>
		/// <remarks>
		/// Requires a Bearer token belonging to an administrator.
		/// </remarks>
		[ClaimsAuthorization("IsAdmin", "True")]
		[HttpGet]
		[Route("Api/Users")]
		[ResponseType(typeof(PaginatedList<UserSummary>))]
		public async Task<IHttpActionResult> List(
            [FromUri] PaginatedRequest pagination,
            [FromUri] UserSearchRequest search
        ) {

            // Ordering by Id gives pagination a stable order, so the same filter and page number
            // return the same rows between calls.
            var query = makeQuery(search).OrderBy(u => u.Id);
            PaginatedList<UserSummary> response = await Paginate(pagination, query, u => u.ToSummary());
            return Ok(response);
		}

        /// <summary>
        /// Returns a list of users.
        /// </summary>
        /// <remarks>
        /// Requires a Bearer token belonging to an administrator.
        /// </remarks>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpGet]
        [Route("Api/AllUsers")]
        [ResponseType(typeof(List<UserSummary>))]
        public async Task<IHttpActionResult> ListNonPaginated(
            [FromUri] UserSearchRequest search
        ) {
            // No page limit applies here, so the whole filtered user table is loaded into memory.
            var users = await makeQuery(search).ToListAsync();
            var response = users.Select(u => u.ToSummary());
            return Ok(response);
        }

        /// <summary>
        /// Returns information on the current user.
        /// </summary>
        /// <remarks>
        /// Any valid authentication mechanism that assigns a user can be used on this method.
        /// </remarks>
		[HttpGet]
        [Route("Api/User")]
        [ResponseType(typeof(UserModel))]
        public async Task<IHttpActionResult> Get() {
            ApplicationUser user = await GetApplicationUserAsync();
            UserModel response = user.ToModel();
            // The current user is never offered deletion of their own account, which matches the
            // self check in Delete.
            response.CanDelete = false;
            return Ok(response);
        }

        /// <summary>
        /// Returns information a user.
        /// </summary>
        /// <remarks>
        /// Requires a Bearer token belonging to an administrator.
        /// </remarks>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpGet]
        [Route("Api/Users/{id}")]
        [ResponseType(typeof(UserModel))]
        public async Task<IHttpActionResult> Get(string id) {
            var user = await UserManager.FindByIdAsync(id);
            if (user == null) {
                return NotFound();
            }
            UserModel response = user.ToModel();
            return Ok(response);
        }
        
        /// <summary>
        /// Creates a new user.
        /// </summary>
        /// <remarks>
        /// Requires a Bearer token belonging to an administrator.
        /// </remarks>
        [ClaimsAuthorization("IsAdmin", "True")]
		[HttpPost]
		[Route("Api/Users")]
        [ResponseType(typeof(UserModel))]
		public async Task<IHttpActionResult> Post(UserPostRequest request) {

			if (!ModelState.IsValid) {
				return BadRequest(ModelState);
			}

			var user = new ApplicationUser {
                UserName = request.Username,
            };

            // Settings are set up on the new user before CreateAsync, so they are stored with the
            // user.
            user.InitializeSettings(OwinDbContext);

			IdentityResult result;
			// An empty or missing password creates a user with no password; only a non-empty one
			// goes through the password path.
			if (string.IsNullOrEmpty(request.Password)) {
                result = await UserManager.CreateAsync(user);
            } else {
                result = await UserManager.CreateAsync(user, request.Password);
            }
			if (!result.Succeeded) {
				return getIdentityOperationError(result);
			}

            UserModel response;
            // The response is read back from a new context so it reflects the stored row; the
            // lookup by UserName assumes user names are unique.
            using (var db = new ApplicationDbContext()) {
                var savedUser = db.Users.First(u => u.UserName == request.Username);
                response = savedUser.ToModel();
            }

			return Ok(response);
		}

        /// <summary>
        /// Edits a user.
        /// </summary>
        /// <remarks>
        /// Requires a Bearer token belonging to an administrator.
        /// </remarks>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpPut]
        [Route("Api/Users/{id}")]
        [ResponseType(typeof(UserModel))]
        public async Task<IHttpActionResult> Put(string id, UserData request) {

            if (!ModelState.IsValid) {
                return BadRequest(ModelState);
            }

            var user = await UserManager.FindByIdAsync(id);
            if (user == null) {
                return NotFound();
            }

            if (request.IsAdmin && !user.IsAdmin) {
                await UserManager.AddClaimAsync(id, new Claim("IsAdmin", true.ToString()));
            } else if (!request.IsAdmin && user.IsAdmin) {
                // The self check runs only when admin rights would be removed, so an admin can
                // still edit other fields of their own account.
                if (id == UserId) {
                    // Disallow the removal of the admin claim from the user that corresponds to the current admin
                    return BadRequest("You cannot revoke your own administrative priviledges");
                }
                // Removing the admin claim and bumping TokenResetCount share one transaction, so a
                // user never loses the claim while keeping the old count.
                using (var transaction = OwinDbContext.Database.BeginTransaction()) {
                    await UserManager.RemoveClaimAsync(id, new Claim("IsAdmin", true.ToString()));
                    // Incrementing TokenResetCount is tied to revoking admin rights; the counter
                    // is changed only here, in this method.
                    user.TokenResetCount++;
                    await OwinDbContext.SaveChangesAsync();
                    transaction.Commit();
                }
            }

            if (user.CustomerId != request.CustomerId) {
                user.CustomerId = request.CustomerId;
                await OwinDbContext.SaveChangesAsync();
            }

            // Each field is compared first, so a request that changes nothing makes no write and
            // leaves the block list untouched.
            if (user.IsBlocked != request.IsBlocked) {
                user.IsBlocked = request.IsBlocked;
                // update block list
                if (user.IsBlocked) {
                    // The in-memory block list is updated before SaveChangesAsync; if the save
                    // throws, the cache and the database disagree until the cache is rebuilt.
                    AppCache.BlockedUsers.Add(user.Id);
                } else {
                    AppCache.BlockedUsers.Remove(user.Id);
                }
                await OwinDbContext.SaveChangesAsync();
            }

            var response = user.ToModel();

            return Ok(response);
        }

        // PUT Api/Users/5/Password
        /// <summary>
        /// Sets the password of a user.
        /// </summary>
        /// <remarks>
        /// Requires a Bearer token belonging to an administrator.
        /// </remarks>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpPut]
        [Route("Api/Users/{id}/Password")]
        public async Task<IHttpActionResult> ResetPassword(string id, UserPutPasswordRequest request) {

            if (!ModelState.IsValid) {
                return BadRequest(ModelState);
            }

            // Remove and add run in one transaction; returning before Commit disposes the
            // transaction and rolls it back, so a rejected new password leaves the old password in
            // place.
            using (var transaction = OwinDbContext.Database.BeginTransaction()) {
                // Remove user password if it exists
                IdentityResult result = await UserManager.RemovePasswordAsync(id);
                if (!result.Succeeded) {
                    return getIdentityOperationError(result);
                }

                // Add new password
                result = await UserManager.AddPasswordAsync(id, request.Password);
                if (!result.Succeeded) {
                    return getIdentityOperationError(result);
                }

                transaction.Commit();
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Clears the password of a user.
        /// </summary>
        /// <remarks>
        /// Requires a Bearer token belonging to an administrator.
        /// </remarks>
        [ClaimsAuthorization("IsAdmin", "True")]
        [HttpDelete]
        [Route("Api/Users/{id}/Password")]
        public async Task<IHttpActionResult> ClearPassword(string id) {

            // Returning before Commit disposes the transaction and rolls back any partial change.
            using (var transaction = OwinDbContext.Database.BeginTransaction()) {
                // Remove user password if it exists
                IdentityResult result = await UserManager.RemovePasswordAsync(id);
                if (!result.Succeeded) {
                    return getIdentityOperationError(result);
                }

                transaction.Commit();
            }

            return StatusCode(HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Deletes a user. Its security contexts and intermediate CAs will also be deleted.
        /// </summary>
        /// <remarks>
        /// Requires a Bearer token belonging to an administrator.
        /// </remarks>
        [ClaimsAuthorization("IsAdmin", "True")]
		[HttpDelete]
		[Route("Api/Users/{id}")]
		public async Task<IHttpActionResult> Delete(string id) {

			if (!ModelState.IsValid) {
				return BadRequest(ModelState);
			}

			// Blocks deleting one's own account, which would cut off the caller.
			if (id == UserId) {
				return BadRequest("You cannot delete the user that corresponds to yourself");
			}

			var user = await UserManager.FindByIdAsync(id);
			if (user == null) {
				return NotFound();
			}
			// Users that fail CanDelete are refused before any row is touched.
			if (!user.CanDelete) {
				return BadRequest(string.Format("The user {0} cannot be deleted", user.UserName));
			}

            // Contexts and intermediate CAs are marked Deleted before the user is deleted, and all
            // of it is committed together so no child rows are left without their user.
            using (var transaction = OwinDbContext.Database.BeginTransaction()) {
                // ToList copies each collection first, so entries can change state while the list
                // is walked.
                user.SecurityContexts.ToList().ForEach(c => OwinDbContext.Entry(c).State = EntityState.Deleted);
                user.IntermediateCAs.ToList().ForEach(c => OwinDbContext.Entry(c).State = EntityState.Deleted);
                await UserManager.DeleteAsync(user);
                transaction.Commit();
            }
			
			return StatusCode(HttpStatusCode.NoContent);
		}

		/// <summary>
		/// Returns information on a long-term token of a user.
		/// </summary>
		/// <remarks>
		/// Requires a Bearer token belonging to an administrator.
		/// </remarks>
		[ClaimsAuthorization("IsAdmin", "True")]
		[HttpGet]
        [Route("Api/Users/{id}/LongTermToken")]
		[ResponseType(typeof(GetLongTermTokenResponse))]
		public async Task<IHttpActionResult> GetLongTermToken(string id) {

            var user = await UserManager.FindByIdAsync(id);

            // The token is generated with the caller's id, and the changes it makes are saved by
            // the SaveChangesAsync that follows.
            var response = await ApplicationOAuthProvider
                .GenerateLongTermTokenAsync(OwinDbContext, UserManager, user, ClientLibHeader, UserId);
            await OwinDbContext.SaveChangesAsync();            

            return Ok(response);
        }


        private IHttpActionResult getIdentityOperationError(IdentityResult result) {
            // Identity errors become model-state errors under an empty key; with no error messages
            // a plain 400 is returned.
            if (result.Errors != null && result.Errors.Any()) {
                foreach (var err in result.Errors) {
                    ModelState.AddModelError("", err);
                }
                return BadRequest(ModelState);
            }
            return BadRequest();
        }

        private IQueryable<ApplicationUser> makeQuery(UserSearchRequest request) {

            var query = OwinDbContext.Users.AsQueryable();

            // A null search request means no filters, so every user is returned.
            if (request == null) return query;

            if (!string.IsNullOrEmpty(request.Username)) {
                // Username matching is a substring match, so "ann" also matches "joanna".
                query = query.Where(u => u.UserName.Contains(request.Username));
            }

            // IsBlocked is three-state: null skips the filter, true or false keeps only users with
            // that value.
            if (request.IsBlocked != null) {
                query = query.Where(q => q.IsBlocked == request.IsBlocked.Value);
            }

            // CustomerId must match exactly; an empty value applies no filter.
            if (!string.IsNullOrEmpty(request.CustomerId)) {
                query = query.Where(q => q.CustomerId == request.CustomerId);
            }

            return query;
        }

    }

}
