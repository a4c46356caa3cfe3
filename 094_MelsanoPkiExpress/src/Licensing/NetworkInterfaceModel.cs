/*
 * Holds a network interface's physical address and type as stored in activations; equality over
 * both fields lets activation checks match interfaces with List.Contains.
 */
using Melsano.Pki;
using System;
using System.Net.NetworkInformation;

namespace Melsano.PkiExpress.Licensing
{
    /// <summary>
    /// Network interface of the machine, as included in an activation code.
    /// </summary>
    public class NetworkInterfaceModel
    {
        /// <summary>
        /// Used when decoding activations and by the JSON deserializer, which then set the
        /// properties.
        /// </summary>
        public NetworkInterfaceModel()
        {
        }

        public NetworkInterfaceModel(NetworkInterface networkInterface)
        {
            // The address text is hex digits without separators; an interface with no address
            // yields an empty string, which callers filter out.
            this.PhysicalAddress = networkInterface.GetPhysicalAddress()?.ToString();
            this.Type = networkInterface.NetworkInterfaceType;
        }

        /// <summary>
        /// Physical address of the network interface.
        /// </summary>
        public string PhysicalAddress { get; set; }

        /// <summary>
        /// Type of the network interface <see href="http://msdn.microsoft.com/en-us/library/windows/desktop/aa365847%28v=vs.85%29.aspx"/>.
        /// </summary>
        public NetworkInterfaceType Type { get; set; }


        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }
            var m = (NetworkInterfaceModel)obj;
            return this.PhysicalAddress == m.PhysicalAddress && this.Type == m.Type;
        }

        public override int GetHashCode()
        {
            // Builds the hash from the same two fields Equals compares, so equal models get equal
            // hashes.
            return $"{this.PhysicalAddress}#{this.Type}".GetHashCode();
        }
    }
}
