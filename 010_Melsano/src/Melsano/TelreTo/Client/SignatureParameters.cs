/*
 * Read-only client wrapper over a SignatureParametersModel, built only internally: the algorithm
 * is resolved through SignatureAlgorithm.GetInstanceByApiModel and the three byte arrays are the
 * model's own array references.
 */
using Melsano.TelreTo.Api;
using System;

namespace Melsano.TelreTo.Client
{
    public class SignatureParameters
    {

        public SignatureAlgorithm SignatureAlgorithm { get; }

        public Byte[] Data { get; }

        public Byte[] Hash { get; }

        public Byte[] DigestInfo { get; }

        internal SignatureParameters(SignatureParametersModel model)
        {
            SignatureAlgorithm = SignatureAlgorithm.GetInstanceByApiModel(model.SignatureAlgorithm);
            Data = model.Data;
            Hash = model.Hash;
            DigestInfo = model.DigestInfo;
        }
        
    }
}
