using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using SQLite;
using System.Diagnostics;

namespace selvaRex.Mobile.Lib.Repositories;

/// <summary>
/// Grades live as Note rows, one per SubscriptionId, StudentId, Year, Periode, Examen, Controle and
/// Matiere; the labels of those codes live in Note_Periode, Note_Examen, Note_Controle and Note_Matiere.
/// Read receipts and UpdateUnread use the key "studentId.year.periode.examen".
/// </summary>
public class NoteRepository
{
    private readonly SQLiteAsyncConnection conn;
    private readonly SchoolQueueService schoolQueueService;

    public NoteRepository(SQLiteAsyncConnection database, SchoolQueueService schoolQueueService)
    {
        conn = database;
        this.schoolQueueService = schoolQueueService;
    }

    public async Task<IEnumerable<string>> GetYears(Guid sub, Guid studentId)
    {
        return await conn.QueryScalarsAsync<string>("SELECT DISTINCT Year FROM Note WHERE SubscriptionId = ? AND StudentId = ? ORDER BY Year DESC", sub, studentId);
    }

    public async Task<IEnumerable<NoteParamItem>> GetPeriodes(Guid sub, Guid studentId, string year)
    {
        return await conn.QueryAsync<NoteParamItem>("SELECT DISTINCT p.Code, p.Label FROM Note n INNER JOIN Note_Periode p ON p.Code = n.Periode " +
            "WHERE n.SubscriptionId = ? AND n.StudentId = ? AND n.Year = ? ORDER BY p.Code", sub, studentId, year);
    }

    public async Task<IEnumerable<NoteParamItem>> GetExamens(Guid sub, Guid studentId, string year, int periode)
    {
        return await conn.QueryAsync<NoteParamItem>("SELECT DISTINCT e.Code, e.Label FROM Note n INNER JOIN Note_Examen e ON e.Code = n.Examen " +
            "WHERE n.SubscriptionId = ? AND n.StudentId = ? AND n.Year = ? AND n.Periode = ? ORDER BY e.Code", sub, studentId, year, periode);
    }

    /// <summary>
    /// The grades of one exam, by subject then test order. Unread ones are marked read and the
    /// school is told with the key "studentId.year.periode.examen".
    /// </summary>
    public async Task<IEnumerable<NoteControle>> GetList(Guid sub, Guid studentId, string year, int periode, int examen)
    {
        var notes = await conn.QueryAsync<NoteDto>("SELECT * FROM Note WHERE SubscriptionId = ? AND StudentId = ? AND Year = ? AND Periode = ? AND Examen = ? " +
            "ORDER BY Matiere, ControleOrder, Controle", sub, studentId, year, periode, examen);
        if (notes.Count == 0) return Enumerable.Empty<NoteControle>();

        var matieres = (await conn.QueryAsync<NoteMatiereDto>("SELECT * FROM Note_Matiere")).ToDictionary(x => x.Code, x => x.Label);
        var controles = (await conn.QueryAsync<NoteControleDto>("SELECT * FROM Note_Controle")).ToDictionary(x => x.Code, x => x.Label);

        if (notes.Any(x => x.Unread))
        {
            await conn.ExecuteAsync("UPDATE Note Set Unread = false WHERE SubscriptionId = ? AND StudentId = ? AND Year = ? AND Periode = ? AND Examen = ?",
                sub, studentId, year, periode, examen);
            schoolQueueService.Post(MobileMessageType.ReadNotes, $"{studentId}.{year}.{periode}.{examen}");
        }

        return notes.Select(n => new NoteControle(matieres.GetValueOrDefault(n.Matiere) ?? string.Empty,
            controles.GetValueOrDefault(n.Controle) ?? string.Empty, n.Value, n.Appreciation)).ToList();
    }

    public async Task<MessageProcessResult> DeleteAll(Guid sub, Guid studentId)
    {
        try
        {
            await conn.ExecuteAsync("DELETE FROM Note Where SubscriptionId = ? And StudentId = ?", sub, studentId);
            return MessageProcessResult.Zero;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    /// <summary>
    /// The key is "periode.examen.controle.matiere" and the tag is the year. A key with fewer
    /// parts deletes every grade under the parts given.
    /// </summary>
    public async Task<MessageProcessResult> Delete(Guid sub, Guid studentId, string key, string? tag)
    {
        try
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(tag))
                return MessageProcessResult.NoChanges;

            var parts = key.Split('.');
            if (parts.Length > 4 || !parts.All(p => int.TryParse(p, out _)))
                return MessageProcessResult.NoChanges;

            var columns = new[] { "Periode", "Examen", "Controle", "Matiere" };
            var where = "SubscriptionId = ? And StudentId = ? And Year = ?" + string.Concat(parts.Select((_, i) => $" And {columns[i]} = ?"));
            var args = new object[] { sub, studentId, tag }.Concat(parts.Select(p => (object)int.Parse(p))).ToArray();

            var unreads = await conn.ExecuteScalarAsync<int>("select count(*) from Note Where Unread = true And " + where, args);
            await conn.ExecuteAsync("DELETE FROM Note Where " + where, args);
            return unreads > 0 ? MessageProcessResult.Changes(-unreads) : MessageProcessResult.NoChanges;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    /// <summary>
    /// Inserts or updates each grade by its key. A stored grade keeps its local Unread state; a new
    /// one takes unread when it is given.
    /// </summary>
    public async Task<MessageProcessResult> Update(Guid sub, Guid studentId, IEnumerable<Note> notes, bool? unread)
    {
        try
        {
            var unreads = 0;
            foreach (var n in notes)
            {
                if (n.Periode != null) await conn.InsertOrReplaceAsync(new NotePeriodeDto(n.Periode));
                if (n.Examen != null) await conn.InsertOrReplaceAsync(new NoteExamenDto(n.Examen));
                if (n.Controle != null) await conn.InsertOrReplaceAsync(new NoteControleDto(n.Controle));
                if (n.Matiere != null) await conn.InsertOrReplaceAsync(new NoteMatiereDto(n.Matiere));

                var dto = new NoteDto(sub, studentId, n);
                var id = await conn.FindWithQueryAsync<UnreadId>("SELECT Id, Unread FROM Note WHERE SubscriptionId = ? And StudentId = ? And Year = ? " +
                    "And Periode = ? And Examen = ? And Controle = ? And Matiere = ?", sub, studentId, dto.Year, dto.Periode, dto.Examen, dto.Controle, dto.Matiere);
                if (id == null)
                {
                    dto = dto with { Unread = unread ?? n.Unread };
                    await conn.InsertAsync(dto);
                    if (dto.Unread) unreads++;
                }
                else
                {
                    await conn.ExecuteAsync("UPDATE Note Set ControleOrder = ?, Value = ?, Appreciation = ? WHERE Id = ?",
                        n.ControleOrder, n.Value, n.Appreciation, id.Id);
                }
            }
            return unreads > 0 ? MessageProcessResult.Changes(unreads) : MessageProcessResult.NoChanges;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    /// <summary>
    /// The key is "studentId.year.periode.examen"; every grade of that exam is marked read.
    /// </summary>
    internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string? key)
    {
        var parts = key?.Split('.');
        if (parts == null || parts.Length != 4 || !Guid.TryParse(parts[0], out var studentId)
            || !int.TryParse(parts[2], out var periode) || !int.TryParse(parts[3], out var examen))
            return MessageProcessResult.NoChanges;

        const string where = " WHERE SubscriptionId = ? And StudentId = ? And Year = ? And Periode = ? And Examen = ?";
        var unreads = await conn.ExecuteScalarAsync<int>("select count(*) from Note" + where + " And Unread = true", sub, studentId, parts[1], periode, examen);
        if (unreads == 0)
            return MessageProcessResult.NoChanges;

        await conn.ExecuteAsync("UPDATE Note Set Unread = false" + where, sub, studentId, parts[1], periode, examen);
        return MessageProcessResult.Changes(unreads);
    }
}
