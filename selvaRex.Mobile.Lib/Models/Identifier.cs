namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Represents an identifier for an object.
/// </summary>
/// <typeparam name="T">The type of the identifier.</typeparam>
public record Identifier<T>
{
    /// <summary>
    /// Gets the identifier.
    /// </summary>
    public T Id { get; init; }
}

/// <summary>
/// Represents the identifier for a subscription student.
/// </summary>
public record SubscriptionStudentIdentifier
{
    /// <summary>
    /// Gets the ID of the subscription.
    /// </summary>
    public Guid SubscriptionId { get; init; }

    /// <summary>
    /// Gets the ID of the student.
    /// </summary>
    public Guid StudentId { get; init; }
}
