/*
 * Treats a batch state as final only when it is Aborted or Completed; every other state returns
 * false.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes;

public static class BioEnrollmentBatchStatesExtensions
{
    public static bool IsFinal(this BioEnrollmentBatchStates state) {
        return state is BioEnrollmentBatchStates.Aborted or BioEnrollmentBatchStates.Completed;
    }
}
