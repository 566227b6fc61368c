/*
 * Keeps school notices for each subscription and student in the local SQLite Notice table, with
 * their categories in NoticeCategory, and tracks an unread flag on each notice. Opening one
 * notice, or listing a student's notices, marks them read; only the single-notice path also posts
 * a ReadNotice message through the queue service. The write methods report what changed through
 * MessageProcessResult: Changes(1) when an unread notice is stored, Changes(-1) when one is
 * deleted, NoChanges otherwise. The bulk Update replaces every notice of a subscription at once.
 * Most writes catch any exception, break into an attached debugger and return Error or false.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace selvaRex.Mobile.Lib.Repositories
{
    #region Notice

    public class NoticeRepository
    {
        /// <summary>
        /// The connection is injected and shared; it is never opened or disposed here.
        /// </summary>
        private readonly SQLiteAsyncConnection conn;
        private readonly SchoolQueueService schoolQueueService;

        public NoticeRepository(SQLiteAsyncConnection database, SchoolQueueService schoolQueueService)
        {
            conn = database;
            this.schoolQueueService = schoolQueueService;
        }

        /// <summary>
        /// Looks the notice up by Code alone, across all subscriptions; SingleOrDefault throws if
        /// more than one row carries that code.
        /// </summary>
        public async Task<NoticeInfo> Get(int code)
        {
            {
                var impDto = await conn.QueryAsync<NoticeDto>("select * from Notice where Code = ?", code);

                var dto = impDto.SingleOrDefault();

                if (dto == null) return null;

                // Only the first read flips the flag and posts ReadNotice, so reopening a notice
                // that is already read sends nothing.
                if (dto.Unread)
                {
                    await conn.ExecuteAsync("UPDATE Notice Set Unread = false WHERE Id = ? ", dto.Id);
                    schoolQueueService.Post(MobileMessageType.ReadNotice, code.ToString());
                }

                // FindAsync matches the category's primary key; a missing category yields null,
                // which NoticeInfo receives as is.
                NoticeCategoryDto cat = await conn.FindAsync<NoticeCategoryDto>(dto.Category);

                return new NoticeInfo(dto, cat);
            }
        }

        /// <summary>
        /// Any query failure comes back as 0 rather than as an exception.
        /// </summary>
        public async Task<int> UnreadCount(Guid sub)
        {
            try
            {
                var count = await conn.ExecuteScalarAsync<int>(@"SELECT COUNT(*) FROM Notice WHERE  SubscriptionId = ? AND  Unread = true", sub);

                return count;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// The columns are aliased student and count so that each row maps onto the named tuple.
        /// </summary>
        public async Task<IEnumerable<(Guid student, int count)>> GetCountByStudent(Guid sub)
        {
            var sql = "select StudentId student, count(*) count  from Notice \t   \r\n                    where SubscriptionId = ? GROUP BY  StudentId";

            return await conn.QueryAsync<(Guid student, int count)>(sql, sub, sub);

        }


        /// <summary>
        /// Returns null, not an empty sequence, when the student has no notices. Categories are
        /// loaded once and matched in memory. Every unread row is marked read before the result is
        /// handed back, but the NoticeInfo objects are built from rows loaded earlier, so they
        /// still carry their old Unread values.
        /// </summary>
        public async Task<IEnumerable<NoticeInfo>> GetList(Guid sub, Guid studentId)
        {
            var notices = await conn.QueryAsync<NoticeDto>("SELECT * FROM Notice WHERE SubscriptionId = ? AND StudentId = ? ORDER BY Date DESC", sub, studentId);

            if (notices == null || !notices.Any()) return null;

            var categories = await conn.QueryAsync<NoticeCategoryDto>("SELECT * FROM NoticeCategory");

            //set as read
            await conn.ExecuteAsync("UPDATE Notice Set Unread = false WHERE SubscriptionId = ? AND StudentId = ? AND Unread!=false", sub, studentId);

            return notices.Select(n => new NoticeInfo(n, categories.Where(c => c.Code == n.Category).SingleOrDefault()));
        }

        /// <summary>
        /// Always returns Zero on success, however many unread notices were removed.
        /// </summary>
        public async Task<MessageProcessResult> DeleteAll(Guid sub, Guid studentId)
        {
            try
            {

                await conn.ExecuteAsync(@"DELETE FROM Notice Where SubscriptionId = ? And StudentId = ?", sub, studentId);

                return MessageProcessResult.Zero;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
                return MessageProcessResult.Error;
            }
        }

        /// <summary>
        /// The unread flag is read before the delete so the caller can lower its unread count by
        /// one. If no row exists, the scalar defaults to false and the result is NoChanges.
        /// </summary>
        public async Task<MessageProcessResult> Delete(Guid sub, Guid studentId, int code)
        {
            try
            {
                var unread = await conn.ExecuteScalarAsync<bool>("select unread from Notice Where SubscriptionId = ? and Code = ?", sub, code);

                await conn.ExecuteAsync(@"DELETE FROM Notice Where SubscriptionId = ? And StudentId = ? and Code = ?", sub, studentId, code);

                return unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
                return MessageProcessResult.Error;
            }
        }

        /// <summary>
        /// Upserts the category first, then inserts a new row or updates the existing one. For an
        /// existing row the stored flag replaces m.Unread: a notice already read gives NoChanges
        /// even if the incoming copy says unread.
        /// </summary>
        public async Task<MessageProcessResult> Update(Guid sub, Guid studentId, Notice m)
        {
            try
            {
                if (m.Category != null)
                {
                    var cat = new NoticeCategoryDto(m.Category);
                    _ = await conn.InsertOrReplaceAsync(cat);
                }

                UnreadId unreadId = (await conn.QueryAsync<UnreadId>("SELECT Id, Unread FROM Notice WHERE SubscriptionId = ? And StudentId = ? And Code = ?", sub, studentId, m.Code)).SingleOrDefault();

                if (unreadId == null)
                {
                    var dto = new NoticeDto(sub, studentId, m);
                    _ = await conn.InsertAsync(dto);
                }
                else
                {
                    m.Unread = unreadId.Unread;
                    var dto = new NoticeDto(unreadId.Id, sub, m);
                    // Only Date, Category and Content are rewritten, so Id and Unread stay as
                    // stored. A missing category is written as 0.
                    await conn.ExecuteAsync("update Notice set Date=?, Category=?, Content=? where Id = ?", m.Date, m.Category?.Code ?? 0, m.Content, unreadId.Id);
                }

                return m.Unread ? MessageProcessResult.Changes(1) : MessageProcessResult.NoChanges; ;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
                return MessageProcessResult.Error;
            }
        }

        /// <summary>
        /// A null dictionary means there is nothing to sync and counts as success. Students whose
        /// list is null are skipped in both passes.
        /// </summary>
        public async Task<bool> Update(Guid sub, Dictionary<Guid, IEnumerable<Notice>> data)
        {
            try
            {

                if (data == null)
                {
                    return true;
                }


                // Categories are de-duplicated by Code so that each one is upserted once, and the
                // first one seen wins.
                var categories = new Dictionary<int, NoticeCategory>();

                foreach (var studPair in data)
                {
                    if (studPair.Value == null) continue;

                    foreach (var cat in studPair.Value.Select(x => x.Category).Where(c => c != null))
                    {
                        if (!categories.ContainsKey(cat.Code))
                        {
                            categories.Add(cat.Code, cat);
                        }
                    }

                }
                foreach (var pair in categories)
                {
                    var catDto = new NoticeCategoryDto(pair.Value);
                    _ = await conn.InsertOrReplaceAsync(catDto);
                }


                // Deleting all of the subscription's notices before reinserting drops any notice
                // missing from data; unread flags then come only from the incoming notices. If the
                // insert fails afterwards, the rows stay deleted and false is returned.
                await conn.ExecuteAsync("DELETE FROM Notice Where SubscriptionId = ?", sub);

                var ns = new List<NoticeDto>();
                foreach (var studPair in data)
                {
                    if (studPair.Value == null) continue;
                    foreach (var n in studPair.Value)
                    {
                        ns.Add(new NoticeDto(sub, studPair.Key, n));
                    }
                }

                // The true argument runs the whole insert in a single transaction.
                if (ns.Count > 0)
                    _ = await conn.InsertAllAsync(ns, true);

                return true;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
                return false;
            }
        }

        /// <summary>
        /// The key is the notice code as text; a key that is not an integer gives NoChanges.
        /// </summary>
        internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string key)
        {
            if (!int.TryParse(key, out var code))
            {
                return MessageProcessResult.NoChanges;
            }

            // The nullable result separates a missing row (null) from a notice already read
            // (false); both give NoChanges.
            var v = await conn.ExecuteScalarAsync<bool?>("select Unread from Notice where SubscriptionId = ? and code = ?", sub, code);

            if (!v.HasValue || !v.Value)
            {
                return MessageProcessResult.NoChanges;
            }

            await conn.ExecuteAsync("UPDATE Notice Set Unread = false where SubscriptionId = ? and code = ?", sub, code);
            return MessageProcessResult.Changes(1);
        }


    }
    #endregion

}
