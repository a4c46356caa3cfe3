/*
 * Options for a configuration command: repeatable set and get lists, initialised empty so they are
 * never null, plus an "effective" boolean flag.
 */
using Melsano.PkiExpress.ConsoleOutput;
using System.Collections.Generic;

namespace Melsano.PkiExpress.Commands
{
    class ConfigCommandOptions : CommonOptions
    {

        [Attributes.ShortName("s")]
        [Attributes.LongName("set")]
        public List<string> Sets { get; set; } = new List<string>();

        [Attributes.ShortName("g")]
        [Attributes.LongName("get")]
        public List<string> Gets { get; set; } = new List<string>();

        [Attributes.ShortName("e")]
        [Attributes.LongName("effective")]
        public bool Effective { get; set; }

    }

}
