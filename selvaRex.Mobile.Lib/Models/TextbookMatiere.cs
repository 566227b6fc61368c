/*
 * Textbook entry whose Date is a DateTime. Date and Type stay settable after construction, while
 * the other fields are init-only.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Syncfusion.Maui.Scheduler;
using System.Text.Json.Serialization;

namespace selvaRex.Mobile.Lib.Models;

public record TextbookMatiere
{
    public Guid Id { get; init; }
    public Guid UId { get; init; }
    public int TypeCode { get; init; } = 0;
    public string? Subject { get; init; } = null;
    /// <summary>
    /// Holds DateTime.MinValue until assigned.
    /// </summary>
    public DateTime Date { get; set; }
    public bool Unread { get; init; } = false;
    public bool Done { get; init; } = false;
    public int AttachmentsCount { get; init; } = 0;
    /// <summary>
    /// Recomputed from AttachmentsCount on each read, with no stored flag.
    /// </summary>
    public bool HasAttachments => AttachmentsCount > 0;

    public TextbookType? Type { get; set; } = null;
}
