/*
 * Each test opens its own SQLite file, lets DatabaseInitializer prepare it, then drives one or two
 * repositories through a fixed call sequence and asserts every MessageProcessResult, tracing how
 * unread items move the counts.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Repositories;
using SQLite;

namespace selvaRex.Mobile.Tests;

// The repositories' rules the queue jobs rest on, on a real SQLite file opened as LibImpl opens it.
public class RepositoryTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets fresh ids.
    /// </summary>
    readonly Guid sub = Guid.NewGuid(), student = Guid.NewGuid();

    static async Task<SQLiteAsyncConnection> Open()
    {
        // A new temporary subdirectory per call keeps each test's database apart from the others.
        var db = new SQLiteAsyncConnection(new SQLiteConnectionString(Path.Combine(Directory.CreateTempSubdirectory("selvarex-db").FullName, "data.db3"), true, "<database-key>", null, null, null));
        await DatabaseInitializer.Initialize(db);
        return db;
    }

    /// <summary>
    /// Only the code and the read state vary, which lets a repeated Update with the same arguments
    /// expect NoChanges.
    /// </summary>
    static LinkModel Link(int code, bool unread) => new() { Code = code, Title = new Language("t"), Category = new LinkCategory { Code = 1, Name = new Language("c") }, Unread = unread };

    [Fact]
    public async Task Links_keep_their_read_state_and_count_deletes_by_code()
    {
        var links = new LinksRepository(await Open());
        Assert.Equal(MessageProcessResult.Changes(1), await links.Update(sub, Link(1, true)));
        Assert.Equal(MessageProcessResult.Changes(1), await links.UpdateUnread(sub, "1"));
        Assert.Equal(MessageProcessResult.NoChanges, await links.UpdateUnread(sub, "1"));
        // Link 1 is sent again as unread after it was read, yet NoChanges is expected: the stored
        // read state survives an update.
        Assert.Equal(MessageProcessResult.NoChanges, await links.Update(sub, Link(1, true)));
        await links.Update(sub, Link(2, true));
        // Deleting a link that is still unread expects Changes(-1); link 1, already read, expects
        // NoChanges on the next line.
        Assert.Equal(MessageProcessResult.Changes(-1), await links.Delete(sub, 2));
        Assert.Equal(MessageProcessResult.NoChanges, await links.Delete(sub, 1));
        await links.Update(sub, Link(3, false));
        // Link 3 was stored as read, so clearing the subscription expects Zero.
        Assert.Equal(MessageProcessResult.Zero, await links.DeleteAll(sub));
        Assert.False(await links.HasLinks(sub));
    }

    static Note Grade(int controle, int matiere) => new()
    {
        Year = "2025", Periode = new(1, "S1"), Examen = new(2, "Contrôle"), Controle = new(controle, "C" + controle),
        Matiere = new(matiere, "M" + matiere, null), Value = 12, Unread = true,
    };

    [Fact]
    public async Task Notes_count_unreads_by_exam_key_and_delete_by_partial_key()
    {
        var notes = new NoteRepository(await Open(), null);
        Assert.Equal(MessageProcessResult.Changes(3), await notes.Update(sub, student, [Grade(1, 1), Grade(2, 1), Grade(1, 2)], null));
        Assert.Equal(MessageProcessResult.NoChanges, await notes.Update(sub, student, [Grade(1, 1)], null));
        Assert.Equal(MessageProcessResult.Changes(-1), await notes.Delete(sub, student, "1.2.2.1", "2025"));
        Assert.Equal(MessageProcessResult.Changes(-1), await notes.Delete(sub, student, "1.2.1.2", "2025"));
        Assert.Equal(MessageProcessResult.NoChanges, await notes.Delete(sub, student, "1.2", "2024"));
        // Only Grade(1, 1) remains here; the unread key is student.year.period.exam.
        Assert.Equal(MessageProcessResult.Changes(1), await notes.UpdateUnread(sub, $"{student}.2025.1.2"));
        Assert.Equal(MessageProcessResult.NoChanges, await notes.UpdateUnread(sub, $"{student}.2025.1.2"));
        // The period alone as a key deletes the now read Grade(1, 1), hence NoChanges, and the
        // next Update adds it back as new.
        Assert.Equal(MessageProcessResult.NoChanges, await notes.Delete(sub, student, "1", "2025"));
        Assert.Equal(MessageProcessResult.Changes(1), await notes.Update(sub, student, [Grade(1, 1)], null));
        Assert.Equal(MessageProcessResult.Zero, await notes.DeleteAll(sub, student));
        Assert.Empty(await notes.GetYears(sub, student));
    }

    [Fact]
    public async Task Unread_counts_are_per_subscription()
    {
        var db = await Open();
        var circulars = new CircularRepository(db, null, null, null);
        var schoolbag = new SchoolbagRepository(db, null, null, null);
        var uid = Guid.NewGuid();
        await circulars.Update(sub, new Circular { Code = 1, Unread = true });
        await circulars.Update(sub, new Circular { Code = 2, Unread = false });
        // Neither this circular, under another subscription, nor the read circular 2 may reach the
        // count for sub.
        await circulars.Update(Guid.NewGuid(), new Circular { Code = 3, Unread = true });
        await schoolbag.Update(sub, student, new Schoolbag { UId = uid, Type = new() { Code = 1, Name = new("Devoir") }, Unread = true });
        Assert.Equal((1, 1), (await circulars.UnreadsCount(sub), await schoolbag.UnreadCount(sub)));
        Assert.Equal(MessageProcessResult.Changes(1), await schoolbag.UpdateUnread(sub, uid.ToString()));
        Assert.Equal(0, await schoolbag.UnreadCount(sub));
    }
}
