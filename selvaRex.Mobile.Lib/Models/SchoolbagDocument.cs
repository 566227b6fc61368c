/*
 * Two mutable document records share an id, link flag, link, content type and name. The info form
 * adds a Path and a computed Icon, while the other carries the raw bytes.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public record SchoolbagDocumentInfo
    {

        public Guid Id { get; set; }

        public bool IsLink { get; set; }

        public string Link { get; set; }

        public string ContentType { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public string Icon
        {
            get
            {
                // Chooses one of two fixed glyph characters depending on IsLink.
                return IsLink ? "\ue82f" : "\uf02e";
            }
        }
    }

    public record SchoolbagDocument
    {

        public Guid Id { get; set; }

        public bool IsLink { get; set; }

        public string Link { get; set; }

        public string ContentType { get; set; }

        public string Name { get; set; }

        public byte[] Content { get; set; }
    }

}
