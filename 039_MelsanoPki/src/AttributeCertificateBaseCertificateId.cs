namespace Melsano.Pki
{
    using IssuerSerial = Org.BouncyCastle.Asn1.X509.IssuerSerial;

    /// <summary>
    /// Represents is the V2Form the issuer and serial number of the issuer?s public key certificate.
    /// </summary> 
    public class AttributeCertificateBaseCertificateId
    {
        private GeneralNames _Issuer;
        private System.Numerics.BigInteger _SerialNumber;

        /// <summary>
        /// Instances come only from GetInstance.
        /// </summary>
        private AttributeCertificateBaseCertificateId()
        {
        }

        /// <summary>
        /// Gets the issuer name of the V2Form
        /// </summary>
        public GeneralNames Issuer
        {
            get
            {
                return this._Issuer;
            }
            protected set
            {
                this._Issuer = value;
            }
        }

        /// <summary>
        /// Gets the certificate's serial number.
        /// </summary>
        public System.Numerics.BigInteger SerialNumber
        {
            get
            {
                return this._SerialNumber;
            }
            protected set
            {
                this._SerialNumber = value;
            }
        }

        /// <summary>
        /// issuerSerial must not be null. The serial is converted to System.Numerics.BigInteger so
        /// callers need no BouncyCastle types, and the issuer is wrapped as GeneralNames.
        /// </summary>
        internal static AttributeCertificateBaseCertificateId GetInstance(IssuerSerial issuerSerial)
        {
            return new AttributeCertificateBaseCertificateId
            {
                Issuer = GeneralNames.GetInstance(issuerSerial.Issuer),
                SerialNumber = issuerSerial.Serial.ToNetBigInteger()
            };
        }
    }
}
