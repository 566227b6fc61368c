/*
 * One language version of a news item's text: its language, title, description, author and body,
 * all set only at creation.
 */
using selvaRex.Mobile.Abstractions;

namespace selvaRex.Mobile.Lib.Models
{
    public record NewsContent
    {
        /// <summary>
        /// Lang names the language of this entry, so the entries of one news item can be told apart
        /// by language.
        /// </summary>
        private readonly LangEnum lang;
        public LangEnum Lang
        {
            get => lang;
            init => lang = value;
        }
        private readonly string? title;
        public string? Title
        {
            get => title;
            init => title = value;
        }
        private readonly string? description;
        public string? Description
        {
            get => description;
            init => description = value;
        }
        private readonly string? author;
        public string? Author
        {
            get => author;
            init => author = value;
        }
        private readonly string? content;
        public string? Content
        {
            get => content;
            init => content = value;
        }
    }
}
