/*
 * Kinds of entity that an EventModel can refer to, numbered from 1, each paired with a
 * three-letter code through the Code attribute.
 */
using Melsano.DataAnnotations;

namespace Melsano.Audit.Api
{
    public enum EntityTypes
    {
        [Code("SUB")]
        Subscription = 1,
        [Code("USR")]
        User = 2,
        [Code("APP")]
        Application = 3,
        [Code("INV")]
        Invite = 4,
        [Code("IVT")]
        Inventory = 5,
        [Code("DVC")]
        Device = 6,
        [Code("ORG")]
        Organization = 7,
        [Code("WRK")]
        Workstation = 8,
        [Code("SCN")]
        Scan = 9,
        [Code("SDV")]
        ScannedDevice = 10,
    }
}
