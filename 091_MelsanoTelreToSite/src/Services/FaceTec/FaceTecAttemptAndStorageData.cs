/*
 * Pairs a FaceTec attempt with storage data of a type implementing IFaceTecAttemptStorageData.
 */
using Melsano.TelreTo.Site.Classes.FaceTec.Storage;
using Melsano.TelreTo.Site.Entities;

namespace Melsano.TelreTo.Site.Services.FaceTec;

public record FaceTecAttemptAndStorageData<T>

    (FaceTecAttempt Attempt, T StorageData) where T : IFaceTecAttemptStorageData;
