/*
 * Localized information message for bio session pages, adding a display type and an icon name to
 * DynamicI18nMessage.
 */
using Melsano.DataAnnotations;
using System;

namespace Melsano.TelreTo.Site.Classes.Bio.Settings
{
    public class BioSessionInformationMessage : DynamicI18nMessage
    {
        public BioSessionInformationMessageTypes Type { get; set; }
        public string MatIcon { get; set; }
    }
}
