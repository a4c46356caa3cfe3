/*
 * The PFX options add nothing to CommonOptions; the result returns the generated PFX bytes
 * unchanged as binary output.
 */
namespace Melsano.PkiExpress.Commands
{
    class CreatePfxCommandOptions : CommonOptions
    {

    }

    class CreatePfxCommandResult : IBinaryResult
    {

        public byte[] Pfx { get; set; }

        public byte[] GetBinary()
        {
            return Pfx;
        }

    }

}
