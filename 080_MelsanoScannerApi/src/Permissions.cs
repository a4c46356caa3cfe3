/*
 * Permission names with explicit values 1 to 10; zero names no permission.
 */
namespace Melsano.Scanner.Api;

public enum Permissions
{
    Read = 1,
    Write = 2,
    ManageAgents = 3,
    HangfireAccess = 4,
    Lookup = 5,
    ViewChildRoles = 6,
    ContactWebhooks = 7,
    EditUsers = 8,
    CreateScanSessions = 9,
    AccessDocuments = 10
}
