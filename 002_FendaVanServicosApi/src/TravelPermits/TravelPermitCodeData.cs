/*
 * Permit content in the reduced form TravelPermitCodeEncoding writes and reads: id, expiration
 * date, the people as code-data objects, a signing key number and signature bytes.
 */
using System;

namespace FendaVan.Servicos.Api.TravelPermits
{
    /// <summary>
    /// Represents a decoded travel permit code.
    /// </summary>
    public class TravelPermitCodeData
    {
        public Guid Id { get; set; }
        public DateTime ExpirationDate { get; set; }

        public CustodianCodeData CustodianA{ get; set; }
        public CustodianCodeData CustodianB { get; set; }

        public MinorCodeData Minor { get; set; }

        public PersonCodeData Escort { get; set; }

        public int SigningKey { get; set; }

        public byte[] Signature { get; set; }

        public TravelPermitCodeData() { }

        /// <summary>
        /// Copies from TravelPermitData, turning each missing person into null; Date and Locality
        /// are not carried, SigningKey stays 0 and Signature null. Encode later rejects a null
        /// CustodianA, Minor or Escort but accepts a null CustodianB.
        /// </summary>
        public TravelPermitCodeData(Guid id, TravelPermitData permitData)
        {
            Id = id;
            ExpirationDate = permitData.ExpirationDate;
            CustodianA = permitData.CustodianA != null ? new CustodianCodeData(permitData.CustodianA) : null;
            CustodianB = permitData.CustodianB != null ? new CustodianCodeData(permitData.CustodianB) : null;
            Minor = permitData.Minor != null ? new MinorCodeData(permitData.Minor) : null;
            Escort = permitData.Escort != null ? new PersonCodeData(permitData.Escort) : null;
        }

        public TravelPermitCodeData(Guid id, TravelPermitData permitData, int signingKey, byte[] signature) : this(id, permitData)
        {
            SigningKey = signingKey;
            Signature = signature;
        }
    }
}
