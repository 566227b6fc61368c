/*
 * Defines the news display models built from transfer objects: NewsModel holds a full article with
 * its content and author, while NewsInfo is a lighter list entry with unread and picture flags.
 * Both format their date through Humanizer.
 */
using Humanizer;

namespace selvaRex.Mobile.Lib.Models
{
    public record NewsModel
    {
        /// <summary>
        /// Title, Description and Author all come from the language list l, while only UId, Date
        /// and Url are read from m.
        /// </summary>
        public NewsModel(NewsDto m, NewsCategoryDto c, IEnumerable<NewsLangDto> l, bool? likeit, Language content, ImageSource? picture)
        {
            UId = m.UId;
            Title = l.Title();
            Description = l.Description();
            Category = new NewsCategory(c);
            Date = m.Date;
            Author = l.Author()!;
            Url = m.Url;
            Likeit = likeit;
            Content = content;
            Picture = picture;
        }

        public Guid UId { get; init; }
        public Language Title { get; init; }
        public Language Description { get; init; }
        public NewsCategory Category { get; init; }
        public DateTime Date { get; init; }
        /// <summary>
        /// Recomputed on every read, so text such as "2 hours ago" follows the current time.
        /// </summary>
        public string GetDate => Date.Humanize();
        public Language Author { get; init; }
        public string Url { get; init; }
        /// <summary>
        /// Only Likeit has a public setter, so it can change after the model is built.
        /// </summary>
        public bool? Likeit { get; set; }
        public ImageSource? Picture { get; init; }
        public Language Content { get; init; }
    }

    public record NewsInfo
    {
        public NewsInfo(NewsInfoDto m, NewsCategory c, IEnumerable<LanguageItem> titre, IEnumerable<LanguageItem> description, bool hasPicture, ImageSource picture)
        {
            UId = m.UId;
            Title = titre.Language();
            Description = description.Language();
            Category = c;
            Date = m.Date;
            Unread = m.Unread;
            LikeIt = m.Likeit;
            // HasPicture is taken as given and is not derived from picture.
            HasPicture = hasPicture;
            Picture = picture;
        }

        public Guid UId { get; init; }
        public Language Title { get; init; }
        public Language Description { get; init; }
        public NewsCategory Category { get; init; }
        public DateTime Date { get; init; }
        public string GetDate => Date.Humanize();
        public bool Unread { get; init; }
        public bool? LikeIt { get; init; }
        /// <summary>
        /// False and null both give false here.
        /// </summary>
        public bool IsLikeIt => LikeIt == true;
        public bool HasPicture { get; init; }
        public ImageSource? Picture { get; init; }
    }
}
