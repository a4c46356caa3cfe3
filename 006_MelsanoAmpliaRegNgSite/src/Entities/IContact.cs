/*
 * Declares settable main and alternative e-mail addresses and phone numbers as strings.
 */
namespace Melsano.AmpliaRegNg.Site.Entities;

public interface IContact
{
    string EmailAddress { get; set; }
    string AlternativeEmailAddress { get; set; }
    string Phone { get; set; }
    string AlternativePhone { get; set; }
}
