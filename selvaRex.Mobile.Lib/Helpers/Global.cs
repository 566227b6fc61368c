/*
 * Computes the bounds of the school year, which runs from 1 August to 31 July: in March of year Y
 * it spans 1 August of Y-1 to 31 July of Y.
 */
namespace selvaRex.Mobile.Lib.Helpers;

public static class Global
{
    public static DateTime CurrentYearStartDate()
    {
        var Today = DateTime.Now.Date;

        // August to December belong to the school year that starts in this calendar year.
        if (Today.Month > 7)
            return new DateTime(Today.Year, 8, 1);

        return new DateTime(Today.Year - 1, 8, 1);
    }

    public static DateTime CurrentYearEndDate()
    {
        var Today = DateTime.Now.Date;

        if (Today.Month > 7)
            return new DateTime(Today.Year + 1, 7, 31);

        return new DateTime(Today.Year, 7, 31);
    }
}
