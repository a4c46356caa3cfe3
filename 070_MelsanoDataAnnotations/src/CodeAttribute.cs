/*
 * Attribute carrying one string Code, set only through its constructor.
 */
using System;

namespace Melsano.DataAnnotations
{
    public class CodeAttribute : Attribute
    {
        public string Code { get; private set; }

        public CodeAttribute(string code)
        {
            Code = code;
        }
    }
}
