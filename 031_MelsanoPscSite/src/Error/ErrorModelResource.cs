/*
 * Declares an empty public class with no members or behavior.
 */
namespace Melsano.Psc.Site.Error;

public class ErrorModelResource {}
