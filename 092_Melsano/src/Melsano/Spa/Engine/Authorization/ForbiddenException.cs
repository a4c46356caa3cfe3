/*
 * Exception type that declares no members of its own and adds nothing to the base Exception.
 */
namespace Melsano.Spa.Engine.Authorization;

public class ForbiddenException : Exception;
