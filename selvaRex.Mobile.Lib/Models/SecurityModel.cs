/*
 * Records for logging in by email or by MassarCode, each with a language, and for the reply of a
 * subscription check.
 */
namespace selvaRex.Mobile.Lib.Models;

public record ParentLogin(string Email, string Lang);
public record StudentLogin(string MassarCode, string Lang);
public record SubscriptionCheckResponse
{
    public Guid? UserId { get; set; }
    public Guid? SubId { get; init; }
    public int Profile { get; init; }
    public SubscriptionCheckResponseResult Result { get; init; }
    public string? ConfidentialCode { get; set; }
    public string? Message { get; set; }
}
