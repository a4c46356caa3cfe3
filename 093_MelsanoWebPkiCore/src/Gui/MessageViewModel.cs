/*
 * Holds the message text and dialog type for a message window.
 */
namespace Melsano.WebPkiCore.Gui
{
    public class MessageViewModel : BaseGuiViewModel
    {
        public string Message { get; set; }

        public MessageDialogTypes Type { get; set; }
        
    }
}
