/*
 * Runs the about page, which shows the app name and version and lets the user send diagnostics.
 * SendDiag_Clicked builds one diagnostic text with BuildDiagData and sends it to the cloud client,
 * which returns a ticket. An alert then shows either the ticket number or an error. If sending
 * failed, the same text is saved to a cache file and offered through the platform share sheet.
 * BuildDiagData writes a device header, then the log tail formatted by LogItemToString, then the
 * certificates formatted by UserCertLogItem.
 */
using System;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Melsano.Cloud.Api.Models;
using Melsano.CrossPki;
using Melsano.Pki;
using Melsano.WebPkiApp.Base.Clients;
using Melsano.WebPkiApp.Resx;
using Melsano.Xam.XLogger;
using LogLevels = Melsano.Xam.XLogger.LogLevels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melsano.WebPkiApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        public InfoPage()
        {
            InitializeComponent();

            AppNameLabel.Text = "Web PKI";

            VersionLabel.Text = "v" + VersionTracking.CurrentVersion;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Logger.Debug("Enter Info page");
        }

        private async void SendDiag_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading(DialogResources.Sending);

            string title;
            string message = string.Empty;
            bool failed = false;

            // The text is built before the try so that the same text can be shared manually if the
            // send fails.
            string data = BuildDiagData();

            try
            {
                Logger.Debug("Sending diag");

                CreateDiagResponse reponse = await CloudClient.Instance.CreateDiagnosticTicket(data);
                title = DialogResources.Sent;
                message = string.Format(DialogResources.PresentTicket, reponse.Ticket);
            }
            catch(Exception ex)
            {
                Logger.Error($"Error sending diagnostic: {ex}");

                title = DialogResources.CouldNotSendDiag;
                message = DialogResources.ShareDiagManually;
                failed = true;
            }
            finally
            {
                // The loading dialog is hidden in finally, so it is dismissed whether the call
                // succeeds or throws, and before the alert appears.
                UserDialogs.Instance.HideLoading();
            }

            await Shell.Current.DisplayAlert(title, message, DialogResources.Ok);

            // This runs only after the user dismisses the failure alert.
            if (failed)
            {
                // Write a who-cares text file
                string txtName = "app-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt";
                // The name is "app-" plus the first six hex characters of a GUID, for example
                // "app-3f9a1c.txt". The file goes in the app's cache directory.
                string txtPath = Path.Combine(FileSystem.CacheDirectory, txtName);
                File.WriteAllText(txtPath, data);
                
                await Share.RequestAsync(new ShareFileRequest
                {
                    File = new ShareFile(txtPath)
                });
            }
        }


        private string BuildDiagData()
        {
            StringWriter writer = new StringWriter();
            
            writer.WriteLine($"Web PKI ({VersionTracking.CurrentVersion})");
            writer.WriteLine($"{DeviceInfo.Name} ({DeviceInfo.Manufacturer} / {DeviceInfo.Model})");
            writer.WriteLine($"{DeviceInfo.Platform} - {DeviceInfo.Version} ({DeviceInfo.VersionString})");
            writer.WriteLine($"{DateTimeOffset.Now:u}");
            writer.WriteLine();

            writer.WriteLine("Logs:");
            writer.WriteLine();
            // Both empty catches mean that a failure in one section only cuts that section short.
            // The rest of the report is still written and returned.
            try
            {
                // Only entries whose level compares at or above Debug in the LogLevels ordering
                // are included.
                foreach(LogItem logItem in Logger.LogsTail.Where(i => i.Level >= LogLevels.Debug))
                {
                    writer.WriteLine(LogItemToString(logItem));
                }
            }
            catch { }

            writer.WriteLine();
            writer.WriteLine("User certs:");
            writer.WriteLine();
            try
            {
                // Every certificate that has an associated key is written, one block per
                // certificate.
                CrossCertificateStore.Current.GetCertificatesWithKey()
                    .ForEach((PKCertificateWithKey c) => {
                        writer.WriteLine(UserCertLogItem(c.Certificate));
                 });
            }
            catch { }

            return writer.ToString();
        }

        private string LogItemToString(LogItem item)
        {
            string levelStr = string.Empty;
            // A level not listed here leaves levelStr empty, so the header shows "[]".
            switch(item.Level) {
                case LogLevels.Trace: levelStr = "TRC"; break;
                case LogLevels.Debug: levelStr = "DBG"; break;
                case LogLevels.Info: levelStr = "INF"; break;
                case LogLevels.Warn: levelStr = "WRN"; break;
                case LogLevels.Error: levelStr = "ERR"; break;
            }

            string msg = item.Exception == null ?
                item.Message :
                $"{item.Message}\r\nException:\r\n{item.Exception}";

            // Each entry produces a header such as "[2024-01-02 10:00:00Z] [Source] [ERR]". The
            // message and any exception text follow, and a "---" line ends the entry.
            return
                $"[{item.Timestamp:u}] [{item.Source}] [{levelStr}]\r\n{msg}\r\n---";
        }

        private string UserCertLogItem(PKCertificate certificate)
        {
            // Each block has the base64 SHA-256 thumbprint in parentheses, then the whole encoded
            // certificate in base64, then a "---" separator.
            return
                $"({Convert.ToBase64String(certificate.ThumbprintSHA256)})\r\n{Convert.ToBase64String(certificate.EncodedValue)}\r\n---";
        }
    }
}
