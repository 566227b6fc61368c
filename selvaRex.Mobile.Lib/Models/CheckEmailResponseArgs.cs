/*
 * Carries the outcome of checking an email address. The constructor fixes the email and leaves
 * every other field empty, so callers fill in only what the check yields.
 */
namespace selvaRex.Mobile.Lib.Models;

public record CheckEmailResponseArgs
{
    #region Properties

    public string Email { get; set; }

    public SubscriptionCheckResponseResult Result { get; set; }

    public string? ConfidentialCode { get; set; }

    public Guid? UserId { get; set; }

    public Guid? SubId { get; set; }

    public string? Message { get; set; }

    #endregion
    #region Constructors

    public CheckEmailResponseArgs(string email)
    {
        Email = email;

        // Result stays None until a caller sets it; SubId is not assigned here but, as a nullable
        // Guid, still starts null.
        Result = SubscriptionCheckResponseResult.None;

        ConfidentialCode = null;

        UserId = null;

        Message = null;
    }
    #endregion
}
