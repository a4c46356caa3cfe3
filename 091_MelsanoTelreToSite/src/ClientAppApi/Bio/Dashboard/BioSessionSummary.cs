/*
 * Common summary of a bio session: ids, subject identifier, interaction method, type, lifecycle
 * dates and a success flag. Status is computed from these and has no setter, so it always agrees
 * with them.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioSessionSummary
    {
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public string SubjectIdentifier { get; set; }
        public BioSessionInteractionMethods InteractionMethod { get; set; }
        public BioSessionTypes SessionType { get; set; }
        public DateTimeOffset DateCreated { get; set; }
        public DateTimeOffset? DateStarted { get; set; }
        public DateTimeOffset? DateEnded { get; set; }
        public DateTimeOffset? DateExpired { get; set; }
        public bool Success { get; set; }

        /// <summary>
        /// Checks in a fixed order: Success wins, then DateEnded gives Failed, then DateExpired
        /// gives Expired, then DateStarted decides Started or Pending. For example, Success false
        /// with both DateEnded and DateExpired set yields Failed, and Success true yields Success
        /// whatever the dates.
        /// </summary>
        public BioSessionStatus Status
        {
            get
            {
                if (Success)
                {
                    return BioSessionStatus.Success;
                }
                else
                {
                    if (DateEnded != null)
                    {
                        return BioSessionStatus.Failed;
                    }
                    else if (DateExpired != null)
                    {
                        return BioSessionStatus.Expired;
                    }
                    else
                    {
                        return DateStarted != null ? BioSessionStatus.Started : BioSessionStatus.Pending;
                    }
                }
            }
        }
    }
}
