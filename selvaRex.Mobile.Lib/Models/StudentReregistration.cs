namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Réponse à la réinscription d'un élève.
/// </summary>
public record StudentReregistration
{
    /// <summary>
    /// Leaves StudentName, Niveaux, SelectedNiveau and Response null until an object initializer
    /// sets them.
    /// </summary>
    public StudentReregistration()
    {
    }

    /// <param name="student">Identifiant de l'élève.</param>
    /// <param name="studentName">Nom de l'élève.</param>
    /// <param name="niveaux">Liste des niveaux proposés pour la réinscription.</param>
    /// <param name="selectedNiveau">Niveau sélectionné par le parent pour la réinscription.</param>
    /// <param name="response">Identifiant de la réponse de réinscription.</param>
    /// <param name="responseDate">Date de la réponse de réinscription.</param>
    /// <param name="comment">Commentaire du parent pour une réinscription impossible.</param>
    public StudentReregistration(
        int student,
        string studentName,
        string niveaux,
        string selectedNiveau,
        string response,
        DateTime? responseDate = null,
        string? comment = null)
    {
        Student = student;
        StudentName = studentName;
        // The proposed levels are held as one string, and this constructor neither splits nor
        // checks that SelectedNiveau is among them.
        Niveaux = niveaux;
        SelectedNiveau = selectedNiveau;
        Response = response;
        // Stays null when no date is passed.
        ResponseDate = responseDate;
        Comment = comment;
    }

    /// <summary>
    /// Identifiant de l'élève.
    /// </summary>
    public int Student { get; init; }

    /// <summary>
    /// Nom de l'élève.
    /// </summary>
    public string StudentName { get; init; }

    /// <summary>
    /// Liste des niveaux proposés pour la réinscription.
    /// </summary>
    public string Niveaux { get; init; }

    /// <summary>
    /// Niveau sélectionné par le parent pour la réinscription.
    /// </summary>
    public string SelectedNiveau { get; init; }

    /// <summary>
    /// Identifiant de la réponse de réinscription.
    /// </summary>
    public string Response { get; init; }

    /// <summary>
    /// Date de la réponse de réinscription.
    /// </summary>
    public DateTime? ResponseDate { get; init; }

    /// <summary>
    /// Commentaire du parent pour une réinscription impossible.
    /// </summary>
    public string? Comment { get; init; }
}
