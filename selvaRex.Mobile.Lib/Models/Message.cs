namespace selvaRex.Mobile.Lib.Models;

/// <summary>
/// Informations sur une pièce jointe d'un message.
/// </summary>
public record MessageAttachmentInfo
{
    /// <summary>
    /// Leaves Name, ContentType and Path null despite their non-nullable types, so callers must set
    /// them with an object initializer; Icon reads ContentType on every access.
    /// </summary>
    public MessageAttachmentInfo()
    {
    }
    
    /// <summary>
    /// The local path comes from the caller, not from the DTO, so the record can point at a copy
    /// saved on the device.
    /// </summary>
    public MessageAttachmentInfo(MessageInboxAttachmentDto m, string path)
    {
        // Icon is recomputed from ContentType on each read, so this value alone decides the icon
        // shown.
        ContentType = m.ContentType;
        Name = m.Name;
        Path = path;
    }

    /// <summary>
    /// Mirrors the inbox overload so sent and received attachments produce the same record shape.
    /// </summary>
    public MessageAttachmentInfo(MessageOutboxAttachmentDto m, string path)
    {
        ContentType = m.ContentType;
        Name = m.Name;
        Path = path;
    }

    /// <summary>
    /// Nom du fichier.
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// Type de contenu du fichier.
    /// </summary>
    public string ContentType { get; init; }

    /// <summary>
    /// Chemin du fichier en local.
    /// </summary>
    public string Path { get; init; }

    /// <summary>
    /// Obtient l'icône du type du document.
    /// </summary>
    public string Icon => Extensions.GetDocumentIconFromContentType(ContentType);
}

/// <summary>
/// Classe de base pour les messages.
/// </summary>
public record Message
    : MessageBase
{
    /// <summary>
    /// Les pièces jointes du message.
    /// </summary>
    public IEnumerable<MessageAttachment>? Attachments { get; set; }

    /// <summary>
    /// Le nombre de pièces jointes.
    /// </summary>
    public int AttachmentsCount => Attachments?.Count() ?? 0;

    /// <summary>
    /// Indique si le message possède des pièces jointes.
    /// </summary>
    public bool HasAttachments => AttachmentsCount > 0;

    /// <summary>
    /// Réinscription du message.
    /// </summary>
    public MessageReregistration? Reregistration { get; set; }

    /// <summary>
    /// Rendez-vous du message.
    /// </summary>
    public MessageAppointment? Appointment { get; set; }

    /// <summary>
    /// Message de demande de document du message.
    /// </summary>
    public MessageDocumentRequest? DocumentRequest { get; set; }
}

/// <summary>
/// Message de réinscription scolaire.
/// </summary>
public record MessageReregistration
{
    /// <summary>
    /// Leaves Year null and LimitDate at default(DateTime), which is DateTime.MinValue, until set
    /// by an object initializer.
    /// </summary>
    public MessageReregistration()
    {
    }

    /// <param name="year">Année scolaire concernée.</param>
    /// <param name="limitDate">Date limite de retour.</param>
    public MessageReregistration(string year, DateTime limitDate)
    {
        // The school year is kept as text and is not parsed or validated.
        Year = year;
        LimitDate = limitDate;
    }

    /// <summary>
    /// Année scolaire concernée.
    /// </summary>
    public string Year { get; init; }

    /// <summary>
    /// Date limite de retour.
    /// </summary>
    public DateTime LimitDate { get; init; }
}

/// <summary>
/// Message de rendez-vous.
/// </summary>
public record MessageAppointment
{
    /// <summary>
    /// A call with no arguments binds here rather than to the all-optional overload, and both leave
    /// every member at its default with Status 0.
    /// </summary>
    public MessageAppointment()
    {
    }

    /// <param name="administration">Indique si le message est destiné à l'administration.</param>
    /// <param name="teachers">Indique si le message est destiné aux professeurs.</param>
    /// <param name="concerned">Professeurs (si <see cref="Teachers" /> est <see langword="true" />) concernés par le message.</param>
    /// <param name="location">Lieu du rendez-vous.</param>
    /// <param name="availability">Moment ou personne au téléphone pour joindre les parents.</param>
    /// <param name="date">Date du rendez-vous.</param>
    /// <param name="status">Statut du rendez-vous.</param>
    /// <param name="comment">Réponse de l'établissements.</param>
    public MessageAppointment(
        bool administration = false,
        bool teachers = false,
        string? concerned = null,
        string? location = null,
        string? availability = null,
        DateTime? date = null,
        int status = 0,
        string? comment = null)
    {
        // Values are stored as given, and nothing here ties Concerned to Teachers being true.
        Administration = administration;
        Teachers = teachers;
        Concerned = concerned;
        Location = location;
        Availability = availability;
        Date = date;
        // Status is a raw code whose default is 0.
        Status = status;
        Comment = comment;
    }

    /// <summary>
    /// Indique si le message est destiné à l'administration.
    /// </summary>
    public bool Administration { get; init; }

    /// <summary>
    /// Indique si le message est destiné aux professeurs.
    /// </summary>
    public bool Teachers { get; init; }

    /// <summary>
    /// Professeurs (si <see cref="Teachers" /> est <see langword="true" />) concernés par le message.
    /// </summary>
    public string? Concerned { get; init; }

    /// <summary>
    /// Moment ou personne au téléphone pour joindre les parents.
    /// </summary>
    public string? Availability { get; init; }

    /// <summary>
    /// Lieu du rendez-vous.
    /// </summary>
    public string? Location { get; init; }

    /// <summary>
    /// Date du rendez-vous.
    /// </summary>
    public DateTime? Date { get; init; }

    /// <summary>
    /// Statut du rendez-vous.
    /// </summary>
    public int Status { get; init; }

    /// <summary>
    /// Réponse de l'établissements.
    /// </summary>
    public string? Comment { get; init; }
}

/// <summary>
/// Message de demande de documents.
/// </summary>
public record MessageDocumentRequest
{
    /// <summary>
    /// Leaves Type, Copies and Status at 0 and every nullable member null.
    /// </summary>
    public MessageDocumentRequest()
    {
    }

    /// <param name="type">Type de document.</param>
    /// <param name="copies">Nombre de copies demandées.</param>
    /// <param name="student">Élève concerné.</param>
    /// <param name="studentName">Nom de l'élève concerné.</param>
    /// <param name="date">Date de retrait du document.</param>
    /// <param name="status">Statut de la demande de document.</param>
    /// <param name="comment">Réponse de l'établissements.</param>
    public MessageDocumentRequest(
        int type,
        int copies = 0,
        int? student = null,
        string? studentName = null,
        DateTime? date = null,
        int status = 0,
        string? comment = null)
    {
        // Type is the only required argument, and the copy count defaults to 0 when omitted.
        Type = type;
        // Stored as passed, with no range check, so 0 or a negative count is kept as is.
        Copies = copies;
        Student = student;
        StudentName = studentName;
        Date = date;
        Status = status;
        Comment = comment;
    }

    /// <summary>
    /// Type de document.
    /// </summary>
    public int Type { get; init; }

    /// <summary>
    /// Nombre de copies demandées.
    /// </summary>
    public int Copies { get; init; }

    /// <summary>
    /// Élève concerné.
    /// </summary>
    public int? Student { get; init; }

    /// <summary>
    /// Nom de l'élève concerné.
    /// </summary>
    public string? StudentName { get; init; }

    /// <summary>
    /// Date de retrait du document.
    /// </summary>
    public DateTime? Date { get; init; }

    /// <summary>
    /// Statut de la demande de document.
    /// </summary>
    public int Status { get; init; }

    /// <summary>
    /// Réponse de l'établissements.
    /// </summary>
    public string? Comment { get; init; }
}
