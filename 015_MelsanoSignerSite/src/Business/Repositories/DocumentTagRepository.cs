/*
 * Converts document tags between request data and stored entities: it loads the tags of many
 * documents grouped by document, builds new tag entities from incoming data, and applies a
 * document update's added, edited and deleted tags. UpdateDocument indexes the document's existing
 * tags by id before adding any, so edits and deletions match only tags that were already present.
 * Labels pass through normalizeLabel on both creation and comparison.
 */
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories
{
  public class DocumentTagRepository
  {
    private readonly AppDbContext dbContext;

    public DocumentTagRepository(AppDbContext dbContext)
    {
      this.dbContext = dbContext;
    }

    /// <summary>
    /// Documents with no tags get no key in the result, so callers should use TryGetValue rather
    /// than the indexer, which throws on a missing key.
    /// </summary>
    public async Task<Dictionary<Guid, List<DocumentTag>>> SelectByDocumentIdsAsync(List<Guid> ids)
    {
      var tags = await dbContext.DocumentTags.Where(dt => ids.Contains(dt.DocumentId)).ToListAsync();
      var dictionary = new Dictionary<Guid, List<DocumentTag>>();
      var groupedTags = tags.GroupBy(t => t.DocumentId);
      foreach (var group in groupedTags)
      {
        dictionary.Add(group.Key, group.ToList());
      }

      return dictionary;
    }

    /// <summary>
    /// Maps null and empty labels to null, so both forms store and compare the same.
    /// </summary>
    private string? normalizeLabel(string label)
    {
      if (string.IsNullOrEmpty(label))
      {
        return null;
      }

      return label;
    }

    private DocumentTag create(DocumentTagData t)
    {
      return new DocumentTag()
      {
        Id = Guid.NewGuid(),
        Label = normalizeLabel(t.Label),
        Value = t.Value
      };
    }
    
    /// <summary>
    /// Returns null, not an empty list, when the input is null or empty.
    /// </summary>
    public List<DocumentTag> Create(List<DocumentTagData> tags)
    {
      if(tags == null || !tags.Any())
      {
        return null;
      }

      return tags.ConvertAll(t => create(t));
    }

    public (List<DocumentTag> Added, List<EditedDocumentTagJson> Edited, List<DocumentTag> Deleted) UpdateDocument(Document document, UpdateDocumentInformationsRequest request)
    {
      // Built before the additions below, so ids of tags added in this same call are not found by
      // the edit or delete loops.
      var tags = document.DocumentTags.ToSafeDictionary(t => t.Id);
      var added = new List<DocumentTag>();
      foreach (var requestAddedTag in request.AddedTags)
      {
        var tag = create(requestAddedTag);
        dbContext.DocumentTags.Add(tag);
        document.DocumentTags.Add(tag);
        added.Add(tag);
      }

      var edited = new List<EditedDocumentTagJson>();
      foreach (var requestEditedTag in request.EditedTags)
      {
        if(!tags.TryGetValue(requestEditedTag.Id, out var tag))
          continue;

        var normalizedLabel = normalizeLabel(requestEditedTag.Label);
        // An edit entry is recorded only on a real change: an empty incoming label against a
        // stored null label, with the same value, records nothing.
        if (normalizedLabel != tag.Label || tag.Value != requestEditedTag.Value)
        {
          edited.Add(new EditedDocumentTagJson()
          {
            Id = tag.Id,
            Previous = new DocumentTagDataJson()
            {
              Label = tag.Label,
              Value = tag.Value
            },
            Current = new DocumentTagDataJson()
            {
              Label = normalizedLabel,
              Value = requestEditedTag.Value
            }
          });
        }
        
        tag.Label = normalizedLabel;
        tag.Value = requestEditedTag.Value;
      }

      var deleted = new List<DocumentTag>();
      // Unknown ids are skipped without error.
      foreach (var requestDeletedTag in request.DeletedTagIds)
      {
        if (!tags.TryGetValue(requestDeletedTag, out var tag))
          continue;

        document.DocumentTags.Remove(tag);
        deleted.Add(tag);
      }

      return (added, edited, deleted);
    }
  }
}
