using System.Text;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace selvaRex.Mobile.Lib.Models;

#region Series

/// <summary>
/// Object Payments contains Summaries, Periodes and Histories
/// </summary>
public record Payments(IEnumerable<PaymentSummary> Summaries, IEnumerable<PaymentPeriode> Periodes, IEnumerable<PaymentHistory> Histories)
{
    #region Methods
    /// <summary>
    /// There is no parameterless constructor, so JSON properties bind to the constructor parameters
    /// by name. Absent collections arrive as null.
    /// </summary>
    public static Payments Get(byte[] data) => JsonConvert.DeserializeObject<Payments>(Encoding.UTF8.GetString(data));
    #endregion
}

#endregion

#region Element

/// <summary>
/// Object Payment contains Summaries, Periodes and a Payment
/// </summary>
public record Payment(IEnumerable<PaymentSummary> Summaries, IEnumerable<PaymentPeriode> Periodes, PaymentHistory Item)
{
    #region Methods
    public static Payment Get(byte[] data) => JsonConvert.DeserializeObject<Payment>(Encoding.UTF8.GetString(data));
    #endregion
}
#endregion
