using System;
using System.Net;

namespace Melsano.WebPKI.API
{
    public class LSubnet
    {
        private IPAddress subnet;

        public byte[] IpAddressBytes { get; private set; }
        public int Cidr { get; private set; }

        private LSubnet(string notation)
        {
            if (!notation.StartsWith("ip4", StringComparison.InvariantCultureIgnoreCase))
                throw new Exception("Malformed IP4 notation: " + notation);

            var parts = notation.Split(new char[] { ':', '/' });
            if (parts.Length != 3 || !IPAddress.TryParse(parts[1], out subnet))
                throw new Exception("Malformed IP4 notation: " + notation);

            // A non-numeric prefix throws from int.Parse, not with the malformed notation message.
            Cidr = int.Parse(parts[2]);
            if (Cidr < 0 || Cidr > 32)
                throw new Exception("Invalid CIDR: " + Cidr);

            IpAddressBytes = subnet.GetAddressBytes();
        }

        public static LSubnet Parse(string notation)
        {
            return new LSubnet(notation);
        }

        public bool Belongs(IPAddress ip)
        {
            return Belongs(ip.GetAddressBytes());
        }

        public bool Belongs(byte[] ipBytes)
        {
            // This is faster in this subroutine than calling GetAddressBytes every time.
            var subnetLen = Cidr / 8;
            var maskBits = Cidr % 8;

            // Cidr 20 gives two whole bytes to compare here and then 4 leading bits of the third
            // byte.
            for (int i = 0; i < subnetLen; i++)
            {
                if (IpAddressBytes[i] != ipBytes[i])
                    return false;
            }

            if (maskBits > 0)
            {
                byte b = 0xFF;
                // For maskBits 4, 0xFF shifted left by 4 is cut to a byte as 0xF0, keeping only
                // the top 4 bits.
                b <<= (8 - maskBits);

                if ((IpAddressBytes[subnetLen] & b) != (ipBytes[subnetLen] & b))
                    return false;
            }

            // With Cidr 0 nothing is compared, so every address belongs.
            return true;
        }
    }
}
