/*
 * Declares an asynchronous dialog taking title, message and OK-button text, returning an awaitable
 * Task.
 */
using System.Threading.Tasks;

namespace Melsano.WebPkiApp.Base.Services
{
    public interface IDialogService
    {
        Task ShowAgreementDialogAsync(string title, string message, string okButtonText);
    }
}
