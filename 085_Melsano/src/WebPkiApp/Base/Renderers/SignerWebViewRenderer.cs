/*
 * Hosts the signing web page in an Android WebView and connects it to the BaseSignerWebView
 * element. When an element is attached, setupWebView configures the WebView, registers a
 * JavaScript bridge whose invokeApp calls reach the element as command messages, and registers a
 * receiver for finished downloads. releaseWebview removes the bridge and receiver when the element
 * is detached or the renderer is disposed. InjectorWebViewClient injects the app script on each
 * page start, raises Navigating and Navigated on the element, and routes overridden links and
 * document downloads. Downloads are recorded in PendingDownloadFiles and later matched by
 * DownloadCompleteBroadcastReceiver, which opens the share sheet, while SignerWebChromeClient
 * answers location, camera and microphone requests from the page.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.OS;
using Android.Views.InputMethods;
using Android.Webkit;
using Melsano.WebPkiApp.Base;
using Melsano.WebPkiApp.Base.Droid.Renderers;
using Melsano.WebPkiApp.Base.Views;
using Melsano.Xam.XLogger;
using System;
using System.Collections.Concurrent;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using JSEngine = Melsano.WebPkiApp.Base.Native.Commands;
using WebView = Xamarin.Forms.WebView;

namespace Melsano.WebPkiApp.Base.Renderers
{
    public class SignerWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Created in setupWebView and unregistered in releaseWebview, so each attached element has
        /// its own registration with the activity.
        /// </summary>
        DownloadCompleteBroadcastReceiver downloadReceiver;

        /// <summary>
        /// Keyed by the full local file path chosen for a download. ShouldOverrideUrlLoading adds
        /// entries before it enqueues a download, and DownloadCompleteBroadcastReceiver removes
        /// them once it finds a finished download with the same path.
        /// </summary>
        internal ConcurrentDictionary<string, FileMimeType> PendingDownloadFiles = new ConcurrentDictionary<string, FileMimeType>();

        BaseSignerWebView SignerElement => Element as BaseSignerWebView;
        Activity ContextActivity => Context as Activity;

        public SignerWebViewRenderer(Context context) : base(context)
        {
            // Remote debugging of web contents is turned on only on KitKat or later and only when
            // the application package is marked debuggable.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && Context.ApplicationInfo.Flags.HasFlag(ApplicationInfoFlags.Debuggable))
            {
                Android.Webkit.WebView.SetWebContentsDebuggingEnabled(true);
            }
        }

        public void SetCurrentUrl(string url)
        {
            SignerElement.CurrentUrl = url;
        }

        /// <summary>
        /// Lets the element claim a link. A missing element, or an exception thrown by its check,
        /// counts as not overriding, so the WebView loads the link as usual.
        /// </summary>
        public bool ShouldOverrideUriLoad(Uri uri)
        {
            try
            {
                return SignerElement?.ShouldOverrideUriLoad(uri) == true;
            }
            catch(Exception e)
            {
                Logger.Error(e, "Error checking url override");
            }
            return false;
        }

        /// <summary>
        /// Each cookie is set on its own, so one bad cookie is logged and skipped without stopping
        /// the rest. Flush then writes them to storage, and the task always completes with true
        /// because there is nothing to await.
        /// </summary>
        public System.Threading.Tasks.Task<bool> LoadCookies(string url, System.Collections.Generic.List<Models.CookieModel> cookies)
        {
            foreach(Models.CookieModel cookie in cookies)
            {
                try
                {
                    CookieManager.Instance.SetCookie(url, cookie.ToString());
                }
                catch
                {
                    Logger.Debug($"Error setting cookie: {cookie}");
                }
            }
            CookieManager.Instance.Flush();
            return System.Threading.Tasks.Task.FromResult(true);
        }

        /// <summary>
        /// Detaching runs releaseWebview on the current Control before a new element is set up.
        /// Pending integration cookies are loaded only after setupWebView has enabled cookie
        /// acceptance.
        /// </summary>
        protected override async void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if(e.OldElement != null)
            {
                releaseWebview(Control);
            }
            if(e.NewElement != null)
            {
                setupWebView(Control);
                if(SignerElement.HasCookiesToLoad)
                {
                    await loadIntegrationCookies();
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to the zoom properties are swallowed so the base renderer never reapplies
            // them, and zoom stays off as set in setupWebView.
            if(e.PropertyName == "EnableZoomControls" || e.PropertyName == "DisplayZoomControls")
            {
                return;
            }
            base.OnElementPropertyChanged(sender, e);
        }

        /// <summary>
        /// The base renderer calls this to get its client, so every navigation callback below goes
        /// through InjectorWebViewClient.
        /// </summary>
        protected override WebViewClient GetWebViewClient()
        {
            return new InjectorWebViewClient(this);
        }

        protected override FormsWebChromeClient GetFormsWebChromeClient()
        {
            return new SignerWebChromeClient();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                releaseWebview(Control);
            }
            base.Dispose(disposing);
        }
        internal void ProcessCommandMessage(string message)
        {
            SignerElement.ProcessCommandMessage(message);
        }

        /// <summary>
        /// Clears CookiesToLoad after loading so HasCookiesToLoad turns false and a later element
        /// change does not load the same cookies again.
        /// </summary>
        async System.Threading.Tasks.Task loadIntegrationCookies()
        {
            await LoadCookies(SignerElement.CookiesToLoad.url, SignerElement.CookiesToLoad.cookies);
            SignerElement.CookiesToLoad = (null, null);
        }

        void setupWebView(Android.Webkit.WebView webView)
        {
            if (webView == null)
            {
                Logger.Warn("WebView is null. Abort setup");
                return;
            }
            // Cookies, third-party cookies (Lollipop and later), JavaScript, DOM storage and
            // geolocation are enabled, file URLs are denied universal access, and all zoom is
            // disabled.
            CookieManager.Instance.SetAcceptCookie(true);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                CookieManager.Instance.SetAcceptThirdPartyCookies(webView, true);
            }
            webView.Settings.JavaScriptEnabled = true;
            webView.Settings.JavaScriptCanOpenWindowsAutomatically = true;
            webView.Settings.AllowUniversalAccessFromFileURLs = false;
            webView.Settings.DomStorageEnabled = true;
            webView.Settings.SetGeolocationEnabled(true);
            webView.Settings.BlockNetworkLoads = false;
            webView.Settings.BuiltInZoomControls = false;
            webView.Settings.DisplayZoomControls = false;
            webView.Settings.SetSupportZoom(false);
            // The page reaches the app through the object named by JSEngine.JSAppInteractionObj,
            // and its invokeApp method forwards each message to ProcessCommandMessage.
            webView.AddJavascriptInterface(new JSBridge(this), JSEngine.JSAppInteractionObj);
            downloadReceiver = new DownloadCompleteBroadcastReceiver(this);
            ContextActivity?.RegisterReceiver(downloadReceiver, new IntentFilter(DownloadManager.ActionDownloadComplete));
        }

        void releaseWebview(Android.Webkit.WebView webView)
        {
            // Cookies are flushed even when there is no WebView to release.
            CookieManager.Instance.Flush();
            if (webView == null)
            {
                Logger.Warn("WebView is null. Abort release");
                return;
            }
            try
            {
                // Both removals share one try block. If removing the interface throws, the
                // receiver stays registered and the error is only logged.
                webView.RemoveJavascriptInterface(JSEngine.JSAppInteractionObj);
                ContextActivity?.UnregisterReceiver(downloadReceiver);
            }
            catch(Exception e)
            {
                Logger.Error(e, "Error releasing webView");
            }
        }

        /// <summary>
        /// The Java-visible object added to the page. Export names the method invokeApp for
        /// JavaScript, and every call is handed to the renderer, which passes the raw message on to
        /// the element.
        /// </summary>
        internal class JSBridge : Java.Lang.Object
        {
            private readonly SignerWebViewRenderer renderer;
            public JSBridge(SignerWebViewRenderer renderer)
            {
                this.renderer = renderer;
            }
            [Android.Webkit.JavascriptInterface]
            [Java.Interop.Export("invokeApp")]
            public void InvokeApp(string message)
            {
                renderer?.ProcessCommandMessage(message);
            }
        }

        /// <summary>
        /// Carries the state of the current navigation between callbacks. navigationResult is reset
        /// in OnPageStarted, set by OnReceivedError and reported in OnPageFinished and
        /// DoUpdateVisitedHistory. lastUrlNavigatedCancel holds the URL whose load was last
        /// cancelled.
        /// </summary>
        internal class InjectorWebViewClient : WebViewClient
        {
            SignerWebViewRenderer renderer;
            string lastUrlNavigatedCancel;

            /// <summary>
            /// Wraps the base renderer's Navigating call, which returns true when a handler
            /// cancels. A null renderer gives null, which is not false, so the result is then true.
            /// </summary>
            bool SendNavigatingCanceled(string url)
            {
                return renderer?.SendNavigatingCanceled(url) != false;
            }

            WebNavigationResult navigationResult = WebNavigationResult.Success;

            /// <summary>
            /// The Android runtime uses this constructor to wrap an existing Java object; renderer
            /// stays null, which the null-conditional calls below tolerate.
            /// </summary>
            protected InjectorWebViewClient(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
            {
                Logger.Debug("Empty ctor");
            }

            public InjectorWebViewClient(SignerWebViewRenderer renderer)
            {
                this.renderer = renderer;
            }

            public override void OnPageStarted(Android.Webkit.WebView view, string url, Android.Graphics.Bitmap favicon)
            {
                // The app script is evaluated on the main thread at every page start, before the
                // checks below, so asset pages receive it too.
                Device.InvokeOnMainThreadAsync(() =>
                {
                    view.EvaluateJavascript($"javascript:{JSEngine.AppInteractionScript}", null);
                });
                if (renderer?.Element == null || string.IsNullOrWhiteSpace(url) || url == "file:///android_asset/")
                {
                    return;
                }
                try
                {
                    var cancel = false;
                    // A URL the base renderer has already recorded as cancelled is not raised
                    // again; UrlCanceled is then cleared so it applies to a single load only.
                    if (!url.Equals(renderer.UrlCanceled, StringComparison.OrdinalIgnoreCase))
                    {
                        cancel = SendNavigatingCanceled(url);
                    }
                    renderer.UrlCanceled = null;
                    if (cancel)
                    {
                        // Cancelling stops the load and records Cancel, so OnPageFinished reports
                        // Cancel and remembers this URL in lastUrlNavigatedCancel.
                        navigationResult = WebNavigationResult.Cancel;
                        view.StopLoading();
                        return;
                    }
                    navigationResult = WebNavigationResult.Success;
                    renderer.SetCurrentUrl(view.Url);
                    base.OnPageStarted(view, url, favicon);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error on page start");
                }
            }

            public override void OnPageFinished(Android.Webkit.WebView view, string url)
            {
                if (renderer?.Element == null || string.IsNullOrWhiteSpace(url) || url == "file:///android_asset/")
                {
                    return;
                }
                try
                {
                    var source = new UrlWebViewSource { Url = url };
                    // IgnoreSourceChanges is raised while the finished URL is written back to
                    // Source, so the renderer does not treat its own update as a new load request.
                    renderer.IgnoreSourceChanges = true;
                    ((IElementController)renderer.ElementController).SetValueFromRenderer(WebView.SourceProperty, source);
                    renderer.IgnoreSourceChanges = false;
                    // Navigated is skipped only when the load failed on the URL that was just
                    // cancelled. For example, after a cancel at A, lastUrlNavigatedCancel is A,
                    // and a Failure that then finishes on A raises nothing, while a Failure on B
                    // still raises Navigated.
                    var fire_navigationresult = navigationResult == WebNavigationResult.Failure ? !url.Equals(lastUrlNavigatedCancel ?? string.Empty, StringComparison.OrdinalIgnoreCase) : true;
                    lastUrlNavigatedCancel = navigationResult == WebNavigationResult.Cancel ? url : null;
                    renderer.UpdateCanGoBackForward();
                    if (fire_navigationresult)
                    {
                        var args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, navigationResult);
                        renderer.ElementController.SendNavigated(args);
                        renderer.SetCurrentUrl(view.Url);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error on navigation set");
                }
                base.OnPageFinished(view, url);
            }

            /// <summary>
            /// The checks run in order, and the first to claim the link returns true, which stops
            /// the WebView from loading it: first the intent link rewritten to its own scheme, then
            /// the link itself against the element's override rules, then the document download
            /// check. Relative or unparsable URLs always load normally.
            /// </summary>
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
            {
                try
                {
                    string requestUrl = request?.Url?.ToString();
                    if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out Uri uri))
                    {
                        return false;
                    }
                    if (tryParseIntent(uri, out Uri intent) && renderer.ShouldOverrideUriLoad(intent))
                    {
                        Logger.Debug("Intent uri overriden: " + intent.AbsoluteUri);
                        return true;
                    }

                    if (renderer.ShouldOverrideUriLoad(uri))
                    {
                        Logger.Debug("Uri overriden: " + uri.AbsoluteUri);
                        return true;
                    }
                    try
                    {
                        // Returns true as soon as a document download is detected, even though the
                        // download itself is enqueued later, inside the storage permission
                        // callback.
                        if (WebViewUtil.IsDocumentDownload(requestUrl, out MimeType mimeType, out string fileName))
                        {
                            WebViewUtil.OnWriteStoragePermissionGranted(() =>
                            {
                                // The target is a file in the public Downloads folder, adjusted by
                                // GetIteratedNonExistingFilePath. The same string is used as the
                                // DownloadManager destination and as the PendingDownloadFiles key,
                                // which lets the completion receiver match it.
                                var p = System.IO.Path.Combine(Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads).AbsolutePath, fileName);
                                p = WebViewUtil.GetIteratedNonExistingFilePath(p);
                                var uriString = Android.Net.Uri.FromFile(new Java.IO.File(p));
                                var fileContentInfo = new FileMimeType()
                                {
                                    ContentType = mimeType.ContentType,
                                    Extension = mimeType.Extension,
                                    Path = p
                                };
                                // Recorded before Enqueue so a fast completion still finds the
                                // entry; a download to the same path replaces the earlier entry.
                                renderer.PendingDownloadFiles.AddOrUpdate(p, fileContentInfo, (k, v) => { return fileContentInfo; });

                                var req = new DownloadManager.Request(request.Url);
                                req.SetDestinationUri(uriString);
                                req.AllowScanningByMediaScanner();
                                req.SetNotificationVisibility(DownloadVisibility.VisibleNotifyCompleted);
                                var Current = Xamarin.Essentials.Platform.CurrentActivity;
                                Android.Widget.Toast.MakeText(Current, "Download", Android.Widget.ToastLength.Short).Show();
                                DownloadManager manager = Current.GetSystemService(Android.Content.Context.DownloadService) as DownloadManager;
                                manager.Enqueue(req);
                            });
                            return true;
                        }
                    }
                    catch(Exception e)
                    {
                        Logger.Warn(e, "Error trying to check if document download");
                    }
                }
                catch(Exception e)
                {
                    Logger.Error(e, "Unknown exception caught");
                }
                return false;
            }

            /// <summary>
            /// Each history update raises Navigated with the most recent navigationResult and
            /// refreshes back or forward state and CurrentUrl, so the element follows URL changes
            /// recorded in history.
            /// </summary>
            public override void DoUpdateVisitedHistory(Android.Webkit.WebView view, string url, bool isReload)
            {
                base.DoUpdateVisitedHistory(view, url, isReload);
                renderer?.UpdateCanGoBackForward();
                var args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, navigationResult);
                renderer?.ElementController?.SendNavigated(args);
                renderer?.SetCurrentUrl(view.Url);
            }

            public override void OnReceivedError(Android.Webkit.WebView view, IWebResourceRequest request, WebResourceError error)
            {
                Logger.Warn($"Received error: {request} | {error?.ErrorCode} | {error?.Description}");
                // Every error counts as Failure except a client timeout, which counts as Timeout;
                // the value is kept until the next OnPageStarted resets it.
                navigationResult = WebNavigationResult.Failure;
                if (error != null && error.ErrorCode == ClientError.Timeout)
                {
                    navigationResult = WebNavigationResult.Timeout;
                }
                base.OnReceivedError(view, request, error);
            }

            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    renderer = null;
                }
            }

            private bool tryParseIntent(Uri uri, out Uri intent)
            {
                intent = null;
                try
                {
                    if (!uri.Scheme.Equals("intent", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    var uriParts = uri.Fragment.Split(";");
                    if (uriParts.Length == 0)
                    {
                        return false;
                    }

                    string scheme = null;
                    string schemeContains = "scheme=";
                    foreach (var part in uriParts)
                    {
                        if (part.StartsWith(schemeContains))
                        {
                            scheme = part.Substring(schemeContains.Length);
                            break;
                        }
                    }

                    if (string.IsNullOrEmpty(scheme))
                    {
                        return false;
                    }

                    intent = new Uri($"{scheme}://{uri.Host}{uri.PathAndQuery}");
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error parsing uri: " + uri?.AbsoluteUri);
                }
                return false;
            }
        }

        internal class SignerWebChromeClient : FormsWebChromeClient
        {
            public SignerWebChromeClient()
            {
            }

            /// <summary>
            /// Geolocation is granted only when the app's location permission check succeeds, and
            /// the false last argument means the answer is not kept for later requests.
            /// </summary>
            public override async void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
            {
                Logger.Info("Checking geo permission");
                var permission = await PermissionsUtil.CheckLocationAllowedAsync(false);
                Logger.Info($"Geo permission result: {permission}");
                callback.Invoke(origin, permission, false);
            }

            public override async void OnPermissionRequest(PermissionRequest request)
            {
                try
                {
                    // Only video and audio capture resources are considered. Granting needs at
                    // least one of them, then camera permission, then microphone permission, then
                    // the user's consent in a dialog, checked in that order and stopping at the
                    // first refusal.
                    var resources = request.GetResources()?.Where(r => r == PermissionRequest.ResourceVideoCapture || r == PermissionRequest.ResourceAudioCapture).ToArray() ?? new string[0];
                    var allow = resources.Length > 0 && await PermissionsUtil.CheckCameraAllowedAsync();
                    if (allow)
                    {
                        allow &= await PermissionsUtil.CheckMicrophoneAllowedAsync();
                    }
                    if (allow)
                    {
                        allow &= await confirmMediaAccessAsync(request.Origin?.ToString());
                    }
                    if (allow)
                    {
                        // Only the filtered capture resources are granted. Any refusal or
                        // exception falls through to the base handler instead.
                        request.Grant(resources);
                        return;
                    }
                }
                catch (Exception e)
                {
                    Logger.Warn(e, "Error requesting permission");
                }
                base.OnPermissionRequest(request);
            }

            /// <summary>
            /// The task completes only when one of the dialog's buttons is pressed, because the
            /// dialog cannot be cancelled; with no current activity it completes at once with
            /// false.
            /// </summary>
            private static System.Threading.Tasks.Task<bool> confirmMediaAccessAsync(string origin)
            {
                var tcs = new System.Threading.Tasks.TaskCompletionSource<bool>();
                var activity = Xamarin.Essentials.Platform.CurrentActivity;
                if (activity == null)
                {
                    tcs.TrySetResult(false);
                    return tcs.Task;
                }
                new AlertDialog.Builder(activity)
                    .SetMessage($"{origin} wants to use the camera and microphone.")
                    .SetPositiveButton("Allow", (s, e) => tcs.TrySetResult(true))
                    .SetNegativeButton("Deny", (s, e) => tcs.TrySetResult(false))
                    .SetCancelable(false)
                    .Show();
                return tcs.Task;
            }
        }

        internal class DownloadCompleteBroadcastReceiver : BroadcastReceiver
        {
            private readonly SignerWebViewRenderer renderer;

            public DownloadCompleteBroadcastReceiver(SignerWebViewRenderer renderer)
            {
                this.renderer = renderer;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                // Empty pending downloads mean none of this app's downloads are in flight, so the
                // query is skipped.
                if (!renderer.PendingDownloadFiles.Any())
                {
                    return; //nothing be done
                }
                var manager = context.GetSystemService(Context.DownloadService) as DownloadManager;
                var q = new DownloadManager.Query();
                // Queries all successful downloads rather than the one in the intent, and matches
                // them by local path. The first path found in PendingDownloadFiles is removed,
                // shared with its stored content type, and ends the loop; in a do-while loop,
                // continue moves on to MoveToNext.
                q.SetFilterByStatus(DownloadStatus.Successful);
                var c = manager.InvokeQuery(q);
                if (c.MoveToFirst() && c.Count > 0)
                {
                    do
                    {
                        var status = c.GetInt(c.GetColumnIndex(DownloadManager.ColumnStatus));
                        var downloadId = intent.GetLongExtra(DownloadManager.ExtraDownloadId, 0);
                        if (Uri.TryCreate(c.GetString(c.GetColumnIndex(DownloadManager.ColumnLocalUri)), UriKind.Absolute, out Uri uri))
                        {
                            Logger.Debug($"Got OnReceive downloaded filepath ({status} | {downloadId}): {uri.AbsoluteUri}");
                            // File URIs are turned back into a plain path so the string equals the
                            // key stored in ShouldOverrideUrlLoading.
                            var downloadedFullPath = uri.IsFile ? uri.LocalPath : uri.AbsoluteUri;
                            if (!renderer.PendingDownloadFiles.TryRemove(downloadedFullPath, out FileMimeType fileInfo))
                            {
                                continue;
                            }
                            Share.RequestAsync(new ShareFileRequest
                            {
                                File = new ShareFile(downloadedFullPath, fileInfo.ContentType),
                                Title = new System.IO.FileInfo(downloadedFullPath).Name
                            });
                            break;
                        }
                    }
                    while (c.MoveToNext());
                }
                c.Close();
            }
        }
    }
}
