/*
 * Builds a link record either from a flat DTO, folding each group of four per-language columns
 * into a Language value, or from UTF-8 JSON bytes through Newtonsoft. Only Unread stays settable
 * after construction.
 */
using System.Text;
using Newtonsoft.Json;

namespace selvaRex.Mobile.Lib.Models;

#region LinkModel
/// <summary>Lib.Dtos.LinkDTO</summary>
public record LinkModel
{
        /// <summary>Empty LinkModel</summary>
        /// <remarks>To return an empty model in any field</remarks>
        public LinkModel(){}

        public LinkModel(LinksDto m)
        {
            Code = m.Code;
            // Each Language is filled in the order Fr, Ar, En, Es, and the next three lines keep
            // that same order.
            Title = new Language(m.TitleFr, m.TitleAr, m.TitleEn, m.TitleEs);
            SubTitle = new Language(m.SubTitleFr, m.SubTitleAr, m.SubTitleEn, m.SubTitleEs);
            Description = new Language(m.DescriptionFr, m.DescriptionAr, m.DescriptionEn, m.DescriptionEs);
            // The code comes from m.Category and the name from the four Category columns, forming
            // one nested LinkCategory.
            Category = new LinkCategory(m.Category, new Language(m.CategoryFr, m.CategoryAr, m.CategoryEn, m.CategoryEs));
            Picture = m.Picture;
            Url = m.Url;
            Unread = m.Unread;
        }

    #region Mehtods
    public static LinkModel Get(byte[] data) => JsonConvert.DeserializeObject<LinkModel>(Encoding.UTF8.GetString(data));
    #endregion

    #region Properties
    public int Code { get; init; }
    public Language Title { get; init; }
    public Language SubTitle { get; init; }
    public Language Description { get; init; }
    public LinkCategory Category { get; init; }
    public byte[] Picture { get; init; }
    public string Url { get; init; }
    public bool Unread { get; set; }
    #endregion
}
#endregion
