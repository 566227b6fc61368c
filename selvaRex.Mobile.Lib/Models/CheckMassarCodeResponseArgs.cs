/*
 * Holds the same result fields as the email check, but keyed by a Massar string, with Result
 * starting at None and every optional field null.
 */
namespace selvaRex.Mobile.Lib.Models;

public record CheckMassarCodeResponseArgs
{
    #region Properties

    public string Massar { get; set; }

    public SubscriptionCheckResponseResult Result { get; set; }

    public string? ConfidentialCode { get; set; }

    public Guid? UserId { get; set; }

    public Guid? SubId { get; set; }

    public string? Message { get; set; }

    #endregion

    #region Constructors

    public CheckMassarCodeResponseArgs(string Massar)
    {
        // The parameter has the property's name, so the assignment needs this; without it the
        // parameter would be written to itself and Massar would stay null.
        this.Massar = Massar;

        Result = SubscriptionCheckResponseResult.None;

        ConfidentialCode = null;

        UserId = null;

        Message = null;
    }
    #endregion
}
