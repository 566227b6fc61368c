/*
 * Wraps an outbox message DTO for display. Its fields pass through read-only, and the message type
 * decides a color, an icon glyph and a status text. Recipients are kept apart from the DTO, and
 * the constructor replaces a missing list with an empty sequence so their names can always be
 * joined.
 */
using selvaRex.Mobile.Abstractions;
namespace selvaRex.Mobile.Lib.Models
{
    public record MessageOutboxInfo
    {
        private readonly MessageOutboxDto inner;
        private readonly IEnumerable<MessageUser>? recipients;

        public Guid Id => inner.Id;
        public Guid Key => inner.Key;
        public DateTime Date => inner.Date;
        public string? Subject => inner.Subject;
        public string? Body => inner.Body;
        public int AttachmentsCount => inner.AttachmentsCount;
        /// <summary>
        /// True only when the DTO reports one or more attachments, so a count of 0 gives false.
        /// </summary>
        public bool HasAttachments => inner.AttachmentsCount > 0;
        public MessagePriority Priority => inner.Priority;
        /// <summary>
        /// The init accessor also lets an object initializer or a `with` copy replace the
        /// recipients after the constructor has run.
        /// </summary>
        public IEnumerable<MessageUser>? To { get => recipients; init => recipients = value; }

        /// <summary>
        /// Each of the four known categories maps to a fixed hex color, and any other type falls
        /// back to black.
        /// </summary>
        public Microsoft.Maui.Graphics.Color Color => inner.Type switch
        {
            MessageCategory.Message => Microsoft.Maui.Graphics.Color.FromArgb ("#ada147"),
            MessageCategory.Appointment => Microsoft.Maui.Graphics.Color.FromArgb ("#ad4766"),
            MessageCategory.Reregistration => Microsoft.Maui.Graphics.Color.FromArgb ("#5cad47"),
            MessageCategory.CertificateRequest => Microsoft.Maui.Graphics.Color.FromArgb ("#475fad"),
            _ => Microsoft.Maui.Graphics.Colors.Black
        };

        /// <summary>
        /// A type without a glyph of its own yields an empty string.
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
        /// Only three categories translate the raw status, each through its own extension method,
        /// and every other type, plain messages included, gives an empty string.
        /// </summary>
        public string Status => inner.Type switch
        {
            MessageCategory.Reregistration => inner.Status.GetReregistrationStatus(),
            MessageCategory.Appointment => inner.Status.GetAppointmentStatus(),
            MessageCategory.CertificateRequest => inner.Status.GetDocumentRequestStatus(),
            _ => string.Empty
        };

        /// <summary>
        /// Joins recipient names with "; ", so names A and B give "A; B" and an empty list gives
        /// "".
        /// </summary>
        public string ToToString => string.Join ("; ", To.Select (x => x.Name).ToArray ());

        public MessageOutboxInfo(MessageOutboxDto m, IEnumerable<MessageUser>? to)
        {
            inner = m;
            // A null recipient list becomes an empty one, so ToToString has something to
            // enumerate.
            To = to ?? Enumerable.Empty<MessageUser>();
        }
    }

}
