/*
 * Kinds of document, with the same numbers as DocumentAttachmentType but no Pdf.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum DocumentType
    {
        Document = 1,
        Image = 4,
        Audio = 5,
        Video = 6,
        Link = 7,
        Youtube = 8,
    }
}
