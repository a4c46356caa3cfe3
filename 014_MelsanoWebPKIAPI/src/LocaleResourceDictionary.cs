/*
 * Builds a WPF resource dictionary from a localized resource file by formatting a language into
 * the source URI, using en_US in the designer and the current language at runtime.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Melsano.WebPKI.API {
    class LocaleResourceDictionary : ResourceDictionary {
        public LocaleResourceDictionary() {
            if ((bool) DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue) {
                Source = new Uri(string.Format(t.A(1677250507), SupportedLanguages.en_US));
            } else {
                Source = new Uri(string.Format(t.A(1677250507), Language.Current));
            }
        }
    }
}
