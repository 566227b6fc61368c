/*
 * Feature identifiers, the profile a feature applies to, and the categories features are grouped
 * under.
 */
namespace selvaRex.Mobile.Lib.Models;

public enum FeatureEnum
{
    None = 0,
    Profile = 1,
    Childern = 2,
    Teachers = 3,
    EDT = 4,
    Attendance = 5,
    Messages = 6,
    Circulars = 7,
    Notices = 8,
    Agenda = 9,
    Schoolbag = 10,
    /// <summary>
    /// The value is set explicitly, not by source order: Textbook is 15, while Notes below is 11.
    /// </summary>
    Textbook = 15,
    Notes = 11,
    Transcripts=12,
    Payment = 13,
    PaymentOnline = 14,
    PhotoAlbum = 22,
    Canteen = 23,
    Transport = 24,
    Meet = 25
}

public enum FeatureProfile
{
    Student = 1,
    Parent = 2,
    Child = 3
}

public enum FeatureCategoryEnum
{
    /// <summary>
    /// Later members count up from 1, so Info is 2 and Other is 7.
    /// </summary>
    Dashboard=1,
    Info,
    Events,
    Communication,
    Finance,
    Pedagogy,
    Other
}
