/*
 * Registers the site's script and style bundles: shared libraries, the home page's own scripts and
 * styles, and the application's scripts and styles. It then adds one bundle per HTML template file
 * through the Templates extension defined alongside RouteConfig.
 */
using System.Web.Optimization;

namespace Melsano.TelreTo.Site {
    public class BundleConfig {
        public static void RegisterBundles(BundleCollection bundles) {
            // Libraries are listed in dependency order: jQuery before Bootstrap, and the Angular
            // core before the Angular modules and the plugins built on it.
            bundles.Add(new ScriptBundle("~/bundles/lib")
                .Include("~/Content/js/jquery.js",
                         "~/Content/js/bootstrap.js",
                         "~/Content/js/angular.js",
                         "~/Content/js/angular-route.js",
                         "~/Content/js/angular-cookies.js",
                         "~/Content/js/angular-sanitize.js",
                         "~/Content/js/angular-translate.js",
                         "~/Content/js/angular-translate-storage-local.js",
                         "~/Content/js/angular-translate-storage-cookie.js",
                         "~/Content/js/ui-bootstrap-tpls.js",
                         "~/Content/js/angular-block-ui.js",
                         "~/Content/js/ui-grid.js",
                         "~/Content/js/pnotify.js",
                         "~/Content/js/ng-table.js")
            );

            // Home page scripts repeat jQuery instead of reusing the library bundle, so a page
            // loading both bundles loads jQuery twice.
            bundles.Add(new ScriptBundle("~/bundles/home/lib")
                .Include("~/Content/js/jquery.js",
                        "~/Content/Home/js/init.js",
                        "~/Content/Home/js/materialize.js"
            ));

            // app.js is included before the controllers and i18n directories so that the module
            // they register against exists first. Each directory is added whole, so a new .js file
            // there is picked up without editing this list.
            bundles.Add(new ScriptBundle("~/bundles/app")
                .Include("~/Content/app/app.js")
                .IncludeDirectory("~/Content/app/controllers", "*.js")
                .IncludeDirectory("~/Content/app/i18n", "*.js")
            );

            // Style order matters for cascade precedence: bootstrap-theme comes after bootstrap so
            // its rules override the base ones.
            bundles.Add(new StyleBundle("~/Content/css/lib")
                .Include("~/Content/css/bootstrap.css",
                            "~/Content/css/bootstrap-theme.css",
                            "~/Content/css/angular-block-ui.css",
                            "~/Content/css/font-awesome.css",
                            "~/Content/css/bootstrap-social.css",
                            "~/Content/css/ui-grid.css",
                            "~/Content/css/pnotify.css",
                            "~/Content/css/ng-table.css")
            );

            bundles.Add(new StyleBundle("~/Content/css/site")
                .Include("~/Content/css/site.css")
            );

            bundles.Add(new StyleBundle("~/Content/Home/css/bundle")
               .Include("~/Content/Home/css/materialize.css",
                       "~/Content/Home/css/style.css"
            ));

            // Creates one bundle per .htm* file under the views directory. Templates.Render must
            // be given the same directory to produce matching URLs.
            bundles.AddTemplatesDirectory("~/Content/app/views");
        }
    }
}
