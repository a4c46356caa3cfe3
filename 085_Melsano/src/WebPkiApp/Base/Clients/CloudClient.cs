/*
 * Calls the cloud service's HTTP API for devices, session producers, session messages, uploaded
 * certificates, diagnostics and system info. One shared instance owns a single HttpClient whose
 * base address comes from the app configuration. Each method builds a relative path and a body
 * with BaseClient.BuildContent, then passes the send to HandleResponse. The session message calls
 * and the system info call also wrap the send in RequestWithAttempts.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;

using Melsano.WebPki.CommonApi;
using Melsano.Cloud.Api.Devices;
using Melsano.Cloud.Api.Models;
using Melsano.Cloud.Api.Sessions;
using Melsano.Xam.XLogger;
using System.Threading;

namespace Melsano.WebPkiApp.Base.Clients {
	public class CloudClient : BaseClient{
		private static CloudClient _instance;
		/// <summary>
		/// Created on first access, and the constructor reads WebPkiAppConnector.Configuration, so
		/// that configuration must be set before anything touches Instance.
		/// </summary>
		public static CloudClient Instance {
			get {
				if (_instance == null) {
					_instance = new CloudClient();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Reused for every call, so each relative path below resolves against the same base
		/// address.
		/// </summary>
		private HttpClient client { get; set; }

		internal CloudClient() {
			client = new HttpClient {
				BaseAddress = new Uri(WebPkiAppConnector.Configuration.CloudClientAddress)
			};
		}

		public async Task<string> RegisterDevice(string firebaseToken) {
			var request = new DevicePostRequest { FirebaseId = firebaseToken };
			var response = await HandleResponse<DevicePostResponse>(() => client.PostAsync("api/Devices", BaseClient.BuildContent(request)));
			// Only the Id of the handled response is returned.
			return response.Id;
		}

		public async Task UpdateDevice(string id, string firebaseToken) {
			var request = new DevicePostRequest { FirebaseId = firebaseToken };
			await HandleResponse(() => client.PutAsync("api/Devices/" + id, BaseClient.BuildContent(request)));
		}

		public async Task<SessionProducerConnectResponse> Connect(string sessionId, string deviceId, bool isTemporary) {
			// Guid.Parse throws FormatException before any request is sent if deviceId is not a
			// GUID string.
			var request = new SessionProducerConnectRequest() {
				DeviceId = Guid.Parse(deviceId),
				IsTemporary = isTemporary
			};
			return await HandleResponse<SessionProducerConnectResponse>(() => client.PostAsync("api/Sessions/" + sessionId + "/Producer", BaseClient.BuildContent(request)));
		}

		/// <summary>
		/// Sends the same request as the overload above with FirebaseId added, and logs the ids
		/// first.
		/// </summary>
		public async Task<SessionProducerConnectResponse> Connect(string sessionId, string deviceId, string firebaseId, bool isTemporary) {
			Logger.Debug("Posting connect: (sessionId: " + sessionId + ", deviceId: " + deviceId + ")");

			var request = new SessionProducerConnectRequest() {
				DeviceId = Guid.Parse(deviceId),
				IsTemporary = isTemporary,
				FirebaseId = firebaseId
			};
			return await HandleResponse<SessionProducerConnectResponse>(() => client.PostAsync("api/Sessions/" + sessionId + "/Producer", BaseClient.BuildContent(request)));
		}

		public async Task<CloudRequestMessageModel> GetRequestAndPostReceipt(string sessionId) {
			return await HandleResponse<CloudRequestMessageModel>(() => {
				// The send is passed as a lambda rather than a started task, so
				// RequestWithAttempts decides when and how often to call it; the body is built
				// from an empty object.
				return RequestWithAttempts(() => client.PostAsync("api/v2/Sessions/" + sessionId + "/RequestReceipt", BaseClient.BuildContent(new object())), 3, 1500);
			});
		}

		public async Task PostResponse(string sessionId, MessageModel message) {
			Logger.Debug("Posting response: " + sessionId + " (msgId: " + message.Id + ")");
			await HandleResponse(() => RequestWithAttempts(() => client.PostAsync("api/Sessions/" + sessionId + "/Response", BaseClient.BuildContent(message)), 3, 1500));
		}
		
		public async Task<byte[]> GetCertificate(string id) {
			return await HandleResponse<byte[]>(() => client.GetAsync("api/Upload/" + id));
		}

		public async Task DeleteCertificate(string id) {
			await HandleResponse(() => client.DeleteAsync("api/Upload/" + id));
		}

		public async Task<CreateDiagResponse> CreateDiagnosticTicket(string data) {
			var request = new CreateDiagRequest() {
				Data = data
			};

			return await HandleResponse<CreateDiagResponse>(() => client.PostAsync("api/diag", BaseClient.BuildContent(request)));
		}

		public async Task<bool> SendDiagnosticMessage(string deviceId, string firebaseId, string text) {
			var request = new DiagnosticMessageModel() {
				FirebaseId = firebaseId,
				Text = text
			};

			Guid deviceIdGuid;
			// A null, empty or non-GUID deviceId is not an error: DeviceId stays at its default
			// and the message is still sent.
			if (!string.IsNullOrEmpty(deviceId) && Guid.TryParse(deviceId, out deviceIdGuid)) {
				request.DeviceId = deviceIdGuid;
			}

			var result = await HandleResponse<DiagnosticMessageResponse>(() => client.PostAsync("api/Fcm", BaseClient.BuildContent(request)));
			return result.Success;
		}

		public async Task<SystemInfoModel> GetSystemInfo() {
			var result = await HandleResponse<SystemInfoModel>(() => RequestWithAttempts(() => {
				// A new source is created on each call of the lambda, so each attempt gets its own
				// 120-second timer.
				CancellationTokenSource cts = new CancellationTokenSource();
				cts.CancelAfter(TimeSpan.FromSeconds(120));
				return client.GetAsync("api/system/info", cts.Token);
			}, 3, 1500));
			return result;
		}

		public async Task<bool> HasConnection() {
			try {
				// An exception from the request or its handling counts as no connection, and so
				// does a null result.
				return (await GetSystemInfo()) != null;
			} catch {
				return false;
			}
		}
	}
}
