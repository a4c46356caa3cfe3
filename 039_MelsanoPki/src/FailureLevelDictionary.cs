/*
 * Maps each validation item type to a failure level. The default constructor seeds every defined
 * enum value with Error, and the copy constructor duplicates another dictionary's entries.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Pki
{
    internal class FailureLevelDictionary : Dictionary<ValidationItemTypes, ValidationFailureLevels>
    {
        public FailureLevelDictionary()
            : base()
        {
            foreach (ValidationItemTypes val in Enum.GetValues(typeof(ValidationItemTypes)))
            {
                this[val] = ValidationFailureLevels.Error;
            }
        }

        public FailureLevelDictionary(FailureLevelDictionary other)
            : base(other)
        { }
    }
}
