namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// ConfidentialCode may be null, while Lang is declared non-nullable.
/// </summary>
public record SubscribeRequest(Guid UserId, Guid SubId, int Profile, string? ConfidentialCode, string Lang);
