using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Client;
using Melsano.CrossPki;
using Melsano.Pki;
using Melsano.WebPkiApp.Models;
using Melsano.WebPkiApp.Resx;
using Melsano.Xam.Common;
using Melsano.Xam.XLogger;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.ViewModels
{
	/// <summary>
	/// Issues a certificate on the phone from an Amplia order (the issue QR code or link gives the
	/// CA's endpoint and the order's secret): 1. the order's data is shown, 2. the phone number is
	/// confirmed with a code sent by SMS, 3. a key pair is made in the phone's key store, its CSR is
	/// sent to Amplia and the issued certificate is stored with the key.
	/// </summary>
	public class IssueCertificateViewModel : BaseViewModel
	{
		/// <summary>Seconds before the code can be asked for again.</summary>
		const int ResendCodeSeconds = 30;

		/// <summary>Amplia's confirmation codes have six digits.</summary>
		const int CodeLength = 6;

		readonly IAmpliaService amplia;
		readonly string issueSecret;
		readonly Uri returnUri;
		IssueSession session;
		int smsAttempt;
		bool unsubscribed;

		public string StepOne => AppResources.IssueStepOne;
		public string StepTwo => AppResources.IssueStepTwo;
		public string Issuing => AppResources.Issuing;
		public string CodePlaceHolder => AppResources.CodePlaceHolder;

		public Observable<bool> OrderVisible { get; } = new Observable<bool>(false);
		public Observable<bool> VerifyPhoneVisible { get; } = new Observable<bool>(false);
		public Observable<bool> IssuingVisible { get; } = new Observable<bool>(false);
		public Observable<bool> ReceiveCodeVisible { get; } = new Observable<bool>(true);
		public Observable<bool> DidNotReceivedCodeEnabled { get; } = new Observable<bool>(false);
		public Observable<string> DidNotReceivedCodeText { get; } = new Observable<string>(AppResources.DidNotReceiveCode);
		public Observable<string> CodeVerificationInstructions { get; } = new Observable<string>(null);
		public Observable<CertificateOrderModel> OrderParameters { get; } = new Observable<CertificateOrderModel>(null);
		public Observable<string> CodeEntry { get; }

		/// <summary>The certificate stored on the phone once issued.</summary>
		public PKCertificate IssuedCertificate { get; private set; }

		public IssueCertificateViewModel(Uri ampliaEndpoint, string issueSecret, Uri returnUri = null)
		{
			amplia = AmpliaServicesFactory.GetService(ampliaEndpoint, null);
			this.issueSecret = issueSecret;
			this.returnUri = returnUri;
			// A complete code is checked as soon as it is typed.
			CodeEntry = new Observable<string>(null, async code =>
			{
				if (!unsubscribed && code?.Trim().Length == CodeLength)
					await ConfirmCodeAsync(code.Trim());
			});
		}

		public async Task FetchOrder()
		{
			UserDialogs.Instance.ShowLoading();
			try
			{
				session = await amplia.StartIssueProcedureAsync(issueSecret);
				OrderParameters.Value = session.Order.GetParametersAs<PkiBrazilCertificateParameters>().ToViewModel();
				OrderVisible.Value = true;
			}
			catch (Exception ex)
			{
				await failAsync(ex, "Error fetching certificate order");
			}
			finally
			{
				UserDialogs.Instance.HideLoading();
			}
		}

		public void NextStep()
		{
			OrderVisible.Value = false;
			VerifyPhoneVisible.Value = true;
			ReceiveCodeVisible.Value = true;
			CodeVerificationInstructions.Value = string.Format(AppResources.CodeVerificationInstructions, OrderParameters.Value?.PhoneNumber);
		}

		/// <summary>
		/// Asks Amplia to send the code by SMS (again); it can be asked again after ResendCodeSeconds.
		/// </summary>
		public async Task ReceiveCode()
		{
			try
			{
				await amplia.StartIssueProcedureConfirmationAsync(session, WebPkiAppConfig.AppHashKey, smsAttempt++);
				ReceiveCodeVisible.Value = false;
				DidNotReceivedCodeEnabled.Value = false;
				var left = ResendCodeSeconds;
				DidNotReceivedCodeText.Value = $"{AppResources.DidNotReceiveCode} ({left})";
				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					left--;
					DidNotReceivedCodeText.Value = left > 0 ? $"{AppResources.DidNotReceiveCode} ({left})" : AppResources.DidNotReceiveCode;
					DidNotReceivedCodeEnabled.Value = left <= 0;
					return left > 0 && !unsubscribed;
				});
			}
			catch (Exception ex)
			{
				await failAsync(ex, "Error sending confirmation code");
			}
		}

		public async Task ConfirmCodeAsync(string code)
		{
			bool confirmed;
			try
			{
				confirmed = await amplia.CompleteIssueProcedureConfirmationAsync(session, code);
			}
			catch (Exception ex)
			{
				await failAsync(ex, "Error checking confirmation code");
				return;
			}
			if (!confirmed)
			{
				Logger.Warn($"Wrong confirmation code (order locked: {session.IsLocked})");
				CodeEntry.Value = null;
				await alertAsync(session.IsLocked ? AppResources.OrderLocked : AppResources.WrongCode);
				if (session.IsLocked)
					await closeAsync();
				return;
			}
			await IssueAsync();
		}

		/// <summary>
		/// Makes the key pair in the phone's key store and stores the issued certificate with it.
		/// </summary>
		public async Task IssueAsync()
		{
			VerifyPhoneVisible.Value = false;
			IssuingVisible.Value = true;
			try
			{
				var keyPair = CrossKeyStore.Current.GenerateRsaKeyPair(session.KeySize);
				var csr = CrossKeyStore.GenerateCsr(keyPair).GetPemEncoded();
				var certificate = await amplia.CompleteIssueProcedureAsync(session, csr, KeyMedia.Mobile);
				IssuedCertificate = PKCertificate.Decode(certificate.Content);
				CrossCertificateStore.Current.ImportCertificate(IssuedCertificate, keyPair.KeyId);
				Logger.Info("Certificate issued");
			}
			catch (Exception ex)
			{
				await failAsync(ex, "Error issuing certificate");
				return;
			}
			if (returnUri != null)
				await Launcher.TryOpenAsync(returnUri);
			await closeAsync();
		}

		public void UnsubscribeListeners()
		{
			unsubscribed = true;
		}

		async Task failAsync(Exception ex, string message)
		{
			Logger.Error(ex, message);
			await alertAsync(ex is OrderLockedException ? AppResources.OrderLocked : DialogResources.Error);
			await closeAsync();
		}

		static async Task alertAsync(string message)
		{
			if (Shell.Current != null)
				await Shell.Current.DisplayAlert(DialogResources.Error, message, DialogResources.Ok);
		}

		static async Task closeAsync()
		{
			if (Shell.Current != null)
				await Shell.Current.Navigation.PopToRootAsync();
		}
	}
}
