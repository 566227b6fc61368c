/*
 * A news item whose identity, category, date, link and picture are fixed at creation, while its
 * content and unread flag can change later. Instances are built from UTF-8 JSON bytes through Get.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public record News
    {
        /// <summary>
        /// Decodes the bytes as UTF-8 and deserializes the text with Newtonsoft.Json, so a JSON
        /// literal null yields null.
        /// </summary>
        public static News? Get(byte[] data) => Newtonsoft.Json.JsonConvert.DeserializeObject<News>(System.Text.Encoding.UTF8.GetString(data));
        private readonly Guid uId;
        public Guid UId
        {
            get => uId;
            init => uId = value;
        }
        private readonly NewsCategory? category;
        public NewsCategory? Category
        {
            get => category;
            init => category = value;
        }
        private readonly DateTime date;
        public DateTime Date
        {
            get => date;
            init => date = value;
        }
        private readonly string? url;
        public string? Url
        {
            get => url;
            init => url = value;
        }
        private readonly byte[]? picture;
        public byte[]? Picture
        {
            get => picture;
            init => picture = value;
        }
        /// <summary>
        /// Holds the per-language entries and, unlike the fields above, can be replaced after
        /// creation.
        /// </summary>
        private IEnumerable<NewsContent>? content;
        public IEnumerable<NewsContent>? Content
        {
            get => content;
            set => content = value;
        }
        /// <summary>
        /// Mutable so the item can be marked as read in place.
        /// </summary>
        private bool unread;
        public bool Unread
        {
            get => unread;
            set => unread = value;
        }
    }
}
