/*
 * Carries a message as a dictionary from string keys to strings.
 */
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes;

public class InternationalizedMessage
{
    public Dictionary<string, string> Message { get; set; }
}
