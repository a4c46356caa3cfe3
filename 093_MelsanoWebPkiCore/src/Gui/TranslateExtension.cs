/*
 * XAML markup extension that turns a translation key into a one-way binding to the shared
 * Translator's indexer, so the text refreshes when Translator raises its change events.
 */
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using System;

namespace Melsano.WebPkiCore.Gui
{
    public class TranslateExtension : MarkupExtension
    {
        public string Key { get; set; }

        public string Context { get; set; }

        public TranslateExtension(string key) 
        {
            Key = key;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            string value = Key;

            if (!string.IsNullOrWhiteSpace(Context))
            {
                // With Context "Dialog" and Key "Ok", the binding path becomes [Dialog/Ok].
                value = Context + "/" + Key;
            }
            var b = new Avalonia.Markup.Xaml.MarkupExtensions.ReflectionBindingExtension("[" + value + "]");
            b.Mode = BindingMode.OneWay;
            b.Source = Translator.Instance;
            return b.ProvideValue(serviceProvider);
        }
    }
}
