/*
 * Shows a modal Android alert with one button and lets the caller await the press of that button.
 * The dialog is built on the current activity's UI thread, while the method awaits a completion
 * source that only the button handler completes.
 */
using Android.App;
using Android.Widget;
using Xamarin.Forms;
using System.Threading.Tasks;
using System;
using System.Diagnostics;
namespace Melsano.WebPkiApp.Base.Services
{
    public class DialogService : IDialogService
    {
        public DialogService()
        {
        }

        public async Task ShowAgreementDialogAsync(string title, string message, string buttonText)
        {
            TaskCompletionSource<bool> taskSource = new TaskCompletionSource<bool>();

            Activity activity = Xamarin.Essentials.Platform.CurrentActivity;

            activity.RunOnUiThread(() =>
            {
                AlertDialog.Builder alert = new AlertDialog.Builder(activity);
                alert.SetTitle(title);
                alert.SetMessage(message);

                alert.SetPositiveButton(buttonText, (senderAlert, args) =>
                {
                    taskSource.SetResult(true);
                });
                             
                Android.App.Dialog dialog = alert.Create();
                dialog.SetCanceledOnTouchOutside(false);
                // Blocking both back-cancel and outside touches leaves the button as the only way
                // to finish the awaited task.
                dialog.SetCancelable(false);
                dialog.Show();

                // The message view is looked up after Show, and a null result just skips the
                // styling.
                TextView textView = (TextView)dialog.FindViewById(Android.Resource.Id.Message);
                if (textView != null)
                {
                    textView.SetTypeface(Android.Graphics.Typeface.Monospace, Android.Graphics.TypefaceStyle.Normal);
                    textView.SetTextSize(Android.Util.ComplexUnitType.Dip, 11);
                }
                var r = activity.ApplicationContext.Resources;
                var metrics = r.DisplayMetrics;
                // Sizes the window to 90% of the screen, so a 1080x1920 display gives 972x1728.
                dialog.Window.SetLayout((int)(metrics.WidthPixels * 0.90), (int)(metrics.HeightPixels * 0.90));
            });

            await taskSource.Task;
        }
    }
}
