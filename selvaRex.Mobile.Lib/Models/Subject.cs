using Microsoft.Maui.Graphics;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// A class, not a record, so two instances are equal only when they are the same reference.
/// </summary>
public class Subject
{
    #region Propriétés

    public int Code { get; init; }

    public string Name { get; set; }

    public string Color { get; set; }

    /// <summary>
    /// Derived from Code with dark brightness, not from the Color string, and recomputed on every
    /// read.
    /// </summary>
    public Color BackgroundColor => Code.GetBackgroundColor(Extensions.Brightness.Dark);

    #endregion

    #region Méthodes

    public Subject() { }

    /// <summary>
    /// Permet de créer un objet Subject à partir d'une instance MatiereDto
    /// </summary>
    /// <param name="m"></param>
    public Subject(MatiereDto m)
    {
        Code = m.Code;

        Name = m.Name;

        Color = m.Color;
    }

    #endregion
}
