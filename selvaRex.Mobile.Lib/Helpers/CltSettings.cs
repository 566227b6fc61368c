/*
 * Exposes client display and feature switches as static boolean properties. Each property reads
 * ClientSettings under a key equal to its own name, which CallerMemberName supplies, so a key with
 * no stored value counts as true.
 */
using System.Runtime.CompilerServices;
using selvaRex.Mobile.Lib.Models;

namespace selvaRex.Mobile.Lib.Helpers;

public static class CltSettings
{
    /// <summary>
    /// An explicitly passed empty key gives false without any lookup; when the argument is omitted,
    /// the compiler fills in the calling property's name.
    /// </summary>
    private static bool isVisible([CallerMemberName] string targetKey = "")
    {
        if (string.IsNullOrEmpty(targetKey))
            return false;

        return ClientSettings.GetValue(targetKey, true);
    }

    private static bool isNotVisible([CallerMemberName] string targetKey = "")
    {
        if (string.IsNullOrEmpty(targetKey))
            return false;

        return !ClientSettings.GetValue(targetKey, true);
    }

    public static bool ShowArabicName => isVisible();
    public static bool ShowPhotoStudent => isVisible();
    public static bool ShowPhotoTeacher => isVisible();
    public static bool ShowTeacherName => isVisible();
    public static bool ShowStudentMatricule => isVisible();
    public static bool ShowStudentNiveau => isVisible();
    public static bool ShowPrivicy => isVisible();

    public static bool ShowEDTMatiereCount => isVisible();

    public static bool UseTextbookDone => isVisible();

    public static bool ShowPaymentSummeries => isVisible();
    public static bool ShowPaymentPeriodes => isVisible();
    public static bool ShowPaymentDetails => isVisible();
    public static bool ShowPaymentAmounts => isVisible();
    /// <summary>
    /// Passes the key explicitly, so this is the inverse of ShowPaymentAmounts: true only when that
    /// setting is stored as false.
    /// </summary>
    public static bool DontShowPaymentAmounts => isNotVisible("ShowPaymentAmounts");
}
