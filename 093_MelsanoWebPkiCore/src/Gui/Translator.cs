/*
 * Shared source of localized strings for bindings. Its indexer looks each key up in Localization.
 * Invalidate raises change events for both indexer names, so that every bound text is read again.
 */
using System.ComponentModel;

namespace Melsano.WebPkiCore.Gui
{
    public class Translator : INotifyPropertyChanged
    {
        public static Translator Instance { get; set; } = new Translator();

        static readonly string IndexerName = "Item";
        static readonly string IndexerArrayName = "Item[]";

        public string this[string key]
        {
            get { return Localization.GetString(key); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Invalidate()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(IndexerName));
                PropertyChanged(this, new PropertyChangedEventArgs(IndexerArrayName));
            }
        }
    }
}
