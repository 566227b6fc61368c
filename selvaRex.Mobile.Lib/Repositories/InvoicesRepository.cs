using selvaRex.Mobile.Lib.Models;
using SQLite;
using System.Diagnostics;

namespace selvaRex.Mobile.Lib.Repositories;

/// <summary>
/// Payments of a subscription: Payment_summary, Payment_periode and Payment_history rows. Summaries
/// and periods are replaced as a whole; histories are keyed by SubscriptionId and UId.
/// </summary>
public class InvoicesRepository
{
    private readonly SQLiteAsyncConnection conn;

    public InvoicesRepository(SQLiteAsyncConnection database)
    {
        conn = database;
    }

    public async Task<IEnumerable<PaymentSummary>> GetSummaries(Guid sub)
    {
        return await conn.QueryAsync<PaymentSummary>("SELECT Year, StudentId, Name, Type, Amount FROM Payment_summary WHERE SubscriptionId = ? ORDER BY Year, Name", sub);
    }

    public async Task<IEnumerable<PaymentPeriode>> GetPeriodes(Guid sub)
    {
        return await conn.QueryAsync<PaymentPeriode>("SELECT Year, Periode, PeriodeName, Due, Paid FROM Payment_periode WHERE SubscriptionId = ? ORDER BY Year, Periode", sub);
    }

    public async Task<IEnumerable<PaymentHistory>> GetHistories(Guid sub)
    {
        return await conn.QueryAsync<PaymentHistory>("SELECT UId, Date, Amount, ReceiptNumber, Unread FROM Payment_history WHERE SubscriptionId = ? ORDER BY Date DESC", sub);
    }

    /// <summary>
    /// Clears the summaries and periods, and the histories too when histories is true.
    /// </summary>
    public async Task<MessageProcessResult> Delete(Guid sub, bool histories)
    {
        try
        {
            await conn.ExecuteAsync("DELETE FROM Payment_summary WHERE SubscriptionId = ?", sub);
            await conn.ExecuteAsync("DELETE FROM Payment_periode WHERE SubscriptionId = ?", sub);
            if (histories)
                await conn.ExecuteAsync("DELETE FROM Payment_history WHERE SubscriptionId = ?", sub);
            return MessageProcessResult.Zero;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    /// <summary>
    /// Replaces everything with the given payments. Histories already stored keep their local
    /// Unread state; new ones take unread when it is given.
    /// </summary>
    public async Task<MessageProcessResult> Update(Guid sub, Payments payments, bool? unread = null)
    {
        try
        {
            var known = (await conn.QueryAsync<PaymentHistoryDto>("SELECT * FROM Payment_history WHERE SubscriptionId = ?", sub))
                .GroupBy(x => x.UId).ToDictionary(g => g.Key, g => g.First().Unread);
            await Delete(sub, true);
            await InsertParts(sub, payments.Summaries, payments.Periodes);
            var unreads = 0;
            foreach (var h in payments.Histories ?? Enumerable.Empty<PaymentHistory>())
            {
                h.Unread = known.TryGetValue(h.UId, out var u) ? u : unread ?? h.Unread;
                if (h.Unread && !known.ContainsKey(h.UId)) unreads++;
                await conn.InsertAsync(new PaymentHistoryDto(sub, h));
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
    /// Replaces the summaries and periods, and inserts or updates the one history item.
    /// </summary>
    public async Task<MessageProcessResult> Update(Guid sub, Payment payment, bool? unread = null)
    {
        try
        {
            await Delete(sub, false);
            await InsertParts(sub, payment.Summaries, payment.Periodes);
            if (payment.Item == null)
                return MessageProcessResult.NoChanges;

            var h = payment.Item;
            var id = (await conn.QueryAsync<UnreadId>("SELECT Id, Unread FROM Payment_history WHERE SubscriptionId = ? And UId = ?", sub, h.UId)).SingleOrDefault();
            if (id == null)
            {
                h.Unread = unread ?? h.Unread;
                await conn.InsertAsync(new PaymentHistoryDto(sub, h));
                return h.Unread ? MessageProcessResult.Changes(1) : MessageProcessResult.NoChanges;
            }
            h.Unread = id.Unread;
            await conn.UpdateAsync(new PaymentHistoryDto(id.Id, sub, h));
            return MessageProcessResult.NoChanges;
        }
        catch (Exception)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    private async Task InsertParts(Guid sub, IEnumerable<PaymentSummary>? summaries, IEnumerable<PaymentPeriode>? periodes)
    {
        if (summaries != null)
            await conn.InsertAllAsync(summaries.Select(x => new PaymentSummaryDto(sub, x)));
        if (periodes != null)
            await conn.InsertAllAsync(periodes.Select(x => new PaymentPeriodeDto(sub, x)));
    }

    /// <summary>
    /// The key is the history item's UId.
    /// </summary>
    internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string key)
    {
        if (!Guid.TryParse(key, out var uid))
            return MessageProcessResult.NoChanges;

        var unread = await conn.ExecuteScalarAsync<bool?>("select Unread from Payment_history where SubscriptionId = ? and UId = ?", sub, uid);
        if (!unread.HasValue || !unread.Value)
            return MessageProcessResult.NoChanges;

        await conn.ExecuteAsync("UPDATE Payment_history Set Unread = false where SubscriptionId = ? and UId = ?", sub, uid);
        return MessageProcessResult.Changes(1);
    }
}
