/*
 * Drives the messages screens of the parent's account: searching the inbox and outbox, deleting by
 * swipe, opening attachments, and sending messages, document requests and appointment requests.
 * What must reach the server is checked in its /admin/data dump, and what the school sends back is
 * posted through /admin/items. Each test starts from OpenMessages, or OpenNew on top of it, so it
 * opens the inbox whatever the previous test left.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace selvaRex.Mobile.Tests;

[Collection("app")]
public class MessagesTests(AppFixture app)
{
    static async Task OpenMessages()
    {
        while (!AppFixture.Output.ToString().Contains("==== PublicPage")) await Task.Delay(200);
        await AppFixture.SignIn();
        await AppFixture.Do("flyout", "tap Messages");
        // A seeded inbox subject shows that the list has loaded.
        await AppFixture.WaitFor("Réunion parents-professeurs");
    }

    // The toolbar's (e82c) once the inbox, whose rows show the same glyph, is filtered empty.
    static async Task OpenNew(string button)
    {
        await OpenMessages();
        // The button's text then picks which form opens.
        await AppFixture.Do("type 1 zzz", "tap e82c", "tap " + button);
    }

    [Fact]
    public async Task The_lists_filter_by_search_and_a_swiped_outbox_message_is_deleted()
    {
        await OpenMessages();
        await AppFixture.Do("type 1 réunion");
        // The search keeps only subjects matching réunion, in any case and with the accent.
        Assert.DoesNotContain("Rendez-vous avec la direction", AppFixture.Screen);
        // Swiping an outbox row shows its e825 action, which deletes it.
        await AppFixture.Do("tap Envoyés", "swipe Absence de Yassine", "tap e825");
        // Deletion may take a moment, so the screen is polled for up to 50 × 200 ms, 10 s.
        for (var i = 0; i < 50 && AppFixture.Screen.Contains("Absence de Yassine"); i++) await Task.Delay(200);
        Assert.DoesNotContain("Absence de Yassine", AppFixture.Screen);
    }

    [Fact]
    public async Task A_received_attachment_opens_in_the_viewer()
    {
        await OpenMessages();
        await AppFixture.Do("tap Réunion parents-professeurs", "tap convocation.pdf");
        // The viewer shows the document with its size in bytes; the outbox case below opens an
        // 8-character file as "(document 8 o)".
        await AppFixture.WaitFor("(document 29 o)");
    }

    [Fact]
    public async Task A_picked_pdf_is_sent_to_the_server_and_opens_from_the_outbox()
    {
        File.WriteAllText(Path.Combine(app.Folder, "bulletin.pdf"), "%PDF-1.4");
        // The path is given to the app through SELVAREX_PICK as the file it picks; the variable
        // stays set for the rest of the process.
        Environment.SetEnvironmentVariable("SELVAREX_PICK", Path.Combine(app.Folder, "bulletin.pdf"));
        await OpenNew("Nouveau message");
        // Fields 1 and 2 are the subject and the recipient; PDF attaches the picked file.
        await AppFixture.Do("type 1 Bulletin signé", "type 2 M. Karim Alaoui", "tap PDF", "tap Send");
        await AppFixture.WaitFor("Bulletin signé");
        await AppFixture.Do("tap Envoyés", "tap Bulletin signé", "tap bulletin.pdf");
        await AppFixture.WaitFor("(document 8 o)");
        // The file's content must be in the server's stored data, not only in the local outbox.
        Assert.Contains("JVBERi0xLjQ=", await app.Admin.GetStringAsync("/admin/data"));
    }

    [Fact]
    public async Task Reading_an_appointment_shows_its_summary_and_sends_the_read_receipt()
    {
        await OpenMessages();
        await AppFixture.Do("tap Rendez-vous avec la direction");
        await AppFixture.WaitFor("Rendez-vous confirmé le");
        await AppFixture.WaitFor("Votre rendez-vous est confirmé.");
        // Polls up to 10 s for the read receipt, stored by the server with Type 200.
        for (var i = 0; i < 50 && !(await app.Admin.GetStringAsync("/admin/data")).Contains("\"Type\": 200"); i++) await Task.Delay(200);
        Assert.Contains("\"Type\": 200", await app.Admin.GetStringAsync("/admin/data"));

        // Read once, a message without attachments opens again offline.
        await AppFixture.Do("back");
        // A file named airplane-mode in the app's data folder, the "app" subfolder AppFixture
        // gives through SELVAREX_DATA, takes the app offline; finally removes it so later tests
        // run online.
        var offline = Path.Combine(app.Folder, "app", "airplane-mode");
        File.WriteAllText(offline, "");
        try
        {
            await AppFixture.Do("tap Rendez-vous avec la direction");
            await AppFixture.WaitFor("Rendez-vous confirmé le");
        }
        finally
        {
            File.Delete(offline);
        }
    }

    [Fact]
    public async Task A_message_without_subject_stays_then_one_sent_shows_in_the_outbox_and_on_the_server()
    {
        await OpenNew("Nouveau message");
        await AppFixture.Do("type 2 M. Karim Alaoui", "type 3 Ci-joint le document.", "tap Send");
        // Without a subject, Send leaves the new-message form open.
        await AppFixture.WaitFor("==== Nouveau message");
        await AppFixture.Do("type 1 Cahier de texte", "tap Send");
        await AppFixture.WaitFor("Cahier de texte");
        // The sent message must reach the server from mobile-queue as Type 100 with this subject.
        await app.AssertReceived(r => (int)r["Type"]! == 100 && (string?)r["Body"]?["Subject"] == "Cahier de texte");
    }

    [Fact]
    public async Task A_document_request_is_posted_like_a_message()
    {
        await OpenNew("Demande d'attestation");
        // Field 1 is the subject and field 3 takes the child's name; e80d sends.
        await AppFixture.Do("type 1 Attestation de paiement", "type 3 Inès", "tap e80d");
        await AppFixture.WaitFor("Attestation de paiement");
        // The Envoyés tab showing means the app has gone back to the lists.
        await AppFixture.WaitFor("Envoyés");
    }

    [Fact]
    public async Task An_appointment_without_subject_stays_then_is_sent()
    {
        await OpenNew("Demande de rendez-vous");
        await AppFixture.Do("tap e80d");
        // Without a subject the request form stays open.
        await AppFixture.WaitFor("==== Demande de rendez-vous");
        await AppFixture.Do("type 1 Suivi de Yassine", "tap e80d");
        await AppFixture.WaitFor("Suivi de Yassine");
        await AppFixture.WaitFor("Envoyés");
    }

    [Fact]
    public async Task The_schools_answer_to_an_appointment_shows_on_the_message()
    {
        await OpenMessages();
        // The response is tied to the seeded appointment by MessageId and carries its location,
        // date and status.
        var body = JsonNode.Parse("""{"MessageId":"0000138a-0000-0000-0000-000000000000","Type":1,"Appointment":{"Location":"Salle 12","Date":"2027-01-16T09:00:00","Status":1}}""");
        await app.Admin.PostAsJsonAsync("/admin/items/MessageResponse", new { SubscriptionId = "d1c4e7a2-0b3f-4e59-8c21-6a7d9e0f1b01", Body = body });
        // A fixed wait covers the server's publish delay, 100 ms from AppFixture, and the app's
        // handling before the message is opened.
        await Task.Delay(1500);
        await AppFixture.Do("tap Rendez-vous avec la direction");
        await AppFixture.WaitFor("à Salle 12");
    }
}
