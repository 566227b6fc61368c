/*
 * Attendance kinds. There is no zero member, so the default value matches no name.
 */
namespace selvaRex.Mobile.Lib.Models
{
    public enum TypeAttendance
    {
        Absence = 1,
        Retard = 2,
    }
}
