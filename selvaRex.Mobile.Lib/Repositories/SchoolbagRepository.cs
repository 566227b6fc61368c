using selvaRex.Mobile.Lib.IServices;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Microsoft.Maui.Networking;
using Nexsoft.Mobile.Framework.Exceptions;
using SQLite;
using System.Diagnostics;

namespace selvaRex.Mobile.Lib.Repositories;

/// <summary>
/// Course documents live as Schoolbag rows keyed by SubscriptionId, StudentId and UId, with their
/// attachments in Schoolbag_Document and their content files in the subscription's "schoolbag" folder.
/// </summary>
public class SchoolbagRepository
{
    private const string FolderName = StorageService.Folders.Schoolbag;

    private readonly SQLiteAsyncConnection conn;
    private readonly SchoolQueueService schoolQueueService;
    private readonly IDownloadFileService downloadService;
    private readonly IConnectivity connectivity;

    public SchoolbagRepository(SQLiteAsyncConnection database, SchoolQueueService schoolQueueService, IDownloadFileService downloadService, IConnectivity connectivity)
    {
        conn = database;
        this.schoolQueueService = schoolQueueService;
        this.downloadService = downloadService;
        this.connectivity = connectivity;
    }

    private static string getContentFileName(Guid uid, Guid studentId) => $"h-{uid:N}-{studentId:N}";
    private static string getAttachmentFileName(Guid id, Guid studentId) => $"a-{id:N}-{studentId:N}";

    public async Task<IEnumerable<SchoolbagType>> GetAllTypes()
    {
        return (await conn.QueryAsync<SchoolbagTypeDto>("SELECT * FROM Schoolbag_Type ORDER BY Code")).Select(x => new SchoolbagType(x));
    }

    public async Task<IEnumerable<Periode>> GetAllPeriodes()
    {
        return (await conn.QueryAsync<PeriodeDto>("SELECT * FROM Periode ORDER BY Code")).Select(x => new Periode(x));
    }

    public async Task<int> UnreadCount(Guid sub)
    {
        try
        {
            return await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Schoolbag WHERE SubscriptionId = ? AND Unread = true", sub);
        }
        catch (Exception)
        {
            return 0;
        }
    }

    private const string InfoSql = "SELECT s.*, (SELECT COUNT(*) FROM Schoolbag_Document d WHERE d.SchoolbagId = s.Id) AS DocumentsCount FROM Schoolbag s ";

    /// <summary>
    /// Newest first.
    /// </summary>
    public async Task<IEnumerable<SchoolbagInfo>> GetList(Guid sub, Guid studentId, int matiere)
    {
        var items = await conn.QueryAsync<SchoolbagInfoDto>(InfoSql + "WHERE s.SubscriptionId = ? AND s.StudentId = ? AND s.Matiere = ? ORDER BY s.Date DESC", sub, studentId, matiere);
        return await ToInfos(items);
    }

    /// <summary>
    /// The entry with this UId in the subscription, or null.
    /// </summary>
    public async Task<SchoolbagInfo?> GetInfo(Guid sub, Guid uid)
    {
        var items = await conn.QueryAsync<SchoolbagInfoDto>(InfoSql + "WHERE s.SubscriptionId = ? AND s.UId = ? LIMIT 1", sub, uid);
        return (await ToInfos(items)).SingleOrDefault();
    }

    private async Task<List<SchoolbagInfo>> ToInfos(List<SchoolbagInfoDto> items)
    {
        if (items.Count == 0) return [];
        var periodes = (await GetAllPeriodes()).ToDictionary(x => x.Code);
        var types = (await GetAllTypes()).ToDictionary(x => x.Code);
        var categories = (await conn.QueryAsync<SchoolbagCategoryDto>("SELECT * FROM Schoolbag_Category")).ToDictionary(x => x.Code, x => new SchoolbagCategory(x));
        return items.Select(x => new SchoolbagInfo(x,
            periodes.GetValueOrDefault(x.Periode) ?? new Periode { Code = x.Periode },
            types.GetValueOrDefault(x.Type) ?? new SchoolbagType { Code = x.Type },
            x.Category is int c ? categories.GetValueOrDefault(c) : null)).ToList();
    }

    public async Task<IEnumerable<(Guid student, int count)>> GetCountByStudent(Guid sub)
    {
        return await conn.QueryAsync<(Guid student, int count)>("select StudentId student, count(*) count from Schoolbag where SubscriptionId = ? GROUP BY StudentId", sub);
    }

    /// <summary>
    /// One entry per subject and teacher of the student, with its counts.
    /// </summary>
    public async Task<IEnumerable<SchoolbagSummary>> GetSummaries(Guid sub, Guid studentId)
    {
        var list = await conn.QueryAsync<SchoolbagSummaryDto>("SELECT Matiere, Teacher, COUNT(*) Count, SUM(CASE Unread WHEN TRUE THEN 1 ELSE 0 END) Unread, " +
            "SUM(CASE NotDone WHEN TRUE THEN 1 ELSE 0 END) NotDone FROM Schoolbag WHERE SubscriptionId = ? AND StudentId = ? GROUP BY Matiere, Teacher", sub, studentId);
        var matieres = (await conn.QueryAsync<MatiereDto>("SELECT * FROM Matiere")).ToDictionary(x => x.Code, x => new Subject(x));
        return list.Select(x => new SchoolbagSummary(x, matieres.GetValueOrDefault(x.Matiere) ?? new Subject { Code = x.Matiere })).ToList();
    }

    public async Task<SchoolbagModel?> Get(Guid sub, Guid studentId, Guid uid)
    {
        var id = await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Schoolbag WHERE SubscriptionId = ? AND StudentId = ? AND UId = ?", sub, studentId, uid);
        return id == null ? null : await Get(id.Value);
    }

    /// <summary>
    /// Downloads the content when it is not stored yet (InternetConnectionException when offline),
    /// marks the entry read and tells the school with its UId.
    /// </summary>
    public async Task<SchoolbagModel?> Get(Guid id)
    {
        var item = await conn.FindAsync<SchoolbagDto>(id);
        if (item == null) return null;
        var sub = item.SubscriptionId;

        if ((!item.IsDownloaded || !await StorageService.FileExists(sub, FolderName, getContentFileName(item.UId, item.StudentId))) && !string.IsNullOrEmpty(item.DownloadUrl))
        {
            if (connectivity.NetworkAccess != NetworkAccess.Internet) throw new InternetConnectionException();
            var data = await downloadService.DownloadFileAsObjectAsync<Schoolbag>(item.DownloadUrl, CancellationToken.None, true);
            if (data != null)
            {
                await DeleteAttachments(sub, item.StudentId, id);
                await SaveContent(sub, item.StudentId, id, item.UId, data);
                await conn.ExecuteAsync("UPDATE Schoolbag Set IsDownloaded = true WHERE Id = ?", id);
            }
        }

        if (item.Unread)
        {
            await conn.ExecuteAsync("UPDATE Schoolbag Set Unread = false WHERE Id = ?", id);
            schoolQueueService.Post(MobileMessageType.ReadSchoolbag, item.UId.ToString());
        }

        var type = await conn.FindAsync<SchoolbagTypeDto>(item.Type);
        var category = item.Category is int c ? await conn.FindAsync<SchoolbagCategoryDto>(c) : null;
        var matiere = await conn.FindAsync<MatiereDto>(item.Matiere);
        var periode = await conn.FindAsync<PeriodeDto>(item.Periode);
        var content = await StorageService.ReadAllTextAsync(sub, FolderName, getContentFileName(item.UId, item.StudentId));
        var docs = (await conn.QueryAsync<SchoolbagDocumentDto>("SELECT * FROM Schoolbag_Document WHERE SchoolbagId = ?", id))
            .Select(d => new SchoolbagDocumentInfo
            {
                Id = d.Id, IsLink = d.IsLink, Link = d.Link, ContentType = d.ContentType, Name = d.Name,
                Path = StorageService.GetFullName(sub, FolderName, getAttachmentFileName(d.Id, item.StudentId))
            }).ToList();

        return new SchoolbagModel(item with { Unread = false },
            type == null ? new SchoolbagType { Code = item.Type } : new SchoolbagType(type),
            category == null ? null : new SchoolbagCategory(category),
            matiere == null ? new Subject { Code = item.Matiere } : new Subject(matiere),
            periode == null ? new Periode { Code = item.Periode } : new Periode(periode),
            content, docs);
    }

    public async Task<MessageProcessResult> DeleteAll(Guid sub, Guid studentId)
    {
        try
        {
            var rows = await conn.QueryAsync<SchoolbagDto>("SELECT * FROM Schoolbag WHERE SubscriptionId = ? AND StudentId = ?", sub, studentId);
            foreach (var r in rows)
            {
                await DeleteAttachments(sub, studentId, r.Id);
                await StorageService.DeleteFile(sub, FolderName, getContentFileName(r.UId, studentId));
            }
            await conn.ExecuteAsync("DELETE FROM Schoolbag WHERE SubscriptionId = ? AND StudentId = ?", sub, studentId);
            return MessageProcessResult.Zero;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    public async Task<MessageProcessResult> Delete(Guid sub, Guid studentId, Guid uid)
    {
        try
        {
            var row = await conn.FindWithQueryAsync<UnreadId>("SELECT Id, Unread FROM Schoolbag WHERE SubscriptionId = ? AND StudentId = ? AND UId = ?", sub, studentId, uid);
            if (row == null) return MessageProcessResult.NoChanges;

            await DeleteAttachments(sub, studentId, row.Id);
            await conn.ExecuteAsync("DELETE FROM Schoolbag WHERE Id = ?", row.Id);
            await StorageService.DeleteFile(sub, FolderName, getContentFileName(uid, studentId));
            return row.Unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    private async Task DeleteAttachments(Guid sub, Guid studentId, Guid schoolbagId)
    {
        var docs = await conn.QueryAsync<SchoolbagDocumentDto>("SELECT * FROM Schoolbag_Document WHERE SchoolbagId = ?", schoolbagId);
        foreach (var d in docs)
            await StorageService.DeleteFile(sub, FolderName, getAttachmentFileName(d.Id, studentId));
        await conn.ExecuteAsync("DELETE FROM Schoolbag_Document WHERE SchoolbagId = ?", schoolbagId);
    }

    /// <summary>
    /// Inserts or updates by SubscriptionId, StudentId and UId, with its type, category, subject and
    /// period; an existing row keeps its local Unread state. Attachments are replaced.
    /// </summary>
    public async Task<MessageProcessResult> Update(Guid sub, Guid studentId, Schoolbag data)
    {
        try
        {
            if (data.Type != null) await conn.InsertOrReplaceAsync(new SchoolbagTypeDto(data.Type));
            if (data.Category != null) await conn.InsertOrReplaceAsync(new SchoolbagCategoryDto(data.Category));
            if (data.Matiere != null) await conn.InsertOrReplaceAsync(new MatiereDto(data.Matiere));
            if (data.Periode != null) await conn.InsertOrReplaceAsync(new PeriodeDto(data.Periode));

            var row = await conn.FindWithQueryAsync<UnreadId>("SELECT Id, Unread FROM Schoolbag WHERE SubscriptionId = ? AND StudentId = ? AND UId = ?", sub, studentId, data.UId);
            SchoolbagDto dto;
            if (row == null)
            {
                dto = new SchoolbagDto(sub, studentId, data);
                await conn.InsertAsync(dto);
            }
            else
            {
                data.Unread = row.Unread;
                dto = new SchoolbagDto(row.Id, sub, studentId, data);
                await conn.UpdateAsync(dto);
                await DeleteAttachments(sub, studentId, row.Id);
            }

            await SaveContent(sub, studentId, dto.Id, data.UId, data);

            return data.Unread ? MessageProcessResult.Changes(1) : MessageProcessResult.NoChanges;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    private async Task SaveContent(Guid sub, Guid studentId, Guid schoolbagId, Guid uid, Schoolbag data)
    {
        if (data.Content != null && data.Content.Length > 0)
            await StorageService.WriteAllBytesAsync(sub, FolderName, getContentFileName(uid, studentId), data.Content);

        if (data.Attachments != null && data.Attachments.Any())
        {
            await conn.InsertAllAsync(data.Attachments.Select(a => new SchoolbagDocumentDto(schoolbagId, a)));
            foreach (var a in data.Attachments.Where(a => a.Content != null && a.Content.Length > 0))
                await StorageService.WriteAllBytesAsync(sub, FolderName, getAttachmentFileName(a.Id, studentId), a.Content);
        }
    }

    /// <summary>
    /// The key is the entry's UId.
    /// </summary>
    internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string key)
    {
        if (!Guid.TryParse(key, out var uid))
            return MessageProcessResult.NoChanges;

        var unreads = await conn.ExecuteScalarAsync<int>("select count(*) from Schoolbag where SubscriptionId = ? and UId = ? and Unread = true", sub, uid);
        if (unreads == 0)
            return MessageProcessResult.NoChanges;

        await conn.ExecuteAsync("UPDATE Schoolbag Set Unread = false where SubscriptionId = ? and UId = ?", sub, uid);
        return MessageProcessResult.Changes(unreads);
    }
}
