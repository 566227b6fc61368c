/*
 * Describes a user; ToString shows ArabicName under an Arabic current culture and Name otherwise.
 */
namespace selvaRex.Mobile.Lib.Models;

public record UserInfo(Guid Id, string? Name, string? ArabicName, Profile? Profile, Language? ProfileName, byte[]? Photo)
{
    public override string? ToString() => System.Globalization.CultureInfo.CurrentCulture?.TwoLetterISOLanguageName == "ar" ? ArabicName : Name;
}
