/*
 * Shared helpers for the SQLite layer: the open flags, a runner for tasks nobody awaits, and the
 * lookup of the database file's location.
 */
using SQLite;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.Base.Database
{
    internal static class Extensions
    {
        /// <summary>
        /// Opens read-write, creates the file when absent, and uses SQLite's shared cache mode.
        /// </summary>
        public static readonly SQLiteOpenFlags DatabaseFlags =
                SQLiteOpenFlags.ReadWrite |
                SQLiteOpenFlags.Create |
                SQLiteOpenFlags.SharedCache;

        /// <summary>
        /// An async void method returns to its caller at the first pending await. onException is
        /// called only when supplied, on the captured context only if returnToCallingContext is
        /// true.
        /// </summary>
        public static async void SafeFireAndForget(this Task task, bool returnToCallingContext, Action<Exception> onException = null)
        {
            try
            {
                await task.ConfigureAwait(returnToCallingContext);
            }
            catch (Exception ex) when (onException is not null)
            {
                onException(ex);
            }
        }

        public static string GetDatabasePath()
        {
            var path = string.Empty;
            if (Device.RuntimePlatform == Device.Android)
                path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), WebPkiAppConnector.Configuration.AppDatabaseName);
            else if (Device.RuntimePlatform == Device.iOS)
                path = System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "..", "Library"), WebPkiAppConnector.Configuration.AppDatabaseName);

            // On platforms other than Android and iOS the path stays empty, so this check fails
            // and LocalApplicationData is used, as it is when no file exists yet.
            if (File.Exists(path))
                return path;

            return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), WebPkiAppConnector.Configuration.AppDatabaseName);
        }
    }
}
