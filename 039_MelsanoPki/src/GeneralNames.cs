/*
 * Wraps BouncyCastle GeneralName and GeneralNames so callers can read a name's kind and decoded
 * value without handling ASN.1. GeneralName keeps the tag as a Choices value plus the raw inner
 * object, and decodes it on each Value access. GeneralNames is a list of these, filled from a
 * BouncyCastle structure or from DER bytes by Decode. Its lookups return the first entry of a
 * given kind; the Try methods report absence with false and null, while the Get methods throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using BC = Org.BouncyCastle;

namespace Melsano.Pki
{
    public class GeneralName
    {
        /// <summary>
        /// Each member equals the BouncyCastle tag number, which lets the constructor cast TagNo
        /// straight to Choices.
        /// </summary>
        public enum Choices
        {
            OtherName = BC.Asn1.X509.GeneralName.OtherName,
            Rfc822Name = BC.Asn1.X509.GeneralName.Rfc822Name,
            DnsName = BC.Asn1.X509.GeneralName.DnsName,
            X400Address = BC.Asn1.X509.GeneralName.X400Address,
            DirectoryName = BC.Asn1.X509.GeneralName.DirectoryName,
            EdiPartyName = BC.Asn1.X509.GeneralName.EdiPartyName,
            Uri = BC.Asn1.X509.GeneralName.UniformResourceIdentifier,
            IPAddress = BC.Asn1.X509.GeneralName.IPAddress,
            RegisteredId = BC.Asn1.X509.GeneralName.RegisteredID,
        }

        private Choices choice;

        private Asn1Encodable value;

        private GeneralName(BC.Asn1.X509.GeneralName generalName)
        {
            setChoice((Choices) generalName.TagNo);
            this.value = generalName.Name;
        }

        public Choices Choice
        {
            get { return choice; }
        }

        private void setChoice(Choices choice)
        {
            this.choice = choice;
        }

        /// <summary>
        /// The value is decoded again on every read, so a Uri or Name returned here is a new object
        /// each time.
        /// </summary>
        public object Value
        {
            get
            {
                switch (Choice)
                {
                    case Choices.OtherName:
                        return OtherName.GetInstance(this.value);
                    case Choices.Rfc822Name: // same as DnsName
                    case Choices.DnsName:
                        return DerIA5String.GetInstance(this.value).GetString();
                    case Choices.Uri:
                        return new Uri(DerIA5String.GetInstance(this.value).GetString());
                    case Choices.DirectoryName:
                        return Name.GetInstance(this.value);
                    case Choices.IPAddress:
                        var octets = Asn1OctetString.GetInstance(this.value).GetOctets();
                        // IPv4 and IPv6 addresses are accepted, as is an address followed by its mask.
                        // Any other length throws.
                        if (octets.Length == 16) return new IPAddress(octets).ToString();
                        if (octets.Length == 8 || octets.Length == 32)
                        {
                            var half = octets.Length / 2;
                            return new IPAddress(octets.Take(half).ToArray()) + "/" + new IPAddress(octets.Skip(half).ToArray());
                        }
                        if (octets.Length != 4) throw new Exception();
                        return String.Format(t.A(1625973520), octets[0], octets[1], octets[2], octets[3]);
                    case Choices.RegisteredId:
                        return DerObjectIdentifier.GetInstance(this.value).Id;
                    default:
                        // X400Address and EdiPartyName fall here and are returned as their raw DER
                        // bytes.
                        return this.value.GetDerEncoded();
                }
            }
        }

        internal static GeneralName GetInstance(BC.Asn1.X509.GeneralName generalName)
        {
            return new GeneralName(generalName);
        }

        /// <summary>
        /// Two names match when they share a choice and their inner values have identical DER
        /// encodings, so text that differs only by letter case does not match.
        /// </summary>
        public bool Matches(GeneralName other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (Choice != other.Choice) return false;

            return this.value.GetDerEncoded().ByteArraySequenceEqual(other.value.GetDerEncoded());
        }
    }

    public class GeneralNames : List<GeneralName>
    {
        private GeneralNames()
        { }

        public static GeneralNames Decode(byte[] content)
        {
            return GetInstance(BC.Asn1.X509.GeneralNames.GetInstance(Asn1Object.FromByteArray(content)));
        }

        internal static GeneralNames GetInstance(BC.Asn1.X509.GeneralNames generalNames)
        {
            var names = new GeneralNames();
            names.AddRange(generalNames.GetNames().Select(name => GeneralName.GetInstance(name)));
            return names;
        }

        public OtherName FindOtherName(string typeId)
        {
            // Returns the first OtherName whose TypeId equals typeId exactly, or null.
            var generalName = Find(name => name.Choice == GeneralName.Choices.OtherName && ((OtherName)name.Value).TypeId == typeId);
            if (generalName == null) return null;
            return (OtherName)generalName.Value;
        }

        public bool IsSingleUri
        {
            // True only when the list holds exactly one name and that name is a URI.
            get { return Count == 1 && this.First().Choice == GeneralName.Choices.Uri; }
        }

        public Uri GetAsSingleUri()
        {
            Uri uri;
            if (!TryGetAsSingleUri(out uri)) throw new Exception(t.A(1625973610));
            return uri;
        }

        public bool TryGetAsSingleUri(out Uri uri)
        {
            if (!IsSingleUri)
            {
                uri = null;
                return false;
            }
            uri = (Uri)this.First().Value;
            return true;
        }

        public bool ContainsUri
        {
            get { return Exists(name => name.Choice == GeneralName.Choices.Uri); }
        }

        public Uri GetUri()
        {
            Uri uri;
            if (!TryGetUri(out uri)) throw new Exception(t.A(1625922734));
            return uri;
        }

        public bool TryGetUri(out Uri uri)
        {
            // Unlike TryGetAsSingleUri, this accepts any number of names and returns the first URI
            // among them.
            var generalName = Find(name => name.Choice == GeneralName.Choices.Uri);
            if (generalName == null)
            {
                uri = null;
                return false;
            }
            uri = (Uri)generalName.Value;
            return true;
        }

        /// <summary>
        /// Any exception from GetUris, such as a malformed URI string, is swallowed and reported as
        /// false with uris set to null.
        /// </summary>
        internal bool TryGetUris(out List<Uri> uris)
        {
            uris = null;
            try
            {
                uris = GetUris();
                return true;
            }
            catch
            {
            }
            return false;
        }

        internal List<Uri> GetUris()
        {
            var uriNames = FindAll(name => name.Choice == GeneralName.Choices.Uri);
            // FindAll never returns null; when nothing matches, a new empty list comes back.
            if (uriNames == null || !uriNames.ListAny()) return new List<Uri>();
            return uriNames.ConvertAll(name => (Uri)name.Value);
        }

        public bool ContainsName
        {
            get { return Exists(name => name.Choice == GeneralName.Choices.DirectoryName); }
        }

        public Name GetName()
        {
            Name name;
            if (!TryGetName(out name)) throw new Exception(t.A(1625922789));
            return name;
        }

        public bool TryGetName(out Name name)
        {
            // Returns the first directory name; any later ones are ignored.
            var generalName = Find(n => n.Choice == GeneralName.Choices.DirectoryName);
            if (generalName == null)
            {
                name = null;
                return false;
            }
            name = (Name)generalName.Value;
            return true;
        }
    }
}
