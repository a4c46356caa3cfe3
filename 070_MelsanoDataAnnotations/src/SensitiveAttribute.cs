/*
 * Marker attribute with no data, usable on any target by default.
 */
using System;

namespace Melsano.DataAnnotations
{
    public class SensitiveAttribute : Attribute {}
}
