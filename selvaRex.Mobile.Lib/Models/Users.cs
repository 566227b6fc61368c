using selvaRex.Mobile.Lib.Resources;
using Humanizer;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Classe représentant un professeur.
/// </summary>
/// <param name="Id">L'identifiant du professeur.</param>
/// <param name="FirstName">Le prénom du professeur.</param>
/// <param name="LastName">Le nom de famille du professeur.</param>
/// <param name="ArabicFirstName">Le prénom arabe du professeur.</param>
/// <param name="ArabicLastName">Le nom de famille arabe du professeur.</param>
/// <param name="Photo">La photo du professeur sous forme de tableau d'octets.</param>
/// <param name="ExtraData">Les données supplémentaires associées au professeur.</param>
/// <param name="Matieres">Les matières enseignées par le professeur.</param>
public record class Teacher(Guid Id, string? FirstName, string? LastName, string? ArabicFirstName, string? ArabicLastName, byte[]? Photo, IEnumerable<ExtraData>? ExtraData, IEnumerable<Matiere>? Matieres) : Person(Id, FirstName, LastName, ArabicFirstName, ArabicLastName, Photo, ExtraData)
{
    /// <summary>
    /// Obtient ou initialise la liste des matières enseignées par le professeur.
    /// </summary>
    public IEnumerable<Matiere>? Matieres { get; init; } = Matieres;

    /// <summary>
    /// Obtient la liste des noms de matières enseignées par le professeur, séparés par des virgules.
    /// </summary>
    public string MatieresList => string.Join(", ", Matieres?.Select(m => m.Label) ?? Enumerable.Empty<string>());

    /// <summary>
    /// Obtient le premier nom de matière enseignée par le professeur, ou null si aucune matière n'est enseignée.
    /// </summary>
    public string? Matiere => Matieres?.Select(x => x.Label).FirstOrDefault();

    /// <summary>
    /// Obtient la source de l'image du professeur, ou null si l'affichage des photos est désactivé.
    /// </summary>
    public override ImageSource? Picture => (bool)ClientSettings.GetValue(ClientSettings.ShowPhotoTeacher, true) ? base.Picture : null;
}

/// <summary>
/// Classe représentant un élément coché.
/// </summary>
public record class CheckedItem
{
    /// <summary>
    /// Initialise un nouvel élément coché.
    /// </summary>
    /// <param name="id">L'identifiant de l'élément.</param>
    /// <param name="label">Le libellé de l'élément.</param>
    public CheckedItem(string id, Language label)
    {
        // Id and Label are init-only, so once the object is built they can change only through a
        // with-expression. Checked is the only settable member and always starts false. Record
        // equality and GetHashCode include Checked, so toggling it changes both. An item toggled
        // while it sits in a HashSet or serves as a dictionary key can no longer be found there.
        // Two items with the same Id and Label stop comparing equal once only one of them is
        // checked.
        Id = id;
        Label = label;
    }

    /// <summary>
    /// Obtient ou définit une valeur indiquant si l'élément est coché.
    /// </summary>
    public bool Checked { get; set; } = false;

    /// <summary>
    /// Obtient l'identifiant de l'élément.
    /// </summary>
    public string Id { get; init; }

    /// <summary>
    /// Obtient le libellé de l'élément.
    /// </summary>
    public Language Label { get; init; }
}

/// <summary>
/// Classe représentant un utilisateur étudiant avec un index.
/// </summary>
/// <param name="Student">L'utilisateur étudiant.</param>
/// <param name="Index">L'index de l'utilisateur étudiant.</param>
public record class StudentUserWI(StudentUser Student, int Index);

/// <summary>
/// Classe représentant un utilisateur étudiant.
/// </summary>
/// <param name="Id">L'identifiant de l'utilisateur étudiant.</param>
/// <param name="FirstName">Le prénom de l'utilisateur étudiant.</param>
/// <param name="LastName">Le nom de famille de l'utilisateur étudiant.</param>
/// <param name="ArabicFirstName">Le prénom arabe de l'utilisateur étudiant.</param>
/// <param name="ArabicLastName">Le nom de famille arabe de l'utilisateur étudiant.</param>
/// <param name="BirthDate">La date de naissance de l'utilisateur étudiant.</param>
/// <param name="Photo">La photo de l'utilisateur étudiant sous forme de tableau d'octets.</param>
/// <param name="ExtraData">Les données supplémentaires associées à l'utilisateur étudiant.</param>
/// <param name="Matricule">Le matricule de l'utilisateur étudiant.</param>
/// <param name="MassarCode">Le code Massar de l'utilisateur étudiant.</param>
/// <param name="Classe">La classe de l'utilisateur étudiant.</param>
/// <param name="Niveau">Le niveau de l'utilisateur étudiant.</param>
/// <param name="Teachers">Les professeurs de l'utilisateur étudiant.</param>
/// <param name="Features">Les fonctionnalités associées à l'utilisateur étudiant.</param>
public record class StudentUser(Guid Id, string? FirstName, string? LastName, string? ArabicFirstName, string? ArabicLastName, DateTime? BirthDate, byte[]? Photo, IEnumerable<ExtraData>? ExtraData, long Matricule, string? MassarCode, string? Classe, Niveau? Niveau, IEnumerable<Teacher>? Teachers, IEnumerable<Feature>? Features) : Person(Id, FirstName, LastName, ArabicFirstName, ArabicLastName, Photo, ExtraData)
{
    /// <summary>
    /// Because this is an expression-bodied property, every read builds a new StudentUser, so two
    /// reads are never the same reference. Compare against it with == or Equals, which use record
    /// value equality, and not with ReferenceEquals. Any change made through a with-expression on
    /// one copy leaves later reads untouched. The name fields are empty strings rather than null,
    /// so code that formats them gets text without a null check. BirthDate, Niveau, Teachers and
    /// Features are null. Teachers being null makes TeachersCount fall back to a count of zero
    /// instead of throwing.
    /// </summary>
    public static StudentUser Empty => new StudentUser(Guid.Empty, string.Empty, string.Empty, string.Empty, string.Empty, null, null, null, 0, string.Empty, string.Empty, null, null, null);

    /// <summary>
    /// Obtient ou initialise la date de naissance de l'utilisateur étudiant.
    /// </summary>
    public DateTime? BirthDate { get; init; } = BirthDate;

    /// <summary>
    /// Obtient ou initialise le matricule de l'utilisateur étudiant.
    /// </summary>
    public long Matricule { get; init; } = Matricule;

    /// <summary>
    /// Obtient ou initialise le code Massar de l'utilisateur étudiant.
    /// </summary>
    public string? MassarCode { get; init; } = MassarCode;

    /// <summary>
    /// Obtient ou initialise la classe de l'utilisateur étudiant.
    /// </summary>
    public string? Classe { get; init; } = Classe;

    /// <summary>
    /// Obtient ou initialise le niveau de l'utilisateur étudiant.
    /// </summary>
    public Niveau? Niveau { get; init; } = Niveau;

    /// <summary>
    /// Obtient ou initialise les professeurs de l'utilisateur étudiant.
    /// </summary>
    public IEnumerable<Teacher>? Teachers { get; init; } = Teachers;

    /// <summary>
    /// Obtient ou initialise les fonctionnalités associées à l'utilisateur étudiant.
    /// </summary>
    public IEnumerable<Feature>? Features { get; init; } = Features;

    /// <summary>
    /// Obtient le nombre de professeurs de l'utilisateur étudiant sous forme de texte.
    /// </summary>
    public string TeachersCount => AppResources.Teacher.ToQuantity(Teachers?.Count() ?? 0);

    /// <summary>
    /// Obtient la source de l'image de l'utilisateur étudiant, ou null si l'affichage des photos est désactivé.
    /// </summary>
    public override ImageSource? Picture => (bool)ClientSettings.GetValue(ClientSettings.ShowPhotoStudent, true) ? base.Picture : null;
}

/// <summary>
/// Classe représentant un utilisateur parent.
/// </summary>
/// <param name="Id">L'identifiant de l'utilisateur parent.</param>
/// <param name="FirstName">Le prénom de l'utilisateur parent.</param>
/// <param name="LastName">Le nom de famille de l'utilisateur parent.</param>
/// <param name="ArabicFirstName">Le prénom arabe de l'utilisateur parent.</param>
/// <param name="ArabicLastName">Le nom de famille arabe de l'utilisateur parent.</param>
/// <param name="Photo">La photo de l'utilisateur parent sous forme de tableau d'octets.</param>
/// <param name="ExtraData">Les données supplémentaires associées à l'utilisateur parent.</param>
/// <param name="Children">Les enfants de l'utilisateur parent.</param>
/// <param name="Features">Les fonctionnalités associées à l'utilisateur parent.</param>
public record class ParentUser(Guid Id, string? FirstName, string? LastName, string? ArabicFirstName, string? ArabicLastName, byte[]? Photo, IEnumerable<ExtraData>? ExtraData, IEnumerable<StudentUser>? Children, IEnumerable<Feature>? Features) : Person(Id, FirstName, LastName, ArabicFirstName, ArabicLastName, Photo, ExtraData)
{
    /// <summary>
    /// Obtient ou initialise les enfants de l'utilisateur parent.
    /// </summary>
    public IEnumerable<StudentUser>? Children { get; init; } = Children;

    /// <summary>
    /// Obtient ou initialise les fonctionnalités associées à l'utilisateur parent.
    /// </summary>
    public IEnumerable<Feature>? Features { get; init; } = Features;
}
