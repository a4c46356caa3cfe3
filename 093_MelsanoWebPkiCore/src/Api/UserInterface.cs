/*
 * Shows the app's prompts (messages, password entry and creation, folder and file pickers, and
 * certificate-use authorization) by building each window on the Avalonia UI thread and awaiting it
 * through showDialogAsync, which completes only when the window closes. Picker methods host the
 * native dialog inside a WaitWindow and store the picked path in a captured local from that
 * callback. They then post-process the path after the dispatch returns. A cancelled password
 * prompt surfaces as a WebPkiException with the UserCancelled code.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Melsano.Pki;
using Melsano.WebPki.CommonApi;
using Melsano.WebPkiCore.Gui;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Melsano.WebPkiCore.Api;

static class UserInterface
{
    /// <summary>
    /// Reuses ShowInfoMessageAsync, so the text reads as the product display name, " - v", then the
    /// build version.
    /// </summary>
    public static async Task ShowAboutAsync()
    {
        // We need to call Dispatcher.Invoke to make sure a MessageWindow has a main window
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await ShowInfoMessageAsync(BuildConfig.ProductDisplayName + " - v" + BuildConfig.Version);
        });
    }

    public static async Task ShowAlertMessageAsync(string message)
    {
        // We need to call Dispatcher.Invoke to make sure a MessageWindow has a main window
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await showDialogAsync(new MessageWindow(message, MessageDialogTypes.Alert));
        });
    }

    public static async Task ShowInfoMessageAsync(string message)
    {
        // We need to call Dispatcher.Invoke to make sure a MessageWindow has a main window
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            await showDialogAsync(new MessageWindow(message, MessageDialogTypes.Info));
        });
    }

    public static async Task<string> GetPasswordAsync(string title, string warningMessage, string placeholder)
    {
        // We need to call Dispatcher.Invoke to make sure a MessageWindow has a main window
        return await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var dialog = new PasswordWindow(title, placeholder, warningMessage);

            await showDialogAsync(dialog);

            // Cancel becomes an exception rather than a null return, so callers get the
            // UserCancelled error code instead of an empty password.
            if (dialog.Result == DialogResults.Cancel)
            {
                throw new WebPkiException(Localization.GetString(Localization.Messages.UserCancelled), ErrorCodes.UserCancelled);
            }
            return dialog.Password;
        });
    }

    public static async Task<string> CreatePasswordAsync(string title, int minPasswordLength, PasswordPolicies passwordPolicies)
    {
        // We need to call Dispatcher.Invoke to make sure a MessageWindow has a main window
        return await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var dialog = new CreatePasswordWindow(title, minPasswordLength, passwordPolicies);
            // Unlike GetPasswordAsync there is no cancel check here; whatever Password the dialog
            // holds after closing is returned.
            await showDialogAsync(dialog);

            return dialog.Password;
        });
    }

    public static async Task<string> SelectOpenFolderAsync(string title)
    {
        // Captured by the callback below and read only after the dispatched work, including the
        // dialog, has finished.
        string path = null;
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var dialog = new OpenFolderDialog
            {
                Title = title,
                Directory = FileSystemUtil.GetInitialDirectory(),
            };

            // The native folder dialog is shown with the WaitWindow as its owner; closing the
            // WaitWindow afterwards is what completes showDialogAsync, so without parent.Close()
            // this call would never return.
            await showDialogAsync(new WaitWindow(async (parent) =>
            {
                var result = await dialog.ShowAsync(parent);
                path = result;
                parent.Close();
            }));
        });

        // A cancelled picker leaves path null or empty, which is returned as is without
        // unescaping.
        if (!string.IsNullOrEmpty(path))
        {
            path = FileSystemUtil.GetUnscapedDirectory(path);
        }

        return path;
    }

    public static async Task<List<FileModel>> SelectOpenFilesAsync(string title, bool allowMultiselect,
        IEnumerable<FileFilterModel> filters)
    {
        string[] result = null;
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var dialog = new OpenFileDialog
            {
                Filters = filters?.ToList().ConvertAll(f => FileSystemUtil.ToAvaloniaFilter(f)),
                AllowMultiple = allowMultiselect,
                Title = title,
                Directory = FileSystemUtil.GetInitialDirectory()
            };

            await showDialogAsync(new WaitWindow(async (parent) =>
            {
                result = await dialog.ShowAsync(parent);
                parent.Close();
            }));
        });

        // Cancel or an empty selection yields null, not an empty list, so callers must check for
        // null.
        if (result == null || result.Length == 0)
        {
            Logger.Trace("No selected files");
            return null;
        }

        // Paths are unescaped before conversion to FileModel, and the trace logs them joined with
        // semicolons.
        var paths = FileSystemUtil.GetUnscapedFiles(result);
        Logger.Trace("Selected files: " + String.Join(';', paths));

        return paths.ConvertAll(f => FileSystemUtil.ToModel(f));
    }

    public static async Task<string> SelectSaveFileAsync(string title,
        string autoFileName, string defaultExtension = null, IEnumerable<FileFilterModel> filters = null)
    {
        string result = null;
        await Dispatcher.UIThread.InvokeAsync(async () =>
        {
            var saveDialog = new SaveFileDialog()
            {
                DefaultExtension = defaultExtension,
                Filters = filters?.ToList().ConvertAll(f => FileSystemUtil.ToAvaloniaFilter(f)),
                InitialFileName = autoFileName,
                Title = title,
                Directory = FileSystemUtil.GetInitialDirectory()
            };

            await showDialogAsync(new WaitWindow(async (parent) =>
            {
                result = await saveDialog.ShowAsync(parent);
                parent.Close();
            }));
        });
        Logger.Trace("Save file result: " + result);
        if (String.IsNullOrEmpty(result))
        {
            return null;
        }

        // On Linux the chosen name may lack the extension, so it is appended: with
        // defaultExtension ".pdf" and result "/tmp/report" the path becomes "/tmp/report.pdf",
        // while a name already ending in ".pdf" is left alone.
        if (PlatformUtil.Platform == Platforms.Linux && defaultExtension != null && !result.EndsWith(defaultExtension))
        {
            result += defaultExtension;
        }

        // Percent-escapes are decoded, so "my%20file.pdf" becomes "my file.pdf"; the extension
        // check above runs on the still-escaped text.
        string selectedPath = Uri.UnescapeDataString(result);
        Logger.Trace("Selected path: " + selectedPath);
        return selectedPath;
    }

    /// <summary>
    /// Opens a window to authorize the access to a certificate.
    /// </summary>
    /// <param name="domain">The domain authorized to use the certificate.</param>
    /// <param name="certificate">The certificate whose use is being authorized.</param>
    /// <returns>Whether the authorization was granted and whether the user asked not to be asked again.</returns>
    public static async Task<AuthorizeDialogResult> AuthorizeAsync(string domain,
        PKCertificate certificate, bool isHomolog, int signaturesCount)
    {
        // We need to call Dispatcher.Invoke to make sure a MessageWindow has a main window
        return await Dispatcher.UIThread.InvokeAsync<AuthorizeDialogResult>(async () =>
        {
            var dialog = new AuthorizeWindow(domain, certificate.SubjectDisplayName, isHomolog, signaturesCount);

            await showDialogAsync(dialog);

            // DontAskAgain is reported whether or not access was granted; only an Ok result counts
            // as authorized, so any other way of closing the window denies.
            return new AuthorizeDialogResult
            {
                Authorized = dialog.Result == DialogResults.Ok,
                DontAskAgain = dialog.DontAskAgain,
            };
        });
    }

    /// <summary>
    /// Shows the window non-modally and awaits its Closed event through a TaskCompletionSource, so
    /// the caller resumes only after the window is closed by any means.
    /// </summary>
    private static async Task showDialogAsync(Window dialog)
    {
        var tcs = new TaskCompletionSource<bool>();
        dialog.Closed += (_, _) => { tcs.SetResult(true); };
        dialog.Show();

        await tcs.Task;
    }
}

class AuthorizeDialogResult
{
    public bool Authorized { get; set; }
    public bool DontAskAgain { get; set; }
}
