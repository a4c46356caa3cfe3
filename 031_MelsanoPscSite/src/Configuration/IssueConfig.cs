/*
 * Holds issue settings; the PIN/PUK web save options stay a raw string, which
 * GetPinPukWebSaveOptionList parses through Utils.ParseEnumListOrAll.
 */
using Melsano.Psc.Api;
using System.Collections.Generic;

namespace Melsano.Psc.Site.Configuration
{
    public class IssueConfig
    {
        public bool UseRandomlyGeneratedOrderNumber { get; set; }
        public string PinPukWebSaveOptions { get; set; }

        public List<PinPukSaveOptions> GetPinPukWebSaveOptionList()
        {
            return Utils.ParseEnumListOrAll<PinPukSaveOptions>(PinPukWebSaveOptions);
        }
    }
}
