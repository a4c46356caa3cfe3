/*
 * Lists the conversation types a message status can carry, read through ConversationOrigin.Type as
 * names.
 */
using System;

namespace Melsano.Commons.Whatsapp.Models
{
    /// <summary>
    /// Type of Conversation
    /// </summary>
    public enum ConversationType
    {
        Authentication,
        Marketing,
        Utility,
        Service,
        Referral_conversion,
    }
}
