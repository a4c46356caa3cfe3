/*
 * Whether session history was retrieved; every other value names why not, such as a timeout, a
 * pending request, prior success or an ID scan.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10SessionHistoryRetrievalStatus
    {
        RETRIEVED = 1,
        NOT_RETRIEVED_BECAUSE_ALLOTTED_TIME_EXCEEDED = 2,
        NOT_RETRIEVED_BECAUSE_REQUEST_STILL_PENDING = 3,
        NOT_RETRIEVED_BECAUSE_SESSION_ALREADY_SUCCEEDED = 4,
        NOT_RETRIEVED_BECAUSE_ID_SCAN = 5,
        NOT_RETRIEVED_BECAUSE_DATA_REQUESTED_BEFORE_SCAN = 6
    }
}
