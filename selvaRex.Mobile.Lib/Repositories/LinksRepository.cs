using selvaRex.Mobile.Lib.Models;
using SQLite;
using System.Diagnostics;

namespace selvaRex.Mobile.Lib.Repositories;

/// <summary>
/// Useful links live as Links rows, keyed by SubscriptionId and Code.
/// </summary>
public class LinksRepository
{
    private readonly SQLiteAsyncConnection conn;

    public LinksRepository(SQLiteAsyncConnection database)
    {
        conn = database;
    }

    public async Task<IEnumerable<LinkModel>> GetList(Guid sub)
    {
        var items = await conn.QueryAsync<LinksDto>("SELECT * FROM Links WHERE SubscriptionId = ? ORDER BY Category, Code", sub);
        return items.Select(x => new LinkModel(x));
    }

    public async Task<LinkModel?> GetInfo(Guid? sub, int code)
    {
        var dto = (await conn.QueryAsync<LinksDto>("SELECT * FROM Links WHERE SubscriptionId = ? AND Code = ?", sub, code)).SingleOrDefault();
        return dto == null ? null : new LinkModel(dto);
    }

    public async Task<bool> HasLinks(Guid sub)
    {
        try
        {
            return await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Links WHERE SubscriptionId = ?", sub) > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<MessageProcessResult> DeleteAll(Guid sub)
    {
        try
        {
            await conn.ExecuteAsync("DELETE FROM Links Where SubscriptionId = ?", sub);
            return MessageProcessResult.Zero;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    public async Task<MessageProcessResult> Delete(Guid sub, int code)
    {
        try
        {
            var unread = await conn.ExecuteScalarAsync<bool>("select unread from Links Where SubscriptionId = ? and Code = ?", sub, code);
            await conn.ExecuteAsync("DELETE FROM Links Where SubscriptionId = ? and Code = ?", sub, code);
            return unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    /// <summary>
    /// Inserts or updates by SubscriptionId and Code; an existing row keeps its local Unread state.
    /// </summary>
    public async Task<MessageProcessResult> Update(Guid sub, LinkModel link)
    {
        try
        {
            var id = (await conn.QueryAsync<UnreadId>("SELECT Id, Unread FROM Links WHERE SubscriptionId = ? And Code = ?", sub, link.Code)).SingleOrDefault();
            if (id == null)
            {
                await conn.InsertAsync(new LinksDto(sub, link));
            }
            else
            {
                link.Unread = id.Unread;
                await conn.UpdateAsync(new LinksDto(id.Id, sub, link));
            }
            return link.Unread ? MessageProcessResult.Changes(1) : MessageProcessResult.NoChanges;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    /// <summary>
    /// The key is the link's Code.
    /// </summary>
    internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string key)
    {
        if (!int.TryParse(key, out var code))
            return MessageProcessResult.NoChanges;

        var unread = await conn.ExecuteScalarAsync<bool?>("select Unread from Links where SubscriptionId = ? and Code = ?", sub, code);
        if (!unread.HasValue || !unread.Value)
            return MessageProcessResult.NoChanges;

        await conn.ExecuteAsync("UPDATE Links Set Unread = false where SubscriptionId = ? and Code = ?", sub, code);
        return MessageProcessResult.Changes(1);
    }
}
