/*
 * Extends contact data with an id, a birth date, and a read-only name and identifier.
 */
using Melsano.Commons.EmailSender;
using PhoneNumbers;

namespace Melsano.AmpliaRegNg.Site.Entities;

public interface IPerson : IContact
{
    Guid Id { get; set; }
    string Name { get; }
    string Identifier { get; }
    DateTime BirthDate { get; set; }
}
