/*
 * Drives the running app through AppFixture's text commands and reads its screen text, one
 * school-life feature per test, each opened from the flyout after sign-in and checked against
 * known data of the test server.
 */
using System.Net.Http.Json;

namespace selvaRex.Mobile.Tests;

/// <summary>
/// Tests of one xUnit collection share its fixture and never run in parallel, so each test starts
/// from the screen the previous one left.
/// </summary>
[Collection("app")]
public class SchoolLifeTests(AppFixture app)
{
    static async Task Open(string feature)
    {
        // Waits up to 150 × 200 ms, 30 seconds, for the loading text to go; the sign-in runs even
        // if it stays.
        for (var i = 0; i < 150 && AppFixture.Screen.Contains("Chargement"); i++) await Task.Delay(200);
        await AppFixture.SignIn();
        await AppFixture.Do("flyout", "tap " + feature);
    }

    [Fact]
    public async Task Attendance_counts_absences_and_delays_per_child_and_lists_them()
    {
        await Open("Absences et retards");
        await AppFixture.WaitFor("Idrissi Yassine | 2 absences + 1 retard");
        await AppFixture.WaitFor("Idrissi Inès | 1 absence + 1 retard");
        await AppFixture.Do("tap Idrissi Inès", "tap e815");
        Assert.Contains("Retard", await AppFixture.WaitFor("vendredi 20 nov. 2026"));
        // A pushed setting hides the teachers' names; a pushed delete of it brings back the default, shown.
        async Task<bool> TeacherShown()
        {
            await AppFixture.Do("flyout", "tap Absences et retards", "tap Idrissi Inès", "tap e815");
            return (await AppFixture.WaitFor("vendredi 20 nov. 2026")).Contains("Nadia Bennani");
        }
        // Each pair gives the operation sent and whether the name is then expected: operation 2
        // carries a body setting false, operation 3 carries none.
        foreach (var (operation, shown) in new[] { (2, false), (3, true) })
        {
            // JsonSerializerOptions.Default keeps the property names Key, Operation and Body as
            // written, instead of the camel case PostAsJsonAsync uses by default.
            await app.Admin.PostAsJsonAsync("/admin/items/UpdateSettings", new { Key = "ShowTeacherName", Operation = operation,
                Body = shown ? null : new { Key = "ShowTeacherName", Value = "false" } }, System.Text.Json.JsonSerializerOptions.Default);
            // The setting reaches the app asynchronously, so the screen is reopened up to 20 times
            // with half-second pauses before the final check.
            for (var i = 0; i < 20 && await TeacherShown() != shown; i++) await Task.Delay(500);
            Assert.Equal(shown, await TeacherShown());
        }
    }

    [Fact]
    public async Task Notes_show_the_child_grades_of_the_last_exam()
    {
        await Open("Notes");
        var screen = await AppFixture.WaitFor("Contrôle 2");
        // The grade is shown with a decimal comma.
        Assert.Contains("17,25", screen);
    }

    [Fact]
    public async Task Report_cards_list_each_child_bulletins()
    {
        await Open("Bulletins");
        // (?m) makes ^ and $ match at each line, so one line must hold exactly a child's name.
        Assert.Matches(@"(?m)^Idrissi (Yassine|Inès)$", await AppFixture.WaitFor("Idrissi Inès | 2 bulletins"));
        await AppFixture.WaitFor("Bulletin du 1er trimestre");
        await AppFixture.Do("tap Bulletin du 1er");
        await AppFixture.WaitFor("(document 70 o)");
    }

    [Fact]
    public async Task Timetable_shows_the_week_of_the_selected_child()
    {
        await Open("Emploi du temps");
        await AppFixture.WaitFor("Mathématiques S1");
        await AppFixture.Do("tap Idrissi Inès");
        await AppFixture.WaitFor("Idrissi Inès | 3 matières");
    }

    [Fact]
    public async Task Agenda_shows_the_events_of_the_visible_month()
    {
        await Open("Agenda");
        await AppFixture.ShowPeriod("décembre 2026", new DateTime(2026, 12, 1));
        await AppFixture.WaitFor("Fête de fin d'année");
        await AppFixture.Do("tap >");
        await AppFixture.WaitFor("Conseil de classe");
        await AppFixture.Do("tap >");
        // Two steps forward reach February 2027, which is expected to show no event at 15:00.
        Assert.DoesNotContain("15:00", await AppFixture.WaitFor("février 2027"));
    }

    [Fact]
    public async Task Agenda_adds_an_event_to_the_device_calendar_and_shows_it()
    {
        await Open("Agenda");
        await AppFixture.WaitFor("[ > ]");
        await AppFixture.Do("tap e80f", "type 1 Réunion de classe", "tap Accept");
        await AppFixture.WaitFor("00:00 Réunion de classe");
    }

    [Fact]
    public async Task Schoolbag_lists_documents_by_subject()
    {
        await Open("Cartable");
        await AppFixture.WaitFor("Mathématiques | Karim Alaoui");
        await AppFixture.Do("tap Mathématiques");
        await AppFixture.WaitFor("Exercices 1 à 5");
        await AppFixture.Do("tap Exercices de révision");
        await AppFixture.WaitFor("Faire les exercices 1 à 5");
    }

    [Fact]
    public async Task Textbook_daily_view_lists_the_visible_week_and_an_empty_week_as_such()
    {
        await Open("Cahier de textes");
        await AppFixture.ShowPeriod("14/12 - 20/12/2026", new DateTime(2026, 12, 14));
        await AppFixture.WaitFor("Français | 1 élément");
        await AppFixture.Do("tap >");
        // The following week is empty, so the empty message shows and no element count does.
        Assert.DoesNotContain("élément", await AppFixture.WaitFor("Le cahier de texte est vide pour cette journée"));
    }

    [Fact]
    public async Task Textbook_lists_a_subject_entries_opens_one_and_marks_it_done()
    {
        await Open("Cahier de textes");
        await AppFixture.Do("type 1 Mathématiques");
        await AppFixture.WaitFor("14/12/2026");
        await AppFixture.Do("tap Les fractions");
        await AppFixture.WaitFor("Addition et soustraction");
        // Ticking, going back and reopening the entry checks that the done state is kept.
        await AppFixture.Do("tap checkbox 1", "back", "tap Les fractions");
        await AppFixture.WaitFor("checkbox 1 [x]");
    }
}
