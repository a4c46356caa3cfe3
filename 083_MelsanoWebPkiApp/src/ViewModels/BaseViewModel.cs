/*
 * Common base for the view models, adding nothing to the inherited change notification.
 */
using Melsano.Xam.Common;
using Xamarin.Forms;

namespace Melsano.WebPkiApp.ViewModels
{
    public class BaseViewModel : BaseNotifyChange
    {
        public BaseViewModel()
        {

        }
    }
}
