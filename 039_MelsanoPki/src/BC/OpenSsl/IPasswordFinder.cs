/*
 * Callback contract that hands over a password as a char array.
 */
namespace BC.OpenSsl {

internal interface IPasswordFinder {
    char[] GetPassword();
}
}
