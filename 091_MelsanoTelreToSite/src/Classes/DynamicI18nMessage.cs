using System.Collections.Generic;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// I18N message to be printed among stablished languages (en_US, pt_BR).
    /// Dynamic I18N messages come in a single object leaving to the templating library the task
    /// of specifying which locale to use.
    /// </summary>
    public class DynamicI18nMessage
    {
        /// <summary>
        /// Represents a message dictionary where locales (e.g. en_US, pt_BR) are 
        /// the dictionary keys and their values are values based on them.
        /// </summary>
        public Dictionary<string, string> Message { get; set; }        
    }
}
