/*
 * Holds allowed key sizes as a comma-separated string. The list view is parsed on every read and
 * sorted ascending with duplicates kept, so "4096, 2048,2048" gives 2048, 2048, 4096.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melsano.AmpliaRegNg.Site.Configuration
{
    public class CertificateTypeConfig
    {
        public string KeySizes { get; set; } = "1024,2048,3072,4096";

        public List<int> KeySizesList
        {
            get => KeySizes.Split(',', System.StringSplitOptions.RemoveEmptyEntries)
                .Select(ks => int.Parse(ks.Trim()))
                .OrderBy(ks => ks)
                .ToList();
        }
    }
}
