/*
 * Connects Firebase push notifications to command processing and device registration.
 * StartListeners subscribes to token and notification events. A received push carrying a sessionId
 * is routed to HandleCommandRequest. HandleCommandRequest fetches the request from the cloud and
 * drops ones already handled, using NativeCommandsService state. It then processes the request,
 * posts the response and raises OnCommandProcess. Device registration sends the current push token
 * to the cloud, and records a specific invalid-Firebase-Id failure in Settings. The static
 * LaunchedFromPush flag is read and cleared here and by NativeCommandsService, and decides whether
 * opening a notification redirects to the computers page.
 */
using Melsano.Cloud.Api.Models;
using Melsano.WebPkiApp.Base.Clients;
using Melsano.WebPkiApp.Base.Database;
using Melsano.Xam.XLogger;
using Plugin.FirebasePushNotification;
using System;
using System.Linq;
using System.Threading.Tasks;
using WCA = Melsano.WebPki.CommonApi;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.Base.Services
{
    public class NotificationService
    {
        #region Nested

        /// <summary>
        /// Key strings for push notification data.
        /// </summary>
        public static class NotificationParameterKeys
        {
            public static string Type => "type";
            public static string SessionId => "sessionId";

            public static string PkiRequest => "pki_request";
            public static string DiagRequest => "diag";
            public static string ConnectionTest => "connection_test";
            public static string CloudMessage => "CloudMessage";
            public static string PendingSignatureKey => "lcnPendingSignature";
        }

        #endregion

        #region Fields, props & constructors

        private static NotificationService instance;

        private INotificationsService notificationsPermissionService;
        private string currentToken;
        /// <summary>
        /// Serialises writes to LaunchedFromPush and the check-and-redirect in
        /// HandleLaunchFromNotification.
        /// </summary>
        private object locker;

        public static bool LaunchedFromPush { get; private set; } = false;

        public static NotificationService Instance => instance ?? (instance = new NotificationService());

        private NotificationService()
        {
            notificationsPermissionService = DependencyService.Get<INotificationsService>();
            locker = new object();
        }

        public event CommandProcessEventHandler OnCommandProcess;

        #endregion

        #region Public methods

        public bool CheckNotificationsEnabled()
        {
            return notificationsPermissionService.CheckNotificationsEnabled();
        }

        public async Task<string> GetTokenAsync()
        {
            return await CrossFirebasePushNotification.Current.GetTokenAsync();
        }

        /// <summary>
        /// Each call adds another set of handlers, so every event would be handled once per call.
        /// </summary>
        public void StartListeners()
        {
            CrossFirebasePushNotification.Current.OnTokenRefresh += (s, p) =>
            {
                Logger.Debug($"TOKEN REC: {p.Token}");

                // The cloud is only updated when the token actually changes. The initial value
                // comes from the assignment below.
                if (p.Token != currentToken)
                {
                    currentToken = p.Token;
                    sendCloudRegistration(p.Token);
                }
                else
                {
                    Logger.Debug("Same token refreshed");
                }
            };

            currentToken = CrossFirebasePushNotification.Current.Token;

            Logger.Debug($"CUR TOKEN: {currentToken}");


            CrossFirebasePushNotification.Current.OnNotificationReceived += (s, p) =>
            {
                Logger.Debug($"NotificationReceived");

                // Router
                object sessionId = null;
                // A non-string sessionId becomes null through the cast. HandleCommandRequest is
                // started without awaiting, so logging continues while it runs.
                if (p?.Data?.TryGetValue(NotificationParameterKeys.SessionId, out sessionId) == true)
                    HandleCommandRequest(sessionId as string);

                p?.Data?.Keys.ToList().ForEach(k =>
                {
                    Logger.Debug($"nr [{k}] = {p.Data[k]}");
                });

            };

            CrossFirebasePushNotification.Current.OnNotificationOpened += (s, p) =>
            {
                Logger.Debug($"NotificationOpened: {p?.Identifier} | {p?.Type}");

                p.Data?.Keys.ToList().ForEach(k =>
                {
                    Logger.Debug($"no [{k}] = {p.Data[k]}");
                });

                HandleLaunchFromNotification();
            };

            CrossFirebasePushNotification.Current.OnNotificationAction += (s, p) =>
            {
                Logger.Debug($"NotificationAction: {p?.Identifier} | {p?.Type}");

                p.Data?.Keys.ToList().ForEach(k =>
                {
                    Logger.Debug($"na [{k}] = {p.Data[k]}");
                });
            };

            CrossFirebasePushNotification.Current.OnNotificationDeleted += (s, p) =>
            {
                Logger.Debug($"NotificationDismissed");

                p.Data?.Keys.ToList().ForEach(k =>
                {
                    Logger.Debug($"nd [{k}] = {p.Data[k]}");
                });
            };
        }

        public async Task CreateOrUpdateDeviceAsync(bool refreshToken = false)
        {
            Logger.Info($"Creating or updating device. Refreshing: {refreshToken}");

            string currentFcmToken = CrossFirebasePushNotification.Current.Token;

            // The cached token is used unless a refresh is requested or none is available yet.
            if (refreshToken || string.IsNullOrEmpty(currentFcmToken)) 
                currentFcmToken = await GetTokenAsync();            

            AccountStoreService account = AccountStoreService.Instance;
            string username = account.Username;

            try
            {

                // Full registration happens when there is no stored username or Settings is not
                // initialised. The username returned by the cloud is saved, and later calls take
                // the update branch.
                if (string.IsNullOrEmpty(username) || !Settings.Initialized)
                {
                    Logger.Debug("Register device");
                    username = await CloudClient.Instance.RegisterDevice(currentFcmToken);
                    account.SaveCredentials(username);
                    Settings.Initialized = true;
                }
                else
                {
                    Logger.Debug($"Updating device");
                    await CloudClient.Instance.UpdateDevice(username, currentFcmToken);
                }

                Settings.HadFirebaseIdFailure = false;
            }
            catch (Exception ex)
            {
                // Records an invalid Firebase Id, if that is the cause, before rethrowing to the
                // caller.
                handleFirebaseIdFailure(ex);
                throw;
            }
        }

        public async Task<bool> HasConnection()
        {
            // Any failure, including a network exception, is reported as no connection.
            try { return await CloudClient.Instance.HasConnection(); }
            catch { return false; }
        }

        public async Task HandleCommandRequest(string sessionId)
        {
            Logger.Trace($"Request for session {sessionId}");

            WCA.CloudRequestMessageModel requestMessage;

            try
            {
                requestMessage = await CloudClient.Instance.GetRequestAndPostReceipt(sessionId);
                Logger.Trace($"Retrieved message {requestMessage.Type}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Error retrieving message (sessionId: {sessionId})");
                // Fetch failures end handling here. The request is not marked, so a later push can
                // retry it.
                return;
            }

            if (requestMessage == null)
            {
                Logger.Warn($"Got (null) message response.");
                return;
            }

            if (requestMessage.Type == WCA.CloudMessageTypes.Sync && requestMessage.Id == null)
            {
                // Sync requests may arrive without an id. A synthetic one such as "abc-sync" for
                // session "abc" keeps state tracking and deduplication working.
                requestMessage.Id = sessionId + "-sync";
            }

            // A request is only processed when it has no response yet and its state is Unknown,
            // meaning never seen or reset by the foreground-authorization path.
            if (requestMessage.HasResponse || NativeCommandsService.Instance.GetCommandState(requestMessage.Id) != CommandStates.Unknown)
            {
                Logger.Trace("Skipping command already received: " + requestMessage.Id);
                return;
            }

            try
            {
                Logger.Debug("Processing cloud message: " + requestMessage.Id + " (sessionId: " + sessionId + ")");

                OnCommandProcess?.Invoke(this, new CommandProcessEventArgs(sessionId, CommandStates.Processing));

                MessageModel response = await NativeCommandsService.Instance.ProcessCloudAsync(requestMessage, sessionId);

                try
                {
                    await CloudClient.Instance.PostResponse(sessionId, response);
                    // Processed is set only after a successful post. If posting fails, the state
                    // stays Processing and later pushes for this id are skipped.
                    NativeCommandsService.Instance.SetCommandState(requestMessage.Id, CommandStates.Processed);
                    OnCommandProcess?.Invoke(this, new CommandProcessEventArgs(sessionId, CommandStates.Processed));
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error posting response: " + requestMessage.Id + " (sessionId: " + sessionId + ")");
                }
            }
            catch(AuthorizeInForegroundException)
            {
                // The command is deferred, not failed. NativeCommandsService has already reset its
                // state to Unknown and shown a notification, so no response is posted.
                Logger.Debug("AuthorizeInForegroundException");
            }
            catch(Exception ex)
            {
                Logger.Error(ex, "Error processing message: " + requestMessage.Id + " (sessionId: " + sessionId + ")");
            }
        }

        public void ClearNotifications()
        {
            Logger.Debug("Clear notifications");
            CrossFirebasePushNotification.Current.ClearAllNotifications();
        }

        public void ShowNotification(string title, string description)
        {
            Logger.Debug("Showing notification: " + title + " (" + description + ")");
            notificationsPermissionService.ShowNotification(title, description);
        }

        public void SetLaunchedFromPush(bool value)
        {
            Logger.Debug($"Set launched from push: {value}");
            // A C# lock is reentrant, which lets HandleLaunchFromNotification call this while
            // already holding the lock.
            lock (locker)
            {
                LaunchedFromPush = value;
            }
        }

        public void HandleLaunchFromNotification()
        {
            // Unlocked fast path. The flag is checked again inside the lock so only one caller
            // navigates.
            if (!LaunchedFromPush)
                return;

            lock (locker)
            {
                if (!LaunchedFromPush)
                    return;

                Logger.Info("Launched from push, redirecting to computers page");

                // Clean navigation back to Root
                try { Shell.Current.Navigation.PopToRootAsync(); } catch { }

                WebPkiAppConnector.Actions.LaunchComputersPage?.Invoke();

                // Clearing the flag ensures later notification opens do not redirect again until
                // it is set again.
                SetLaunchedFromPush(false);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Does nothing before the device has a username. Otherwise the update runs on a background
        /// task that is not awaited, and its errors are logged and checked for an invalid Firebase
        /// Id.
        /// </summary>
        private void sendCloudRegistration(string token)
        {
            Logger.Debug("Registering new token on server");

            string username = AccountStoreService.Instance.Username;

            if (!string.IsNullOrEmpty(username))
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await CloudClient.Instance.UpdateDevice(username, token);
                        Settings.HadFirebaseIdFailure = false;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Error sending refresh token to server");
                        handleFirebaseIdFailure(ex);
                    }
                });
            }
        }

        private void handleFirebaseIdFailure(Exception ex)
        {
            // Case-insensitive substring match on the exception's full text, which includes inner
            // exceptions. Only a match sets the flag, and a later successful update clears it.
            if (ex.ToString().ToLower().Contains("The Firebase Id provided is not valid".ToLower()))
            {
                Logger.Debug("Got Firebase Id failure. Set true for next init");
                Settings.HadFirebaseIdFailure = true;
            }
        }

        #endregion
    }
}
