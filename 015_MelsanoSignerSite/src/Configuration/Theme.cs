/*
 * Holds named pairs of primary and accent values, a fixed list of built-in themes, and a writable
 * static Selected theme that starts as Default.
 */
namespace Melsano.Signer.Site.Configuration
{
    public class Theme
    {
        public Theme(string name, string primary, string accent)
        {
            Name = name;
            Primary = primary;
            Accent = accent;
        }

        /// <summary>
        /// Default has an empty name and is both the first entry of Themes and the initial Selected
        /// value.
        /// </summary>
        public static readonly Theme Default = new Theme(string.Empty, "3771c8", "28c5a6");

        /// <summary>
        /// Static and not readonly, so one assignment changes the theme seen by every reader in the
        /// process.
        /// </summary>
        public static Theme Selected = Default;

        /// <summary>
        /// The setters are public, so even the shared Default and the Themes entries can be changed
        /// after start-up.
        /// </summary>
        public string Name { get; set; }
        public string Primary { get; set; }
        public string Accent { get; set; }

        /// <summary>
        /// Values keep the case they are written in, e.g. "36444F" next to "363c3f", so plain
        /// string comparisons on them are case-sensitive.
        /// </summary>
        public static readonly Theme[] Themes = new Theme[]
        {
            Default,
            new Theme("dgy", "363c3f", "f9b215"),
            new Theme("clg", "009bb3", "c3d336"),
            new Theme("alg", "0093c0", "bbd531"),
            new Theme("osg", "354041", "c1a834"),
            new Theme("gdc", "2e8b57", "c38641"),
            new Theme("eva", "db454b", "515168"),
            new Theme("idg", "314e76", "63b139"),
            new Theme("dir", "303c48", "c52125"),
            new Theme("tbg", "316486", "ffcb05"),
            new Theme("qbm", "426482", "3ab985"),
            new Theme("cam", "36444F", "05D2AF"),
            new Theme("dcg", "005381", "8fbb19"),
            new Theme("acr", "3b7365", "b01819"),
            new Theme("clc", "2e4a9e", "c2a312"),
            new Theme("apb", "7B194D", "00ADBB"),
            };
    }
}
