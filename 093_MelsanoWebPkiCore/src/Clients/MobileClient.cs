/*
 * Sends commands to a remote mobile device through a cloud relay and waits for the device's
 * answers. Each command is wrapped in a CommandMessage, AES-encrypted with the device key and
 * posted to the session's request address under a fresh message id. pollResponse then reads the
 * session's response address every four seconds until a message with that id arrives or the
 * timeout ends. It decrypts that message and turns a failed result into a WebPkiException. Connect
 * must be called first, because both public commands check the connected flag before sending
 * anything.
 */
using Melsano.Pki;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.Api;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.WebPkiCore.Clients
{
    public class MobileClient
    {
        /// <summary>
        /// Rebuilt on every access from the base address and the device's current SessionId; the
        /// trailing slash makes request/ and response/ resolve beneath the session path instead of
        /// replacing its last segment.
        /// </summary>
        private Uri apiSessionUri => new Uri(baseUri, $"api/sessions/{device.SessionId}/");

        private Uri requestUri => new Uri(apiSessionUri, "request/");

        private Uri responseUri => new Uri(apiSessionUri, "response/");

        /// <summary>
        /// Caps the whole wait in pollResponse, all polls together; with the four-second delay
        /// before each read, roughly fifteen polls fit.
        /// </summary>
        private TimeSpan timeout = TimeSpan.FromSeconds(60);

        private Uri baseUri;

        private RemoteDevice device;

        private HttpClient httpClient;

        private bool connected;

        public MobileClient(RemoteDevice device)
        {
            this.device = device;
            baseUri = new Uri(BuildConfig.CloudUrl);
            this.httpClient = new HttpClient { BaseAddress = baseUri };
        }

        /// <summary>
        /// Only sets the flag; no network call is made, so relay problems surface on the first
        /// command instead.
        /// </summary>
        public bool Connect()
        {
            connected = true;
            return connected;
        }

        public byte[] SignHash(byte[] certificateThumbprint, DigestAlgorithm digestAlgorithm, byte[] hash)
        {
            this.checkConnected();
            var signHashRequest = new SignHashRequest
            {
                CertificateThumbprint = certificateThumbprint,
                DigestAlgorithm = digestAlgorithm.Oid,
                Hash = hash
            };
            // The device's reply is a base64 string holding the signature bytes.
            string response = this.pollResponse<string>(this.sendRequest("signHash", signHashRequest));
            return Convert.FromBase64String(response);
        }

        public PKCertificate ReadCertificate(byte[] certificateThumbprint)
        {
            this.checkConnected();

            ReadCertificateRequest readCertificateRequest = new ReadCertificateRequest()
            {
                CertificateThumbprint = certificateThumbprint
            };
            return CommonUtil.DecodeCertificate(this.pollResponse<string>(this.sendRequest("readCertificate", readCertificateRequest)));
        }

        private void checkReponse(HttpResponseMessage response, string command, Uri requestUri)
        {
            if (!response.IsSuccessStatusCode)
            {
                Logger.Error($"Error ({response.StatusCode}) on remote mobile command ({command}) request: {requestUri.AbsoluteUri}");
                throw new WebPkiException($"Error on remote mobile command request: {response.StatusCode}", ErrorCodes.InternalError);
            }
        }

        private void checkConnected()
        {
            if (!connected)
            {
                throw new WebPkiException("Mobile client is not connected", ErrorCodes.InternalError);
            }
        }

        /// <summary>
        /// One new Guid serves as both the envelope Id and the inner RequestId, and the caller
        /// hands it to pollResponse to pick out the matching reply. The post blocks the calling
        /// thread until the relay answers.
        /// </summary>
        private Guid sendRequest(string command, object request)
        {
            Guid messageId = Guid.NewGuid();

            var response = httpClient.PostAsync(requestUri, asJson(new MessageData()
            {
                Id = messageId.ToString(),
                Content = Crypto.AesEncryptMessage(
                    new CommandMessage
                    {
                        Command = command,
                        Domain = CurrentRequest.Domain,
                        License = CurrentRequest.License,
                        KeepAlive = true,
                        RequestId = messageId.ToString(),
                        Request = request
                    }.ToJson(),
                    device.Key)
            })).GetAwaiter().GetResult();

            checkReponse(response, command, this.requestUri);
            return messageId;
        }

        private StringContent asJson(object o)
        {
            return new StringContent(o.ToJson(), Encoding.UTF8, "application/json");
        }

        private T pollResponse<T>(Guid id)
        {
            Exception exc = null;
            MessageData cloudMessage = null;

            var cancelSource = new CancellationTokenSource();
            if (!Task.Run(async () =>
            {
                try
                {
                    do
                    {
                        // The delay comes before the read, so the earliest poll happens four
                        // seconds after the request.
                        await Task.Delay(TimeSpan.FromSeconds(4));
                        var pollResponse = await httpClient.GetAsync(responseUri);
                        var pollJson = await pollResponse.Content.ReadAsStringAsync();

                        // A reply with another id, or an empty body that deserializes to null,
                        // keeps the loop going.
                        cloudMessage = JsonConvert.DeserializeObject<MessageData>(pollJson);
                    } while (!cancelSource.IsCancellationRequested && (cloudMessage == null || cloudMessage.Id != id.ToString()));
                }
                catch (Exception ex)
                {
                    exc = ex;
                }
            }, cancelSource.Token).Wait(this.timeout))
            {
                // Cancelling lets the background loop stop after its current pass; any error it
                // stored is replaced by the timeout error.
                cancelSource.Cancel();
                exc = new WebPkiException($"Operation timed out after {this.timeout}", ErrorCodes.ConnectionWithMobileTimeout);
            }

            if (exc != null)
            {
                throw exc;
            }

            // Decrypted with the same device key used for sending; Response is cast to T, so T
            // must match the type the device returns for the command.
            var commandResult = JsonConvert.DeserializeObject<CommandResult>(
                Crypto.AesDecryptMessage(cloudMessage.Content, device.Key));

            if (!commandResult.Success)
            {
                if (commandResult.Exception != null)
                {
                    // Underscores are removed so codes such as "INTERNAL_ERROR" parse
                    // case-insensitively against ErrorCodes; unknown codes become InternalError.
                    if (!Enum.TryParse(commandResult.Exception.Code.Replace("_", string.Empty), true, out ErrorCodes errorCode))
                    {
                        errorCode = ErrorCodes.InternalError;
                    }
                    throw new WebPkiException(commandResult.Exception.Message, errorCode);
                }
                else
                {
                    throw new WebPkiException("Unknown exception on mobile", ErrorCodes.InternalError);
                }
            }

            return (T)commandResult.Response;
        }
    }

    /// <summary>
    /// Envelope used in both directions; Type and Format are get-only constants, so they are
    /// written into every serialized envelope.
    /// </summary>
    public class MessageData
    {
        public string Type => "request";

        public int Format => 0;

        public string Id { get; set; }

        public byte[] Content { get; set; }
        
    }
}
