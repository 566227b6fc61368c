/*
 * Kinds of document attachment. No member uses value 3.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum DocumentAttachmentType
    {
        Document = 1,
        Pdf = 2,
        Image = 4,
        Audio = 5,
        Video = 6,
        Link = 7,
        Youtube = 8,
    }
}
