/*
 * Declares a check for enabled notifications and a call showing one by title and description.
 */
namespace Melsano.WebPkiApp.Base.Services
{
    public interface INotificationsService
    {
        bool CheckNotificationsEnabled();

        void ShowNotification(string title, string description);
    }
}
