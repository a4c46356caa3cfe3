/*
 * Reads and writes sessions in the key-value storage, keyed by session code, with each value a
 * UTF-8 JSON capsule. Storing always writes the V1 model. Reading unwraps the capsule and
 * dispatches on its type tag, so supporting a new model version means adding a case to the switch.
 */
using Melsano.Signer.Integrations.Telrivik.Abstractions.DTOs;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Core.Json;
using Melsano.Signer.Integrations.Telrivik.LocalProxy.Infrastructure;
using System;
using System.Threading.Tasks;

namespace Melsano.Signer.Integrations.Telrivik.LocalProxy.Core
{
    public class SessionDataRepository
    {
        private readonly ITelrivikDataStorage storage;
        public SessionDataRepository(ITelrivikDataStorage storage)
        {
            this.storage = storage;
        }

        public async Task<TelrivikSessionData> GetSessionDataAsync(string code)
        {
            var capsuleBytes = await this.storage.GetAsync(code);
            // A missing key is raised as an error rather than returned as null, so callers get an
            // exception for an unknown code.
            if (capsuleBytes == null)
                throw new InvalidOperationException($"Session with code {code} not found in storage.");


            var (capsuleType, serializedSessionData) = JsonCapsule.Decapsulate(capsuleBytes);

            TelrivikSessionData sessionData;
            // Only the V1 tag is recognised; any other tag, including a null one, falls to the
            // default branch and throws.
            switch (capsuleType)
            {
                case SessionJsonModelV1.DataType:
                    sessionData = SessionJsonModelV1.Deserialize(serializedSessionData).ToSessionData();
                    break;

                default:
                    throw new InvalidOperationException($"Unsupported session data type {capsuleType}");
            }
            return sessionData;

        }

        public Task StoreSessionDataAsync(TelrivikSessionData session)
        {
            if (String.IsNullOrEmpty(session?.Code)) throw new ArgumentException("Session code must be provided.");

            var capsule = JsonCapsule.Encapsulate(SessionJsonModelV1.FromSessionData(session));


            return this.storage.StoreAsync(session.Code, capsule);
        }
    }
}
