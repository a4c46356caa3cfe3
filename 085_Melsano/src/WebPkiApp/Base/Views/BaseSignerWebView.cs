/*
 * Forms web view that the Android renderer drives. It holds the current URL and any cookies to
 * load on attach, and answers command messages from the page's JavaScript bridge by running them
 * through NativeCommandsService and evaluating the response script in the page.
 */
using System;
using System.Threading.Tasks;
using Melsano.WebPkiApp.Base.Native;
using Xamarin.Forms;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiApp.Base.Models;
using System.Collections.Generic;
using System.Linq;
using Melsano.WebPkiApp.Base.Services;
using Melsano.Xam.XLogger;

namespace Melsano.WebPkiApp.Base.Views
{
    public abstract class BaseSignerWebView : WebView
    {
        public BaseSignerWebView()
        {
        }

        public abstract bool ShouldOverrideUriLoad(Uri uri);

        public string CurrentUrl { get; set; }

        public (string url, List<CookieModel> cookies) CookiesToLoad { get; set; }
        /// <summary>
        /// False both when no cookie list is set and when the list is empty.
        /// </summary>
        public bool HasCookiesToLoad 
        { 
            get
            {
                var cookies = CookiesToLoad.cookies;
                if(cookies == null)
                {
                    return false;
                }
                return cookies.Any();
            }
        }

        /// <summary>
        /// A message without a domain takes the host of CurrentUrl, or null if that is not an
        /// absolute URL. The response script runs on the main thread, and any failure, including a
        /// null decode, is logged without replying to the page.
        /// </summary>
        public async Task ProcessCommandMessage(string message)
        {
            try
            {
                var msg = NativeCommandsService.Instance.DecodeMessage(message);
                if (msg == null)
                {
                    Logger.Warn("decoded command message is null");
                    return;
                }
                if (msg.Domain == null)
                {
                    msg.Domain = Uri.TryCreate(CurrentUrl, UriKind.Absolute, out Uri url) ? url.Host : null;
                }
                var result = await NativeCommandsService.Instance.ProcessCommandAsync(msg, null);
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    await EvaluateJavaScriptAsync(Commands.CreateResponseScript(result));
                });
            }
            catch(Exception e)
            {
                Logger.Error(e, "Error processing command message");
            }
        }
    }
}
