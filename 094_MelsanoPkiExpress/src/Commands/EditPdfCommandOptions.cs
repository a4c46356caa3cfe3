/*
 * Options for a PDF editing command, adding one boolean overwrite switch.
 */
namespace Melsano.PkiExpress.Commands
{
    class EditPdfCommandOptions : CommonOptions
    {

        [Attributes.ShortName("ow")]
        [Attributes.LongName("overwrite")]
        public bool Overwrite { get; set; }

    }

}
