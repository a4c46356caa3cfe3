/*
 * One stored setting row; its key is the primary key, limited to 48 non-Unicode characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.CommonEntityFramework
{
    public class Setting
    {
        [Key, Required, NonUnicode, MaxLength(48)]
        public string Key { get; set; }

        public string Value { get; set; }
    }
}
