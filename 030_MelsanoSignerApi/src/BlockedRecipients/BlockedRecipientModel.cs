/*
 * Carries one blocked-recipient entry as plain settable properties with no logic. It holds when
 * the block was recorded, an integer id, the IP string and the recipient string.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.BlockedRecipients;

public class BlockedRecipientModel
{
    /// <summary>
    /// DateTimeOffset keeps the offset the value was written with, so two entries can compare equal
    /// in time while showing different clock readings.
    /// </summary>
    public DateTimeOffset Date { get; set; }
    public int Id { get; set; }
    public string Ip { get; set; }
    public string Recipient { get; set; }
}
