/*
 * An attribute holding one string code, set only through its constructor.
 */
using System;

namespace Grant.Id.Api.Attributes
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
