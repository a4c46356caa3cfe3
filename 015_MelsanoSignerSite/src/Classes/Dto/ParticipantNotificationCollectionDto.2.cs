using Melsano.Signer.Api;
using Melsano.Signer.Site.Entities;
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// Represent a collection of participants grouped by type FlowAction.
/// </summary>
/// <remarks>
/// Evaluates DocumentAsFlowActionCount and DocumentAsObserverCount to block the group with more than value on the limitByFlowActionType.
/// </remarks>
public class ParticipantNotificationCollectionDto
{

    /// <summary>
    /// Limit of notificationUser to be send for each type (flowAction and observer).
    /// </summary>
    private readonly int limitByFlowActionType;

    /// <summary>
    /// Each counter compares against only the previous document id, so items must arrive grouped by
    /// document; interleaved documents are counted more than once.
    /// </summary>
    private Guid? lastFlowActionDocumentId = null;
    private Guid? lastObserverDocumentId = null;
    private Guid? lastDocumentId = null;
    private Guid? lastSubscriptionId = null;
    public List<ParticipantNotificationDto> Collection { get; set; }

    public List<ParticipantNotificationDto> CollectionFlowActions
    {
        get
        {
            // Every type other than DocumentAsObserver counts as a flow action here.
            return Collection.FindAll(n => n.Type != ParticipantNotificationType.DocumentAsObserver);
        }
    }

    public List<ParticipantNotificationDto> CollectionObservers
    {
        get
        {
            return Collection.FindAll(c => c.Type == ParticipantNotificationType.DocumentAsObserver);
        }
    }

    /// <summary>
    /// Summarized documents counter
    /// </summary>
    public int CountDocuments
    {
        get;
        private set;
    }
    /// <summary>
    /// Summarized documents where participant has a flowAction
    /// </summary>
    public int CountDocumentsAsFlowAction
    {
        get;
        private set;
    }

    /// <summary>
    /// Summarized documents where participant is a observer
    /// </summary>
    public int CountDocumentAsObserver
    {
        get;
        private set;
    }

    public bool HasObserver
    {
        get
        {
            return CountDocumentAsObserver > 0;
        }
    }

    public bool HasFlowAction
    {
        get
        {
            return CountDocumentsAsFlowAction > 0;
        }

    }

    public bool HasMultipleSubscriptions
    {
        get;
        private set;
    }

    public ParticipantNotificationCollectionDto(int limitByFlowActionType)
    {
        Collection = new List<ParticipantNotificationDto>();
        this.limitByFlowActionType = limitByFlowActionType;
    }

    /// <summary>
    /// A document is counted on its first item; items are kept while the count of their kind stays
    /// within the limit, so after the limit all items of later documents are dropped but counting
    /// goes on.
    /// </summary>
    public void Add(ParticipantNotificationDto item)
    {
        if (item.Type == ParticipantNotificationType.DocumentAsObserver)
        { 
            if (lastObserverDocumentId != item.Doc.Id)
            {
                CountDocumentAsObserver++;
                lastObserverDocumentId = item.Doc.Id;
            }
            // Example: with a limit of 2, items for a third distinct observed document raise the
            // count to 3 and are not added.
            if (CountDocumentAsObserver <= limitByFlowActionType)
            {
                Collection.Add(item);
            }
        }
        else
        {
            if (lastFlowActionDocumentId != item.Doc.Id)
            {
                CountDocumentsAsFlowAction++;
                lastFlowActionDocumentId = item.Doc.Id;
            }

            if (CountDocumentsAsFlowAction <= limitByFlowActionType)
            {
                Collection.Add(item);
            }
        }

        // CountDocuments counts every distinct consecutive document, including those beyond the
        // limit, so it can exceed the number kept.
        if (lastDocumentId != item.Doc.Id)
        {
            CountDocuments++;
            lastDocumentId = item.Doc.Id;
        }
        // The first item only records the subscription; the flag is raised on a later item with a
        // different subscription and never cleared.
        if(lastSubscriptionId.HasValue && lastSubscriptionId != item.Doc.SubscriptionId)
        {
            HasMultipleSubscriptions = true;
        }
        lastSubscriptionId = item.Doc.SubscriptionId;
    }
}
