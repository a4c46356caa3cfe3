/*
 * Collects notification items for one recipient. Collection keeps at most a limited number of
 * documents per category, but every document seen is still counted. Flow-action items and observer
 * items are counted and limited separately. AllFlowActions keeps every flow-action item regardless
 * of the limit.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

public class ParticipantNotificationCollectionDto
{
    private readonly int limitByFlowActionType;
    /// <summary>
    /// These last-seen ids expect items grouped by document: an item for a document seen earlier,
    /// but not just before, is counted again.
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
            // FindAll builds a new list on each read, so changes to the result don't reach
            // Collection.
            return Collection.FindAll(n => n.Type != ParticipantNotificationType.Observer);
        }
    }
    public List<ParticipantNotificationDto> CollectionObservers
    {
        get
        {
            return Collection.FindAll(c => c.Type == ParticipantNotificationType.Observer);
        }
    }
    public int CountDocuments { get; private set; }
    public int CountDocumentsAsFlowAction { get; private set; }
    public int CountDocumentAsObserver { get; private set; }
    public bool HasObserver => CountDocumentAsObserver > 0;
    public bool HasFlowAction => CountDocumentsAsFlowAction > 0;
    public bool HasMultipleSubscriptions { get; private set; }
    public List<ParticipantNotificationDto> AllFlowActions { get; } = new List<ParticipantNotificationDto>();

    public ParticipantNotificationCollectionDto(int limitByFlowActionType)
    {
        Collection = new List<ParticipantNotificationDto>();
        this.limitByFlowActionType = limitByFlowActionType;
    }

    public void Add(ParticipantNotificationDto item)
    {
        if (item.Type != ParticipantNotificationType.Observer)
        {
            if (lastFlowActionDocumentId != item.Doc.Id)
            {
                CountDocumentsAsFlowAction++;
                lastFlowActionDocumentId = item.Doc.Id;
            }

            AllFlowActions.Add(item);

            // With a limit of 2 and flow-action items for documents A, A, B, C, the count goes 1,
            // 1, 2, 3. Both A items and B are kept, and C is left out while still being counted.
            if (CountDocumentsAsFlowAction <= limitByFlowActionType)
            {
                Collection.Add(item);
            }
        }
        else
        {
            if (lastObserverDocumentId != item.Doc.Id)
            {
                //temos que contar a quantidade de documentos que existem além do limite definido.
                CountDocumentAsObserver++;

                lastObserverDocumentId = item.Doc.Id;
            }
            if(CountDocumentAsObserver <= limitByFlowActionType)
            {
                Collection.Add(item);
            }
        }

        if (lastDocumentId != item.Doc.Id)
        {
            CountDocuments++;
            lastDocumentId = item.Doc.Id;
        }

        // The first item only records its subscription. The flag turns true at the first change
        // and is never reset.
        if (lastSubscriptionId is not null && lastSubscriptionId != item.Doc.SubscriptionId)
        {
            HasMultipleSubscriptions = true;
        }
        lastSubscriptionId = item.Doc.SubscriptionId;
    }

}
