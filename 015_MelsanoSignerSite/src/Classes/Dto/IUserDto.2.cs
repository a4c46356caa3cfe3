/*
 * Read-only user view exposing an id, a name, a phone and an email address, plus both a single
 * Identifier string and a sequence of Identifier entities.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Classes.Dto
{
    public interface IUserDto
    {
        Guid Id { get; }

        string Name { get; }

        string Identifier { get; }

        IEnumerable<Identifier> Identifiers { get; }

        string Phone { get; }

        string EmailAddress { get; }
    }
}
