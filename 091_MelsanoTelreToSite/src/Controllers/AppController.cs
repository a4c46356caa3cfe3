/*
 * Serves the application's main page, but answers 503 Service Unavailable with a maintenance
 * message instead of the view whenever the database check fails.
 */
using Melsano.TelreTo.Site.Util;
using System.Net;
using System.Web.Mvc;

namespace Melsano.TelreTo.Site.Controllers {
    public class AppController : Controller {

        public ActionResult Index() {

            if (!Global.DbManager.Check()) {

                HttpStatusCode statusCode = HttpStatusCode.ServiceUnavailable;

                return new HttpStatusCodeResult(statusCode, "The server is currently undergoing maintenance. Please try again later.");

            }

            return View();

        }

    }
}
