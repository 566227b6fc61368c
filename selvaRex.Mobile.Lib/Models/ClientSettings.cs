/*
 * Holds server-sent client settings as key/value pairs, plus a process-wide table of boolean
 * display flags. The static string properties supply the flag keys. SetValue stores a flag and
 * GetValue reads it back, falling back to a default when the key was never set.
 */
namespace selvaRex.Mobile.Lib.Models;

public class ClientSettingsResponse
{
    public IEnumerable<ClientSettings>? ClientSettings { get; init; }
}

public record ClientSettings(
    string Key,
    string Value)
{
    /// <summary>
    /// Static, so every caller in the process shares it; setting an existing key overwrites the
    /// earlier value.
    /// </summary>
    static Dictionary<string, bool> inner = new();

    /// <summary>
    /// Each key property returns its own name, so ShowPhotoStudent yields the string
    /// "ShowPhotoStudent".
    /// </summary>
    public static string ShowPhotoStudent => nameof(ShowPhotoStudent);
    public static string ShowPhotoTeacher => nameof(ShowPhotoTeacher);
    public static string ShowTeacherName => nameof(ShowTeacherName);
    public static string ShowArabicName => nameof(ShowArabicName);
    public static string ShowStudentMatricule => nameof(ShowStudentMatricule);
    public static string ShowStudentNiveau => nameof(ShowStudentNiveau);
    public static string ShowPrivicy => nameof(ShowPrivicy);
    public static string ShowEDTMatiereCount => nameof(ShowEDTMatiereCount);
    public static string UseTextbookDone => nameof(UseTextbookDone);

    public static string ShowPaymentSummeries => nameof(ShowPaymentSummeries);
    public static string ShowPaymentPeriodes => nameof(ShowPaymentPeriodes);
    public static string ShowPaymentDetails => nameof(ShowPaymentDetails);
    public static string ShowPaymentAmounts => nameof(ShowPaymentAmounts);

    public static void SetValue(string key, bool value) =>
        inner[key] = value;

    /// <summary>
    /// Unset keys return defaultValue, so GetValue("ShowTeacherName") is true until SetValue stores
    /// false for it.
    /// </summary>
    public static bool GetValue(string key, bool defaultValue = true)
    { 
        if (inner.ContainsKey(key))
            return inner[key];
        return defaultValue;
    }

};
