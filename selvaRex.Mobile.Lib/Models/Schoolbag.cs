
/*
 * Records for schoolbag items. The base record holds per-item fields, with Title and Date marked
 * as indexed columns for the SQLite mapping. The derived record adds the subject, period,
 * category, type, raw content and attachments. Get rebuilds a full item from UTF-8 JSON bytes.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public record SchoolbagBase
    {
        public Guid StudentId { get; init; }

        public Guid UId { get; init; }

        [SQLite.Indexed]
        public string Title { get; init; }

        [SQLite.Indexed]
        public DateTime Date { get; init; }

        public string Description { get; init; }

        public string Teacher { get; init; }

        public bool Answer { get; init; }

        public DateTime? AnswerStartTime { get; init; }

        public DateTime? AnswerEndTime { get; init; }

        public DateTime? ReturnedOn { get; init; }

        /// <summary>
        /// Unlike the init-only fields, this can be changed after construction.
        /// </summary>
        public string DownloadUrl { get; set; }

        /// <summary>
        /// Starts false unless it is set.
        /// </summary>
        public bool Unread { get; set; } = false;
    }

    public record Schoolbag : SchoolbagBase
    {

        public Subject Matiere { get; init; }

        public Periode Periode { get; init; }

        public SchoolbagCategory Category { get; init; }

        public SchoolbagType Type { get; init; }

        public byte[] Content { get; init; }

        public IEnumerable<SchoolbagDocument> Attachments { get; set; }

        public static Schoolbag Get(byte[] data)
        {
            // Decodes the bytes as UTF-8 text, then deserializes that JSON with Newtonsoft.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Schoolbag>(System.Text.Encoding.UTF8.GetString(data));
        }
    }
}
