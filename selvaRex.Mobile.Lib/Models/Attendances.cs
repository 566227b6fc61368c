using System.Collections.Generic;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Class to define a list of absences.
/// </summary>
public class Attendances
{
    #region Public properties

    /// <summary>
    /// Gets the list of absences.
    /// </summary>
    public IEnumerable<Absence> Absences { get; init; }

    /// <summary>
    /// Gets the list of retardes.
    /// </summary>
    public IEnumerable<Retard> Retards { get; init; }

    #endregion Public properties
}
