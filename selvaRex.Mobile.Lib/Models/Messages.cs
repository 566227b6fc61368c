/*
 * Defines the inbox and outbox message records, either built from DTOs or rebuilt from UTF-8 JSON
 * bytes. The constructors copy fields from the DTO and pass the body through HTMLWebSource. The
 * Model variants add a Key and declare their own Attachments of attachment info. MessageInboxInfo
 * wraps an inbox DTO for display: it derives colour, icon and status text from the message type,
 * and it raises PropertyChanged when Unread changes.
 */
namespace selvaRex.Mobile.Lib.Models
{
    /// <summary>
    /// Pairs a message id and its category with appointment, document request and reregistration
    /// parts.
    /// </summary>
    public record MessageResponse(
        Guid MessageId,
        MessageCategory Type,
        MessageAppointment Appointment,
        MessageDocumentRequest DocumentRequest,
        StudentReregistration Reregistration);

    public record MessageInbox : Message
    {
        public MessageUser From { get; init; }

        public MessageInbox() { }
        /// <summary>
        /// Copies Status as well, which the outbox constructor does not.
        /// </summary>
        public MessageInbox(MessageInboxDto m, MessageUser from, IEnumerable<MessageAttachment> attachments)
        {
            Id = m.Id;
            Date = m.Date;
            Subject = m.Subject;
            Body = m.Body.HTMLWebSource();
            Priority = m.Priority;
            From = from;
            Attachments = attachments;
            Status = m.Status;
            DownloadUrl = m.DownloadUrl;
        }

        /// <summary>
        /// Decodes the bytes as UTF-8 and deserializes them with Newtonsoft. The deserializer
        /// creates the record through the parameterless constructor and then fills its init
        /// properties.
        /// </summary>
        public static MessageInbox Get(byte[] data) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<MessageInbox>(System.Text.Encoding.UTF8.GetString(data));
    }

    public record MessageOutbox : Message
    {
        public IEnumerable<MessageUser> To { get; init; }
        /// <summary>
        /// Joins the recipients with " - " and writes each one as &lt;Name&gt;[TypeValue], with no
        /// separator between Type and Value. For example, Name "A", Type X and Value 5 give
        /// "&lt;A&gt;[X5]".
        /// </summary>
        public string Totostring() => string.Join(" - ", To.Select(x => $"<{x.Name}>[{x.Type}{x.Value}]"));

        public MessageOutbox() { }
        public MessageOutbox(MessageOutboxDto m, IEnumerable<MessageUser> to, IEnumerable<MessageAttachment> attachments)
        {
            Id = m.Id;
            Date = m.Date;
            Subject = m.Subject;
            Body = m.Body.HTMLWebSource();
            Priority = m.Priority;
            To = to;
            Attachments = attachments;
            DownloadUrl = m.DownloadUrl;
        }

        public static MessageOutbox Get(byte[] data) =>
            Newtonsoft.Json.JsonConvert.DeserializeObject<MessageOutbox>(System.Text.Encoding.UTF8.GetString(data));
    }

    public record MessageInboxModel : MessageInbox
    {
        public Guid Key { get; init; }

        /// <summary>
        /// This declaration hides the base Attachments with a list of MessageAttachmentInfo. The
        /// constructor below assigns only this property, so the base one is left unassigned.
        /// </summary>
        public IEnumerable<MessageAttachmentInfo> Attachments { get; set; }
        /// <summary>
        /// A null list counts as zero, so HasAttachments is false. Count() enumerates the sequence
        /// on every read.
        /// </summary>
        public int AttachmentsCount => Attachments is null ? 0 : Attachments.Count();
        public bool HasAttachments => AttachmentsCount > 0;

        public MessageInboxModel() { }
        /// <summary>
        /// Adds Key and Type to the copied fields. DownloadUrl is not copied.
        /// </summary>
        public MessageInboxModel(MessageInboxDto m, MessageUser from, IEnumerable<MessageAttachmentInfo> attachments)
        {
            Key = m.Key;
            Id = m.Id;
            Date = m.Date;
            Subject = m.Subject;
            Body = m.Body.HTMLWebSource();
            Priority = m.Priority;
            From = from;
            Attachments = attachments;
            Type = m.Type;
            Status = m.Status;
        }
    }
    public record MessageOutboxModel : MessageOutbox
    {
        public Guid Key { get; init; }

        public IEnumerable<MessageAttachmentInfo> Attachments { get; set; }
        /// <summary>
        /// A null list counts as zero, and the sequence is enumerated on every read, just as in the
        /// inbox model.
        /// </summary>
        public int AttachmentsCount => Attachments is null ? 0 : Attachments.Count();
        public bool HasAttachments => AttachmentsCount > 0;

        public MessageOutboxModel() { }
        /// <summary>
        /// Unlike the base outbox constructor, this one also copies Key, Type and Status.
        /// </summary>
        public MessageOutboxModel(MessageOutboxDto m, IEnumerable<MessageUser> to, IEnumerable<MessageAttachmentInfo> attachments)
        {
            Key = m.Key;
            Id = m.Id;
            Date = m.Date;
            Subject = m.Subject;
            Body = m.Body.HTMLWebSource();
            Priority = m.Priority;
            To = to;
            Attachments = attachments;
            Type = m.Type;
            Status = m.Status;
        }
    }

    /// <summary>
    /// Holds a reference to the DTO rather than copies of its fields. Reads therefore reflect the
    /// DTO's current values, and setting Unread writes back into that same DTO.
    /// </summary>
    public record MessageInboxInfo : System.ComponentModel.INotifyPropertyChanged
    {
        private readonly MessageInboxDto inner;

        public Guid Id => inner.Id;
        public Guid Key => inner.Key;
        public DateTime Date => inner.Date;
        public string Subject => inner.Subject;
        public string Body => inner.Body;
        public int AttachmentsCount => inner.AttachmentsCount;
        public bool HasAttachments => inner.AttachmentsCount > 0;
        public MessagePriority Priority => inner.Priority;
        /// <summary>
        /// Picks a fixed colour for each of the four categories and falls back to black for any
        /// other value.
        /// </summary>
        public Microsoft.Maui.Graphics.Color Color => inner.Type switch
        {
            MessageCategory.Message => Microsoft.Maui.Graphics.Color.FromArgb("#C6B501"),
            MessageCategory.Appointment => Microsoft.Maui.Graphics.Color.FromArgb("#6C119D"),
            MessageCategory.Reregistration => Microsoft.Maui.Graphics.Color.FromArgb("#162290"),
            MessageCategory.CertificateRequest => Microsoft.Maui.Graphics.Color.FromArgb("#1F9D11"),
            _ => Microsoft.Maui.Graphics.Colors.Black
        };
        /// <summary>
        /// Returns one icon glyph string for each category, or an empty string for any other.
        /// </summary>
        public string Icon => inner.Type switch
        {
            MessageCategory.Message => "\ue82c",
            MessageCategory.Appointment => "\ue82d",
            MessageCategory.Reregistration => "\ue815",
            MessageCategory.CertificateRequest => "\ue838",
            _ => string.Empty
        };
        /// <summary>
        /// Only reregistrations, appointments and certificate requests get status text, each from
        /// its own extension method. Plain messages get an empty string.
        /// </summary>
        public string Status => inner.Type switch
        {
            MessageCategory.Reregistration => inner.Status.GetReregistrationStatus(),
            MessageCategory.Appointment => inner.Status.GetAppointmentStatus(),
            MessageCategory.CertificateRequest => inner.Status.GetDocumentRequestStatus(),
            _ => string.Empty
        };
        public MessageUser From { get; init; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the caller's name when no argument is given. Unread passes its
        /// name explicitly.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));

        public bool Unread
        {
            get => inner.Unread;
            set
            {
                // If the value is unchanged, the setter returns without raising the event, so
                // bound views hear only real changes.
                if (value == inner.Unread)
                    return;
                inner.Unread = value;
                NotifyPropertyChanged(nameof(Unread));
            }
        }

        /// <summary>
        /// Only the two-argument constructor assigns inner, which every wrapped property reads.
        /// </summary>
        public MessageInboxInfo() { }
        /// <summary>
        /// A null sender is replaced with MessageUser.Unknown, so From is not null after this
        /// constructor.
        /// </summary>
        public MessageInboxInfo(MessageInboxDto m, MessageUser from) => (inner, From) = (m, from ?? MessageUser.Unknown);
    }
}
