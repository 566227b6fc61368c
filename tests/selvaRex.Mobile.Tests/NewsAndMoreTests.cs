/*
 * Covers the remaining features: news, circulars, notices, links, payments, online payment,
 * contact, about, the feature pages and push notifications. Effects the screen doesn't show, such
 * as sharing a file, opening a link, a toast or a notification, are read from the console output
 * AppFixture captures, through Printed. Items the school pushes are posted to the server's
 * /admin/items/{kind} and reach the app through the server; read receipts coming back are checked
 * with AssertReceived.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace selvaRex.Mobile.Tests;

[Collection("app")]
public class NewsAndMoreTests(AppFixture app)
{
    const string Salma = "Chraibi Salma";
    /// <summary>
    /// Default options use no naming policy, so the posted bodies keep their PascalCase names
    /// instead of the camelCase that PostAsJsonAsync uses without options.
    /// </summary>
    static readonly System.Text.Json.JsonSerializerOptions Pascal = new();

    static async Task<Match> Printed(string pattern)
    {
        // Checks at once, then every 200 ms for up to 150 rounds, 30 s. The whole output since the
        // fixture started is searched, so text printed by earlier tests matches too.
        for (var i = 0; i < 150; i++, await Task.Delay(200))
            if (Regex.Match(AppFixture.Output.ToString(), pattern) is { Success: true } m) return m;
        throw new Xunit.Sdk.XunitException($"'{pattern}' not printed");
    }

    [Fact]
    public async Task News_lists_articles_with_their_category_opens_one_likes_it_and_shares_its_pdf()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("tap e80b");
        await AppFixture.WaitFor("Vie scolaire");
        await AppFixture.Do("tap Tournoi sportif");
        await AppFixture.WaitFor("remportent le tournoi");
        // Liking, then sharing the article's PDF through e804, which prints the shared file's
        // path.
        await AppFixture.Do("tap J'aime", "tap e804");
        await Printed(@"share file .*Tournoi sportif\.pdf");
        // A news item pushed without a category is stored and listed.
        var uid = Guid.NewGuid();
        // A fresh Guid as the key makes each run add a new item; the body has no Category.
        await app.Admin.PostAsJsonAsync("/admin/items/News", new { Key = uid.ToString(), Body = new { UId = uid, Date = DateTime.Now, Unread = true,
            Content = new[] { new { Lang = 1, Title = "Sortie au musée", Description = "Visite", Author = "Direction", Content = "<p>Visite</p>" } } } }, Pascal);
        // Going back to the list shows the pushed item among the stored ones.
        await AppFixture.Do("back");
        await AppFixture.WaitFor("Sortie au musée");
    }

    [Fact]
    public async Task A_circular_opens_with_its_downloaded_html_and_sends_its_read_receipt()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("flyout", "tap Circulaires");
        await AppFixture.WaitFor("Menu de la cantine");
        await AppFixture.Do("tap Vacances d'hiver");
        await AppFixture.WaitFor("<h2>Vacances d'hiver</h2>");
        // The circular's read receipt reaches the server as Type 201 with its key "1".
        await app.AssertReceived(r => (int)r["Type"]! == 201 && (string?)r["Key"] == "1");
    }

    [Fact]
    public async Task Notices_list_by_category_and_open_one()
    {
        await AppFixture.SignIn(Salma, "eleve2", "Eleve2#2026");
        await AppFixture.Do("flyout", "tap Avis");
        await AppFixture.WaitFor("Comportement");
        await AppFixture.Do("tap Bon comportement");
        // The opened notice shows its relative age, "il y a …".
        await AppFixture.WaitFor("il y a");
        // A pushed delete-all, which carries no key, empties the child's list on the open page.
        await AppFixture.SignIn();
        await AppFixture.Do("flyout", "tap Avis", "tap Idrissi Inès");
        await AppFixture.WaitFor("Bon comportement");
        await app.Admin.PostAsJsonAsync("/admin/items/Notices", new { StudentId = "000003ea-0000-0000-0000-000000000000", Operation = 5 }, Pascal);
        // The list is emptied while the page stays open, with no navigation.
        await AppFixture.WaitFor("Aucune notice");
    }

    [Fact]
    public async Task Links_open_through_the_launcher()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("tap e839");
        await AppFixture.WaitFor("Espace numérique");
        await AppFixture.Do("tap Bibliothèque en ligne");
        // The launcher prints each address it opens as "(open …)".
        await Printed(@"\(open https://school\.example/biblio\)");
    }

    [Fact]
    public async Task Payments_show_summaries_periods_and_history_and_refresh()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("flyout", "tap Paiements");
        // The summary row's figures add up: 9.400 + 5.300 = 14.700 dhs; the unescaped dot in the
        // pattern matches any separator.
        Assert.Matches(@"Total \| 14.700 dhs \| 9.400 dhs \| 5.300 dhs", await AppFixture.WaitFor("Total"));
        await AppFixture.Do("tap Mensualités");
        Assert.Matches(@"Trimestre 2 \| 7.300 dhs \| 2.000 dhs", await AppFixture.WaitFor("Trimestre 2"));
        // e815 refreshes the page, then the Règlements tab lists the payment history.
        await AppFixture.Do("tap e815", "tap Règlements");
        Assert.Matches(@"R-2026-0154 \| 2.000 dhs", await AppFixture.WaitFor("R-2026-0154"));
    }

    [Fact]
    public async Task Pay_online_copies_the_reference_and_opens_the_payment_address()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("flyout", "tap Paiement en ligne");
        await AppFixture.WaitFor("IDR-4821");
        // Holding the reference copies it, which the toast reports.
        await AppFixture.Do("hold IDR-4821", "tap Procéder au paiement");
        await Printed("Toast: La référence de paiement a été copiée");
        // The trailing slash of the payment address is optional in the pattern.
        await Printed(@"\(open https://pay\.school\.example/?\)");
    }

    [Fact]
    public async Task Contact_shows_the_stored_html_and_the_other_public_items_open_outside()
    {
        await AppFixture.SignIn();
        // Four taps from home open the contact page and the public items that the printed lines
        // below check.
        await AppFixture.Do("tap e836", "tap f031", "tap f301", "tap e81d");
        await AppFixture.WaitFor("12 rue des Écoles");
        // The map coordinate may print with a dot or a comma as decimal separator.
        await Printed(@"\(open map 33[.,]5731");
        await Printed(@"\(open https://facebook\.example/school\)");
    }

    [Fact]
    public async Task About_shows_the_version_and_opens_the_vendor_link()
    {
        await AppFixture.SignIn();
        await AppFixture.Do("tap e81e");
        await AppFixture.WaitFor("Version 1.0.0");
        await AppFixture.Do("tap Nexsoft");
        await Printed(@"\(open https://vendor\.example/?\)");
    }

    [Fact]
    public async Task Gallery_canteen_transport_and_meet_open_with_their_feature_titles()
    {
        await AppFixture.SignIn(Salma, "eleve2", "Eleve2#2026");
        // Each feature page opened from the flyout must show its title as the page header.
        foreach (var title in new[] { "Album photo", "Cantine", "Transport", "Classe virtuelle" })
        {
            await AppFixture.Do("flyout", "tap " + title);
            await AppFixture.WaitFor($"==== {title} ====");
        }
    }

    [Fact]
    public async Task A_pushed_circular_shows_a_notification_whose_tap_opens_it_and_an_unknown_one_is_said()
    {
        await AppFixture.SignIn();
        // Code 50 and key "50" make a circular the seeded ones don't have, so its notification can
        // be told apart.
        await app.Admin.PostAsJsonAsync("/admin/items/Circulars", new { Key = "50", Body = new { Code = 50, Date = DateTime.Now, Title = "Kermesse", Type = 1, Content = "PHA+RsOqdGU8L3A+", Unread = true } }, Pascal);
        // Captures the notification id the app printed, to tap it below.
        var id = (await Printed(@"Notification (\d+): Circulaires — Kermesse")).Groups[1].Value;
        // An unknown id is tried first; the app must say so and still open the real one
        // afterwards.
        await AppFixture.Do("notification 999", "notification " + id);
        await AppFixture.WaitFor("<p>Fête</p>");
        // Checked last, since Printed searches all the output printed so far.
        await Printed("No notification 999");
    }

    [Fact]
    public async Task Tapping_a_notice_notification_logs_into_its_account_and_opens_it()
    {
        // Salma's account is added first, then the parent's opened, so the notice pushed for
        // another student arrives while her account is not the current one.
        await AppFixture.SignIn(Salma, "eleve2", "Eleve2#2026");
        await AppFixture.SignIn();
        await app.Admin.PostAsJsonAsync("/admin/items/Notices", new { StudentId = "000003eb-0000-0000-0000-000000000000", Key = "1060.1060",
            Body = new { Code = 1060, Date = DateTime.Now, Category = new { Code = 1, Name = new { French = "Comportement" }, Color = "#FF9800" }, Content = "Retard répété.", Unread = true } }, Pascal);
        var id = (await Printed(@"Notification (\d+): [^\n]*Retard répété")).Groups[1].Value;
        await AppFixture.Do("notification " + id);
        await AppFixture.WaitFor("Retard répété.");
        await AppFixture.Do("flyout");
        // Salma's name in the flyout shows that tapping the notification switched to her account.
        await AppFixture.WaitFor(Salma);
        await AppFixture.Do("flyout");
        // The receipt's key is "1060", not the posted "1060.1060".
        await app.AssertReceived(r => (int)r["Type"]! == 202 && (string?)r["Key"] == "1060");
    }
}
