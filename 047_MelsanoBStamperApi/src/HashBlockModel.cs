using System;
using Newtonsoft.Json;

namespace Melsano.BStamper.Api
{
    /// <summary>
    /// Blockchain record for a submitted hash, serialized with lowercase "sha2" and "sha3" names.
    /// </summary>
    public class HashBlockModel
    {
        /// <summary>
        /// SHA-2 Hash referring to the Blockchain Record
        /// </summary>
        [JsonProperty("sha2")]
        public BinaryValue SHA2 { get; set; }

        /// <summary>
        /// SHA-3 hash referring to the Blockchain Record
        /// </summary>
        [JsonProperty("sha3")]
        public BinaryValue SHA3 { get; set; }

        /// <summary>
        /// Date and time the Hash was submited to the Blockchain. Expressed as a combination of Date, Time or Zone UTC offset
        /// </summary>
        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// Date and time the Hash was confirmed by Blockchain. Expressed as a combination of Date, Time or Zone UTC offset
        /// </summary>
        public DateTimeOffset? DateConfirmed { get; set; }

        /// <summary>
        /// Transaction Id where the Hash was inserted into the blockchain
        /// </summary>
        public BinaryValue TxId { get; set; }

        /// <summary>
        /// Block Number where the Hash was inserted into the blockchain.
        /// </summary>
        public long? BlockNumber { get; set; }
    }
}
