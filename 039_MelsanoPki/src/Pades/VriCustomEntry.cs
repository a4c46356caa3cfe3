/*
 * Pairs a PadesVriEntries key with raw bytes as one custom VRI entry; both fields are set only
 * through properties and start as default and null.
 */
namespace Melsano.Pki.Pades
{
    internal class VriCustomEntry
    {
        private PadesVriEntries name;
        private byte[] value;

        #region Constructors

        public VriCustomEntry()
        {

        }

        #endregion Constructors

        #region Properties

        public PadesVriEntries Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public byte[] Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        #endregion Properties
    }
}
