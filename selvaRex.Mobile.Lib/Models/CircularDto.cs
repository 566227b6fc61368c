/*
 * Maps a Circular received for a subscription into a row of the Circulars SQLite table, either
 * keeping a supplied Id or generating a new one.
 */
using SQLite;
using System;

namespace selvaRex.Mobile.Lib.Models
{
    [Table("Circulars")]
    public record CircularDto
    {
        /// <summary>
        /// Left empty so sqlite-net can create instances when it reads rows.
        /// </summary>
        public CircularDto()
        {

        }

        /// <summary>
        /// Reuses the given id as the primary key; IsDownloaded starts false in both constructors.
        /// </summary>
        public CircularDto(Guid id, Guid subscriptionId,Circular m)
        {
            Id = id;
            Code = m.Code;
            SubscriptionId = subscriptionId;
            Date = m.Date;
            Title = m.Title;
            Description = m.Description;
            Type = m.Type;
            DownloadUrl = m.DownloadUrl;
            IsDownloaded = false;
            Unread = m.Unread;

        }

        public CircularDto(Guid subscriptionId, Circular m)
        {
            // A new Guid is made on each call, so two DTOs built from one Circular differ in Id
            // and, being records, compare unequal.
            Id = Guid.NewGuid();
            Code = m.Code;
            SubscriptionId = subscriptionId;
            Date = m.Date;
            Title = m.Title;
            Description = m.Description;
            Type = m.Type;
            DownloadUrl = m.DownloadUrl;
            IsDownloaded = false;
            Unread = m.Unread;

        }

        [PrimaryKey]
        public Guid Id { get; init; }

        public int Code { get; init; }

        public Guid SubscriptionId { get; init; }

        public DateTime Date { get; init; }

        [Indexed]
        public string Title { get; init; }

        public string Description { get; init; }

        public DocumentType Type { get; init; }

        public string DownloadUrl { get; init; }

        public bool IsDownloaded { get; init; }

        public bool Unread { get; init; }
    }
}
