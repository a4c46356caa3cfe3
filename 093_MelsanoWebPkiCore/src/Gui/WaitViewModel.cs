/*
 * Empty view model that serves as the wait window's data context.
 */
using Melsano.WebPkiCore.Gui;

namespace Melsano.WebPkiCore.Gui
{
    public class WaitViewModel : BaseGuiViewModel
    {
        public WaitViewModel()
        {
        }
    }
}
