/*
 * Message kinds. Several content kinds share numbers with FeatureEnum, such as EDT 4 and Meet 25.
 * Values from 100 up cover settings, features, categories, responses and unread counts.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum MessageType
    {
        None = 0,
        Subscription =1,
        Absences = 2,
        Retards = 3,
        EDT = 4,
        Inbox = 5,
        Outbox = 6,
        Circulars =7,
        Notices = 8,
        Agenda = 9,
        Schoolbag = 10,
        Textbook = 15,
        Notes = 11,
        Bulletins = 12,
        Payment = 13,
        Links = 20,
        News = 21,
        PhotoAlbum =22,
        Canteen = 23,
        Transport = 24,
        Meet = 25,

        /// <summary>
        /// Update kinds start at 100, clear of the content values, which stop at 25.
        /// </summary>
        UpdateSettings = 100,
        UpdateFeatures = 101,
        UpdateMessageCategories=102,
        MessageResponse = 103,
        UpdateUnread = 104
    }
}
