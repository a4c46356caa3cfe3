/*
 * Provides admin-only endpoints to list, read, create, rename and delete timestamp plans, reading
 * and writing through the shared OwinDbContext and mapping entities with ToSummary or ToModel.
 * Plan names are unique across all plans, checked with Any before create and rename, and a clash
 * returns 400 with a message instead of throwing.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using NLog;
using Melsano.TelreTo.Api.TimestampPlan;
using System.Collections.Generic;
using Melsano.TelreTo.Site.Classes;
using System.Web.Http.Description;
using System.Data.Entity;
using System.Linq;

namespace Melsano.TelreTo.Site.Api {

    /// <summary>
    /// Controller that provides a REST interface to manage timestamp plans
    /// </summary>
    [RoutePrefix("Api/TimestampPlans")]
    [ClaimsAuthorization("IsAdmin", "True")]
    public class TimestampPlanController : BaseApiController {

        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Get summaries of all existing timestamp plans
        /// </summary>
        [HttpGet]
        [Route("")]
        [ResponseType(typeof(List<TimestampPlanSummary>))]
        public async Task<IHttpActionResult> List() {
            // Loads every plan without filtering, materialised before mapping.
            var plans = await OwinDbContext
                .TimestampPlans
                .ToListAsync();
            var response = plans.ConvertAll(p => p.ToSummary());
            return Ok(response);
        }

        /// <summary>
        /// Gets the model of a given timestamp plan
        /// </summary>
        [HttpGet]
        [Route("{id}")]
        [ResponseType(typeof(TimestampPlanModel))]
        public async Task<IHttpActionResult> Get(Guid id) {
            // The plan is fetched by id alone, with no user scoping; the class-level claim
            // requirement limits callers to admins.
            var plan = await OwinDbContext.GetTimestampPlanAsync(id);
            var model = plan.ToModel();
            return Ok(model);
        }

        /// <summary>
        /// Creates a timestamp plan
        /// </summary>
        [HttpPost]
        [Route("")]
        [ResponseType(typeof(TimestampPlanModel))]
        public async Task<IHttpActionResult> Post(TimestampPlanData data) {
            // The name check spans all plans, not just those of one user.
            if (OwinDbContext.TimestampPlans.Any(p => p.Name == data.Name)) {
                return BadRequest("There is already a timestamp plan with the same given name");
            }
            // Create receives the db context itself and no Add call follows here, so the save
            // below relies on Create having attached the plan.
            var entity = Classes.TimestampPlan.Create(OwinDbContext, data.Name);
            await OwinDbContext.SaveChangesAsync();

            var model = entity.ToModel();
            var uri = new Uri(Request.RequestUri, "/Api/TimestampPlans/" + entity.Id);
            return Created(uri, model);
        }

        /// <summary>
        /// Updates a timestamp plan
        /// </summary>
        [HttpPut]
        [Route("{id}")]
        [ResponseType(typeof(TimestampPlanModel))]
        public async Task<IHttpActionResult> Put(Guid id, TimestampPlanData data) {
            // Only Name is updatable. Example: renaming "A" to "B" returns 400 if another plan is
            // already named "B", while sending "A" again skips both the check and the save.
            var plan = await OwinDbContext.GetTimestampPlanForEditingAsync(id);
            if (plan.Name != data.Name) {
                if (OwinDbContext.TimestampPlans.Any(p => p.Name == data.Name)) {
                    return BadRequest("There is already a timestamp plan with the same given name");
                }
                plan.Name = data.Name;
                await OwinDbContext.SaveChangesAsync();
            }

            var model = plan.ToModel();
            return Ok(model);
        }

        /// <summary>
        /// Deletes a timestamp plan
        /// </summary>
        [HttpDelete]
        [Route("{id}")]
        public async Task<IHttpActionResult> Delete(Guid id) {
            // The deletion is committed by the following SaveChangesAsync; success returns 204
            // with no body.
            await OwinDbContext.DeleteTimestampPlanAsync(id);
            await OwinDbContext.SaveChangesAsync();

            return StatusCode(HttpStatusCode.NoContent);
        }
    }
}
