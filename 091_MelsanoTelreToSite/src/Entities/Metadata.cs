/*
 * Stores name/value metadata rows attached to a document, a provisional document key or a
 * transaction. The abstract Metadata holds the shared Id, Name and Value, which are required and
 * length-capped. Each subclass adds its owner's foreign key and navigation, plus two Create
 * factories. One factory takes name and value and assigns a new Id from Util.NewId. The other
 * takes a KeyValuePair and forwards to the first.
 */
using Melsano.TelreTo.Site.Classes;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Site.Entities
{
    public abstract class Metadata
    {
        /// <summary>
        /// The MaxLength attributes below use these constants, so changing one changes both the
        /// declared column limit and the public value.
        /// </summary>
        public const int NameMaxLength = 50;
        public const int ValueMaxLength = 500;

        [Key]
        public Guid Id { get; set; }

        [Required]
        [MaxLength(NameMaxLength)]
        public string Name { get; set; }

        [Required]
        [MaxLength(ValueMaxLength)]
        public string Value { get; set; }
    }

    public class DocumentMetadata : Metadata
    {
        public Guid DocumentId { get; set; }
        public Document Document { get; set; }

        /// <summary>
        /// Only the attributes declare the length limits; no length check is made here. Each call
        /// gives the row a fresh Id.
        /// </summary>
        public static DocumentMetadata Create(Guid documentId, string name, string value)
        {
            return new()
            {
                Id = Util.NewId(),
                DocumentId = documentId,
                Name = name,
                Value = value,
            };
        }

        /// <summary>
        /// Maps a dictionary entry to a row, with Key as Name and Value as Value, so each pair of a
        /// dictionary can become one row.
        /// </summary>
        public static DocumentMetadata Create(Guid documentId, KeyValuePair<string, string> item)
        {
            return Create(documentId, item.Key, item.Value);
        }
    }

    public class DocumentKeyProvisionalMetadata : Metadata
    {
        public Guid DocumentKeyId { get; set; }
        public DocumentKey DocumentKey { get; set; }

        public static DocumentKeyProvisionalMetadata Create(Guid documentKeyId, string name, string value)
        {
            return new()
            {
                Id = Util.NewId(),
                DocumentKeyId = documentKeyId,
                Name = name,
                Value = value,
            };
        }

        /// <summary>
        /// Same key-to-Name and value-to-Value mapping, for a document key owner.
        /// </summary>
        public static DocumentKeyProvisionalMetadata Create(Guid documentKeyId, KeyValuePair<string, string> item)
        {
            return Create(documentKeyId, item.Key, item.Value);
        }
    }

    public class TransactionMetadata : Metadata
    {
        public Guid TransactionId { get; set; }
        public Transaction Transaction { get; set; }
        public static TransactionMetadata Create(Guid transactionId, string name, string value)
        {
            return new()
            {
                Id = Util.NewId(),
                TransactionId = transactionId,
                Name = name,
                Value = value
            };
        }

        /// <summary>
        /// Same mapping, for a transaction owner.
        /// </summary>
        public static TransactionMetadata Create(Guid transactionId, KeyValuePair<string, string> item)
        {
            return Create(transactionId, item.Key, item.Value);
        }
    }
}
