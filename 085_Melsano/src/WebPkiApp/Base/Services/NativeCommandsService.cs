/*
 * Runs commands that arrive as cloud requests and sends back their results, keyed by a per-session
 * AES key. ProcessCloudAsync resolves the session key from an in-memory map or the app database.
 * It answers Sync requests with encrypted device details. Other requests are decrypted and
 * decoded, then run through ProcessCommandAsync, and the result is encrypted. When a command needs
 * user authentication, ProcessCommandAsync either skips it on an unsecured device, defers it by
 * throwing AuthorizeInForegroundException while the app is in the background, or prompts for
 * biometrics and retries. A per-request state map, shared with NotificationService, records
 * Processing or Unknown so repeated pushes can be filtered.
 */
using Melsano.Cloud.Api.Models;
using Melsano.WebPkiApp.Base.Clients;
using Melsano.WebPkiApp.Base.Database;
using Melsano.WebPkiApp.Base.Native;
using Melsano.Xam.Biometrics;
using Melsano.Xam.XLogger;
using Melsano.WebPki.CommonApi;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WCA = Melsano.WebPki.CommonApi;
using WCAM = Melsano.WebPki.CommonApi.Models;
using Xamarin.Essentials;
using Melsano.CrossPki;
using Melsano.CrossPki.Exceptions;

namespace Melsano.WebPkiApp.Base.Services
{
    public class NativeCommandsService
    {
        #region Fields, props & constructors

        /// <summary>
        /// Request id to processing state. HandleCommandRequest in NotificationService only
        /// processes ids whose state here is Unknown.
        /// </summary>
        private ConcurrentDictionary<string, CommandStates> commandsStates;

        /// <summary>
        /// Session id to its AES key and EncodedXY. This is filled by SetSession, or lazily from
        /// the database by getKeyFromSessionAsync.
        /// </summary>
        private ConcurrentDictionary<string, SessionKeysData> sessionKeys;

        private static NativeCommandsService instance;

        public static NativeCommandsService Instance => instance ?? (instance = new NativeCommandsService());

        /// <summary>
        /// When Model equals Name, the format leaves a trailing space after Model, and Trim removes
        /// it, giving just "Manufacturer Model".
        /// </summary>
        private string DeviceName { get; } = $"{DeviceInfo.Manufacturer} {DeviceInfo.Model} {(DeviceInfo.Model == DeviceInfo.Name ? string.Empty : DeviceInfo.Name)}".Trim();

        private NativeCommandsService()
        {
            commandsStates = new ConcurrentDictionary<string, CommandStates>();
            sessionKeys = new ConcurrentDictionary<string, SessionKeysData>();
        }

        #endregion

        #region Public methods

        public CommandStates GetCommandState(string requestId) 
        {
            try
            {
                // A missing id falls through to Unknown, so unseen and reset requests look the
                // same to callers.
                if (commandsStates.TryGetValue(requestId, out CommandStates commandState))
                    return commandState;
            }
            catch { }

            return CommandStates.Unknown;
        }

        public void SetCommandState(string requestId, CommandStates state)
        {
            try
            {
                // The update delegate ignores the previous value, so the last caller always wins.
                // Any exception, such as from a null id, is swallowed.
                commandsStates.AddOrUpdate(requestId, state, (i, s) => { return state; });
            }
            catch { }
        }

        public async Task<MessageModel> ProcessCloudAsync(WCA.CloudRequestMessageModel requestMessage, string sessionId)
        {
            // Marked before any await, so a duplicate push arriving meanwhile sees a non-Unknown
            // state and is skipped.
            SetCommandState(requestMessage.Id, CommandStates.Processing);

            MessageModel response = new MessageModel { Id = requestMessage.Id };

            try
            {
                SessionData sessionData = await getKeyFromSessionAsync(requestMessage, sessionId);
                // Unauthorized sessions short-circuit here with a ready-made Error message. The
                // Processing state set above is left in place.
                if (sessionData.ErrorResponse != null)
                {
                    Logger.Debug($"Return has error response");
                    return sessionData.ErrorResponse;
                }

                if (requestMessage.Type == WCA.CloudMessageTypes.Sync)
                {
                    // Name, platform and account username are each AES-encrypted with the session
                    // key, while EncodedXY is sent as stored.
                    var syncModel = new WCAM.SyncMessageModel
                    {
                        Name = WCA.Crypto.AesEncryptMessage(DeviceName, sessionData.Keys.Key),
                        DeviceType = WCA.Crypto.AesEncryptMessage(DeviceInfo.Platform.ToString(), sessionData.Keys.Key),
                        DeviceId = WCA.Crypto.AesEncryptMessage(AccountStoreService.Instance.Username, sessionData.Keys.Key),
                        EncodedXY = sessionData.Keys.EncodedXY
                    };

                    string modelJson = syncModel.ToJson();
                    // Sync content is plain model JSON. Command results below are instead
                    // encrypted and then Base64 encoded.
                    response.Content = modelJson;
                    response.Type = WCA.CloudMessageTypes.Sync.ToString();

                    Logger.Debug("Return sync");

                    return response;
                }

                // Content is decrypted with the same session key, then parsed as a CommandMessage.
                // A failure in either step lands in the generic catch and becomes an Error
                // response.
                string decryptedContent = WCA.Crypto.AesDecryptMessage(requestMessage.Content, sessionData.Keys.Key);
                WCA.CommandMessage commandMessage = DecodeMessage(decryptedContent);

                var result = await ProcessCommandAsync(commandMessage, requestMessage);

                // encodeResult serialises the CommandResult to JSON. It is then AES-encrypted and
                // Base64 encoded, and Type is left as initialised.
                response.Content = Convert.ToBase64String(WCA.Crypto.AesEncryptMessage(encodeResult(result), sessionData.Keys.Key));
            }
            // This situation is not an error. The endpoint should wait for a next push or fail with a timeout.
            catch (AuthorizeInForegroundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Processing cloud message error");

                // Any other failure is reported to the cloud as a serialised ExceptionModel with
                // type Error, rather than thrown.
                WCA.ExceptionModel exceptionModel = WCA.ExceptionModel.Create(ex);
                response.Content = exceptionModel.ToJson();
                response.Type = WCA.CloudMessageTypes.Error.ToString();
            }

            return response;
        }

        public async Task<WCA.CommandResult> ProcessCommandAsync(WCA.CommandMessage commandMessage, WCA.CloudRequestMessageModel request = null)
        {
            // The same Commands instance is reused for every retry below.
            Commands commands = new Commands();

            WCA.CommandResult result = new WCA.CommandResult
            {
                RequestId = commandMessage.RequestId,
                Success = false
            };

            bool authenticationRequired = false;
            try
            {
                result.Response = await commands.ExecuteAsync(commandMessage);
                result.Success = true;
            }
            catch (Exception ex)
            {
                // Only a UserAuthenticationRequiredException, or one wrapped one level deep,
                // triggers the authentication path. Any other failure is returned at once with its
                // exception model.
                authenticationRequired =
                    ex is UserAuthenticationRequiredException ||
                    ex.InnerException is UserAuthenticationRequiredException;

                if (!authenticationRequired)
                {
                    Logger.Error(ex, "Error executing command (main)");
                    result.Exception = WCA.ExceptionModel.Create(ex);
                }
            }

            if (!authenticationRequired)
                return result;

            // With no lock screen or biometrics configured, the store is marked authenticated and
            // the command is retried once without prompting.
            if (!await CrossBiometrics.Current.IsDeviceSecuredAsync())
            {
                Logger.Info("No auth method on device. Skipping authentication");
                CrossCertificateStore.SetUserAuthenticated();

                try
                {
                    result.Response = await commands.ExecuteAsync(commandMessage);
                    result.Success = true;
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error executing command (auth skip)");
                    result.Exception = WCA.ExceptionModel.Create(ex);
                }

                return result;
            }

            // Only an explicit false means background. A missing callback counts as foreground and
            // proceeds to the prompt.
            if (WebPkiAppConnector.Actions.IsAppInForeground?.Invoke() == false)
            {
                Logger.Debug("App not in foreground");
                NotificationService.Instance.ShowNotification(WebPkiAppConnector.Resources.PendingSignature, commandMessage.Domain);

                Logger.Info("Skip bio auth. When push open, redirect to computers page and retry command");
                // Resetting to Unknown lets HandleCommandRequest accept the same request again
                // after the user opens the app from the notification.
                SetCommandState(request?.Id, CommandStates.Unknown);

                throw new AuthorizeInForegroundException();
            }

            Logger.Debug("Authenticating");

            // The command's Domain is used as the prompt reason.
            var authResult = await authenticateResultAsync(commandMessage);

            if (!authResult.Authenticated)
            {
                // The pending push state is cleared on failure as well, so opening the app later
                // does not redirect to the computers page.
                if (NotificationService.LaunchedFromPush)
                {
                    NotificationService.Instance.ClearNotifications();
                    NotificationService.Instance.SetLaunchedFromPush(false);
                }

                // Cancel and Fallback both map to ActionCanceledByUser. Every other failed status
                // becomes UserAuthenticationFailed, with the message and status included.
                result.Exception = authResult.Status == BiometricsAuthenticationResultStatus.Cancel
                                   || authResult.Status == BiometricsAuthenticationResultStatus.Fallback
                    ? WCA.ExceptionModel.Create(new WCA.WebPkiException("User cancelled the operation", WCA.ErrorCodes.ActionCanceledByUser))
                    : WCA.ExceptionModel.Create(new WCA.WebPkiException($"User authentication fail: {authResult.ErrorMessage} ({authResult.Status})", WCA.ErrorCodes.UserAuthenticationFailed));

                return result;
            }

            // Marks the store as authenticated before the second attempt, so the retried command
            // should not raise the authentication requirement again.
            CrossCertificateStore.SetUserAuthenticated();

            try
            {
                result.Response = await commands.ExecuteAsync(commandMessage);
                result.Success = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Error executing command (auth)");
                result.Exception = WCA.ExceptionModel.Create(ex);
            }

            return result;
        }

        public void SetSession(string sessionId, byte[] key, byte[] encodedXY = null)
        {
            SessionKeysData keys = new SessionKeysData { Key = key, EncodedXY = encodedXY };
            // Replaces any existing keys for the session.
            sessionKeys.AddOrUpdate(sessionId, keys, (k, v) => { return keys; });
        }

        public WCA.CommandMessage DecodeMessage(string content)
        {
            if (content == null)
                throw new ArgumentNullException(nameof(content));

            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<WCA.CommandMessage>(content);
            }
            catch (Exception ex)
            {
                // The undecoded content is included in the error message, and the parser error is
                // kept as the inner exception.
                throw new Exception("Error decoding command message: " + content, ex);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Authenticate user using biometric sensor
        /// </summary>
        private async Task<BiometricsAuthenticationResult> authenticateResultAsync(WCA.CommandMessage commandMessage)
        {
            return await AuthenticateResultAsync(commandMessage.Domain);
        }

        /// <summary>
        /// Convenience wrapper that exposes only the Authenticated flag. It throws
        /// NullReferenceException if the result is null.
        /// </summary>
        public async Task<bool> AuthenticateAsync(string reason)
        {
            var result = await AuthenticateResultAsync(reason);

            return result.Authenticated;
        }

        public async Task<BiometricsAuthenticationResult> AuthenticateResultAsync(string reason)
        {
            // The prompt is cancelled after 40 seconds if the user does not respond.
            CancellationTokenSource cancellation = new CancellationTokenSource(TimeSpan.FromSeconds(40));

            BiometricsAuthenticationResult result = null;

            // The biometric prompt is UI, so it runs on the main thread. The result is captured
            // through the closure.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                result = await CrossBiometrics.Current.AuthenticateAsync(new AuthenticationRequestConfiguration
                {
                    AllowAlternativeAuthentication = true,

                    CancelTitle = WebPkiAppConnector.Resources.Cancel,

                    Reason = reason ?? WebPkiAppConnector.Resources.Authorize,

                    FallbackTitle = DeviceInfo.Platform == DevicePlatform.iOS ? WebPkiAppConnector.Resources.UsePassword : null,

                    Title = WebPkiAppConnector.Resources.BiometricAuth,
                }, cancellation.Token);
            });

            if (NotificationService.LaunchedFromPush)
            {
                if (result?.Authenticated ?? false) // Avoid user to abort
                {
                    NotificationService.Instance.SetLaunchedFromPush(false);
                    NotificationService.Instance.ClearNotifications();
                }
            }

            Logger.Debug($"Bio auth result: {result?.Authenticated} ({result?.Status}) ({result?.ErrorMessage})");

            return result;
        }

        /// <summary>
        /// Returns either Keys or ErrorResponse, and callers must check ErrorResponse first. The
        /// database lookup fills the memory map so later calls for the session skip it.
        /// </summary>
        private async Task<SessionData> getKeyFromSessionAsync(WCA.CloudMessageModel messageModel, string sessionId)
        {
            if (!sessionKeys.TryGetValue(sessionId, out var keys))
            {
                // On Background, session keys are not set. Look in database
                var session = (await AppDatabase.Instance.ListSessionsAsync())
                        .FirstOrDefault(s => s.Guid == sessionId);

                if (session != null)
                {
                    keys = new SessionKeysData
                    {
                        Key = Convert.FromBase64String(session.KeyB64),
                        EncodedXY = Convert.FromBase64String(session.EncodedXYB64)
                    };

                    SetSession(sessionId, keys.Key, keys.EncodedXY);
                }
            }

            // The database is consulted even when keys came from memory. A session without a
            // stored record gets an Error message whose code is the snake_case name of
            // SessionNotAuthorizedDevice.
            var authorized = !await AppDatabase.Instance.HasSessionAsync(sessionId);
            if (authorized)
            {
                WCA.ExceptionModel error = new WCA.ExceptionModel
                {
                    Code = WCA.ErrorCodes.SessionNotAuthorizedDevice.ToString().ToSnakeCase(),
                    Message = $"Session {sessionId} not authorized by mobile device"
                };

                return new SessionData
                {
                    ErrorResponse = new MessageModel
                    {
                        Id = messageModel.Id,
                        Content = error.ToJson(),
                        Type = WCA.CloudMessageTypes.Error.ToString(),
                    }
                };
            }

            return new SessionData { Keys = keys };
        }

        /// <summary>
        /// Wraps serialisation failures. Inside ProcessCloudAsync these become an Error response.
        /// </summary>
        private string encodeResult(WCA.CommandResult result)
        {
            try
            {
                return result.ToJson();
            }
            catch (Exception ex)
            {
                throw new Exception("Error while converting result to Json", ex);
            }
        }

        private class SessionKeysData
        {
            public byte[] Key { get; set; }
            public byte[] EncodedXY { get; set; }
        }

        /// <summary>
        /// Holds either the resolved keys or a ready-to-send error message.
        /// </summary>
        private class SessionData
        {
            public SessionKeysData Keys { get; set; }

            public MessageModel ErrorResponse { get; set; }
        }

        #endregion
    }
}
