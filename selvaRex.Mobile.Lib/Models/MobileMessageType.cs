/*
 * Numbers message kinds in two bands: the 100s for Message and MessageResponse, and the 200s for
 * MessageWasRead and the per-area Read values. None is 0, the enum default.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum MobileMessageType
    {
        None = 0,
        Message = 100,
        MessageResponse = 101,

        MessageWasRead = 200,
        ReadCircular = 201,
        ReadNotice = 202,
        ReadAgenda = 203,
        ReadSchoolbag = 204,
        ReadTextbook =205,
        ReadNotes = 206,
        ReadBulletin = 207,
        ReadPayment = 208,
        ReadLink = 209,
        ReadNews = 210,
        ReadPhotoAlbum = 211,
        ReadAbsencesRetards = 212,
        ReadEDT = 213
   }
}
