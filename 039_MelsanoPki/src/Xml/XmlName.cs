/*
 * Base for fixed XML names: the constructor builds the qualified Name once from the subclass
 * Prefix, and ToString returns either form.
 */
namespace Melsano.Pki.Xml
{
    internal abstract class XmlName
    {
        private readonly string _name;
        private readonly string _localName;

        public abstract string Prefix { get; }

        public abstract string Namespace { get; }

        public XmlName(string localName)
        {
            _localName = localName;
            // Reads the virtual Prefix before subclass constructors run, so overrides must not use
            // instance fields; a null prefix yields the bare local name.
            _name = this.Prefix != null ? this.Prefix + ":" + this.LocalName : this.LocalName;
        }

        public string Name
        {
            get { return _name; }
        }

        public string LocalName
        {
            get { return _localName; }
        }

        public override string ToString()
        {
            return ToString(true);
        }

        public string ToString(bool prefix)
        {
            return prefix ? Name : LocalName;
        }
    }
}
