/*
 * Holds the data for a subscribe call. The constructor takes the user id, sub id, profile and
 * confidential code, and leaves Ok false and Message null until a caller records the result.
 */
namespace selvaRex.Mobile.Lib.Models;

public record SubscribeResponseArgs
{
    #region Properties

    public Guid UserId { get; set; }

    public Guid SubId { get; set; }

    public int Profile { get; set; }

    public string ConfidentialCode { get; set; }

    public bool Ok { get; set; }

    public string? Message { get; set; }

    #endregion

    #region Constructors

    public SubscribeResponseArgs(Guid userId, Guid subId, int profile, string confidentialCode)
    {
        UserId = userId;
        SubId = subId;
        Profile = profile;
        ConfidentialCode = confidentialCode;

        // Starting at false means an args object whose result was never set reads as unsuccessful.
        Ok = false;
        Message = null;
    }
    #endregion
}
