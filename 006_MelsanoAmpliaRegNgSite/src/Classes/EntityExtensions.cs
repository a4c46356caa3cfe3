/*
 * Copies incoming API request data onto entity interfaces and the subscription entity.
 * FillSubscription composes the others: it sets the subscription's own fields, applies FillAddress
 * and FillContact to the subscription, and applies FillPerson to its responsible person.
 * FillPerson in turn calls FillContact. Every field a method touches is overwritten, including
 * with null values from the request.
 */
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Contact;
using Melsano.AmpliaRegNg.Api.People;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Site.Entities;

namespace Melsano.AmpliaRegNg.Site.Classes;

public static class EntityExtensions
{
    public static void FillAddress(this IAddress address, AddressRequest request)
    {
        address.Country = request.Country;
        address.ZipCode = request.ZipCode;
        address.Street = request.Street;
        address.AddressNumber = request.Number;
        address.District = request.District;
        address.AddressComplement = request.Complement;
        address.City = request.City;
        address.StateCode = request.StateCode;
    }

    public static void FillContact(this IContact address, ContactData request)
    {
        address.EmailAddress = request.EmailAddress;
        address.AlternativeEmailAddress = request.AlternativeEmailAddress;
        // Phones are stored in E.164 form through NormalizePhone. An empty phone becomes null, and
        // a number that cannot be parsed throws.
        address.Phone = request.Phone.NormalizePhone();
        address.AlternativePhone = request.AlternativePhone.NormalizePhone();
    }

    public static void FillPerson(this IPerson person, PersonRequest request)
    {
        person.BirthDate = request.BirthDate;
        person.FillContact(request.Contact);
    }

    public static void FillSubscription(this Subscription sub, SubscriptionRequest request)
    {
        sub.Name = request.Name;
        sub.CorporateName = request.CorporateName;
        sub.DispatchDate = request.DispatchDate;
        sub.FillAddress(request.Address);
        sub.FillContact(request.Contact);
        // Responsible must already exist on the subscription. Identifier and name are copied
        // separately because FillPerson sets only the birth date and contact.
        sub.Responsible.FillPerson(request.Responsible);
        sub.Responsible.Identifier = request.Responsible.Identifier;
        sub.Responsible.Name = request.Responsible.Name;
    }
}
