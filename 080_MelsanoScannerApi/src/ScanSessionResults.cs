/*
 * Session outcomes numbered from 1: success or user cancellation.
 */
namespace Melsano.Scanner.Api;

public enum ScanSessionResults
{
    Success = 1,
    UserCancelled = 2
}
