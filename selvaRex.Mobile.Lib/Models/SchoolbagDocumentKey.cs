/*
 * Identifies a schoolbag document by subscription, document and student ids, with a changeable
 * name.
 */
namespace selvaRex.Mobile.Lib.Models;

public record SchoolbagDocumentKey
{
    public Guid SubscriptionId { get; init; }

    public Guid Id { get; init; }

    public Guid StudentId { get; init; }

    public string? Name { get; set; }
}
