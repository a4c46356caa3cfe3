/*
 * Handles database setup and maintenance through MVC pages. Every action first passes a gate that
 * returns 403 unless the request is local, over HTTPS, or the AllowInsecureMaintenance setting is
 * true. Index asks the database manager for the database state. It redirects home when the
 * database is ready and otherwise shows a view for the update, no-access or configure state.
 * UpdateDatabase and CheckDatabase fall back into Index. Configure does the first-time setup: it
 * validates the form and the SDK license, then creates the Admin user with an admin claim,
 * instance settings and an optional security context inside one transaction, and finally confirms
 * that the database now reports ready.
 */
using Melsano.CommonEntityFramework;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.BL;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using System.Threading.Tasks;
using System.Security.Claims;
using NLog;
using System.Threading;

namespace Melsano.TelreTo.Site.Controllers
{
    public class MaintenanceController : Controller
    {

        private ApplicationDbContext _owinDbContext = null;
        /// <summary>
        /// Fetched from the OWIN context on first use and cached for the rest of this controller
        /// instance.
        /// </summary>
        protected ApplicationDbContext OwinDbContext
        {
            get
            {
                if (_owinDbContext == null)
                {
                    _owinDbContext = Request.GetOwinContext().Get<ApplicationDbContext>();
                }
                return _owinDbContext;
            }
        }

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            base.OnActionExecuting(filterContext);

            bool allowInsecure;
            // A missing or unparsable setting counts as false.
            if (!bool.TryParse(ConfigurationManager.AppSettings["AllowInsecureMaintenance"], out allowInsecure))
            {
                allowInsecure = false;
            }

            // A remote plain-HTTP request with the setting absent is blocked. Assigning
            // filterContext.Result keeps the action from running.
            if (!allowInsecure && !Request.IsLocal && !Request.IsSecureConnection)
            {
                // Return a HTTP 403 status
                Response.StatusCode = 403;
                ViewData["Message"] = "Error: This resource can only be accessed over HTTPS or locally. To override this behavior, set the application setting AllowInsecureMaintenance to True";
                filterContext.Result = View("Forbidden");
            }

        }


        public ActionResult Index()
        {
            DatabaseStates state;
            // A true result means the database is ready; otherwise state says why not.
            if (Global.DbManager.Check(out state))
            {
                // sleep to make sure all connections are reestablished
                Thread.Sleep(Global.DbManager.MinCheckInterval + TimeSpan.FromSeconds(1));
                return RedirectToAction("Index", "Home");
            }

            ViewBag.DbState = state;

            switch (state)
            {
                case DatabaseStates.NeedsUpdate:
                case DatabaseStates.NotInitialized:
                    return View("DatabaseOutdated");
                case DatabaseStates.NoAccess:
                    return View("NoAccess");
                case DatabaseStates.Ok:
                    return View("Configure");
            }
            // Any state not listed above is unsupported.
            throw new NotSupportedException();
        }


        [HttpPost]
        public ActionResult UpdateDatabase(UpdateDatabaseModel model)
        {
            string message;
            // On failure the manager's message is shown on the outdated view. On success, Index
            // decides the next page.
            if (!Global.DbManager.Update(model, out message))
            {
                ViewBag.Message = message;
                return View("DatabaseOutdated");
            }

            return Index();
        }

        [HttpPost]
        public ActionResult Configure(ConfigureModel model)
        {
            DatabaseStates currentState;
            // Setup continues only when the database is not yet ready but reports Ok, which is the
            // state that shows the configure view; otherwise Index sends the user to the right
            // page.
            if (Global.DbManager.Check(out currentState) || currentState != DatabaseStates.Ok)
            {
                return Index();
            }

            // Each message is set before its check, so the view returned shows the message of the
            // first check that fails.
            ViewBag.Message = "Fill the administrator password";
            if (string.IsNullOrEmpty(model.AdminPassword))
            {
                return View();
            }

            ViewBag.Message = "Fill the SDK license";
            if (string.IsNullOrEmpty(model.SdkBinaryLicense))
            {
                return View();
            }

            ViewBag.Message = "The passwords do not match";
            if (string.Compare(model.AdminPassword, model.AdminPasswordConfirmation, StringComparison.InvariantCulture) != 0)
            {
                return View();
            }

            var sdkLicense = model.SdkBinaryLicense.Trim();
            // The license is validated before any database write, so a bad license leaves nothing
            // behind.
            if (!Global.TrySetSdkLicense(sdkLicense))
            {
                ViewBag.Message = "The SDK license is invalid: " + Global.SdkLicenseError;
                return View();
            }

            // An early return inside this block disposes the transaction without committing it,
            // which rolls back the user and claim.
            using (var transaction = OwinDbContext.Database.BeginTransaction())
            {

                var user = new ApplicationUser()
                {
                    UserName = "Admin",
                };
                user.InitializeSettings(OwinDbContext);

                var userManager = Request.GetOwinContext().GetUserManager<ApplicationUserManager>();

                var createResult = userManager.Create(user, model.AdminPassword);
                if (createResult.Errors.Any())
                {
                    ViewBag.Message = string.Join("\n", createResult.Errors);
                    return View();
                }

                // This marks the new account as administrator, with the value "True" typed as an
                // XML Schema boolean.
                userManager.AddClaim(user.Id, new Claim("IsAdmin", true.ToString(), "http://www.w3.org/2001/XMLSchema#boolean"));

                if (!createResult.Succeeded)
                    return new HttpStatusCodeResult(
                        HttpStatusCode.BadRequest,
                        String.Join("/", createResult.Errors));

                // Running on a thread-pool thread lets the awaits continue while the request
                // thread blocks on GetResult.
                Task.Run(async () =>
                {
                    await OwinDbContext.Settings.SetAsync(Settings.MachineIsPrivateInstance, model.IsPrivateInstance.ToString());
                    await OwinDbContext.Settings.SetAsync(Settings.SdkLicense, sdkLicense);
                }).GetAwaiter().GetResult();

                if (model.AddMelsanoSecurityContext)
                {
                    var melsano = SecurityContext.CreateMelsano();
                    OwinDbContext.SecurityContexts.Add(melsano);
                }

                // Pending entities must be saved before Commit, or they are not part of the
                // transaction.
                OwinDbContext.SaveChanges();

                transaction.Commit();

            }


            // After a committed setup, the manager must report ready; anything else is treated as
            // an unexpected state.
            if (!Global.DbManager.Check())
            {
                throw new Exception(
                        "The database was initialized, but the database status check is still reporting not initialized. "
                        + "This should not happen. Please contact support.");
            }

            // sleep to make sure all connections are reestablished
            Thread.Sleep(Global.DbManager.MinCheckInterval + TimeSpan.FromSeconds(1));

            return RedirectToAction("Index", "Home");
        }


        [HttpPost]
        public ActionResult CheckDatabase()
        {
            // Re-runs the state check and returns whatever Index shows.
            return Index();
        }

    }
}
