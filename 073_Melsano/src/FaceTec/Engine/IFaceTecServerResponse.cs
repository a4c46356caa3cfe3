/*
 * Common view of server replies for code that handles any response type: outcome flags, session
 * ids and state, server metadata and a success test. The generic form adds typed Data, and a
 * separate interface produces reduced copies.
 */
using Melsano.FaceTec.Client;
using System;

namespace Melsano.FaceTec.Engine
{
    public interface IFaceTecServerResponse
    {
        bool Success { get; }

        bool WasProcessed { get; }
        FaceTecAdditionalSessionData? AdditionalSessionData { get; }
        FaceTecServerInfo? ServerInfo { get; }

        bool? Error { get; }


        Guid? SessionId { get; set; }
        Guid? AttemptId { get; set; }
        string? SessionState { get; set; }

        bool HasSucceededCompletely();
    }

    public interface IFaceTecServerResponse<TData> : IFaceTecServerResponse
    {

        TData? Data { get; }
    }

    public interface ISupressableFaceTecServerResponse<T>
    {
        T Supress(FaceTecApiHeaders? clientHeaders = default);
    }
}
