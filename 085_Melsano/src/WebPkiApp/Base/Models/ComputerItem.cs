/*
 * Model for one computer row: browser, operating system and last activity, plus a background
 * colour held in an Observable that starts transparent.
 */
using Melsano.Xam.Common;
using System;
using System.Drawing;
using Xamarin.Forms;
 
namespace Melsano.WebPkiApp.Base.Models {

    public class ComputerItem {

        public int Id { get; set; }
        public Guid Guid { get; set; }
        public Browsers Browser { get; set; }
        public string OperatingSystem { get; set; }
        public DateTimeOffset LastActivityDate { get; set; }
        public string LastActivity { get; set; }
        public Observable<System.Drawing.Color> BackgroundColor { get; set; } = new Observable<System.Drawing.Color>(System.Drawing.Color.Transparent, null);

        /// <summary>
        /// Built from the enum member's name in lower case, so a Browsers value named Foo gives
        /// "foo.png".
        /// </summary>
        public string Icon { 
            get {
                return Browser.ToString().ToLower() + ".png";
            }
        }

    }

}
