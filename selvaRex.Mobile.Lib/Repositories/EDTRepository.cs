/*
 * Stores timetable entries in the EDT table, keyed by subscription, student and year. Update
 * replaces one student's year wholesale by deleting and then inserting, and reports how many
 * incoming events are unread. GetList returns a student's entries as Appointment objects; when
 * some are unread, it clears the student's flags and posts one ReadEDT message per distinct unread
 * year, keyed "year@classe". UpdateUnread takes that same key format and clears unread entries for
 * every student of that class in that year. A PDF for each student is kept under "edt" as "cp-"
 * plus the student id.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
namespace selvaRex.Mobile.Lib.Repositories
{
    public class EDTRepository
    {
        readonly SQLiteAsyncConnection conn;
        readonly SchoolQueueService schoolQueueService;
        public EDTRepository(SQLiteAsyncConnection database, SchoolQueueService schoolQueueService)
        {
            this.conn = database;
            this.schoolQueueService = schoolQueueService;
        }
        /// <summary>
        /// The inner query counts distinct StudentId within each student's group, which is 1 for
        /// any student with unread rows. The sum is therefore the number of students with unread
        /// entries: 3 unread rows for A and 1 for B give 2.
        /// </summary>
        public async Task<int> UnreadCount(Guid sub) => await conn.ExecuteScalarAsync<int>("SELECT Sum(c) FROM (select  COUNT(Distinct StudentId) as c from EDT Where SubscriptionId = ? AND  Unread = true Group by StudentId) as t", sub);
        public async Task<IEnumerable<(Guid student, int count)>> GetCountMatieresByStudent(Guid sub)
        {
			// Counts distinct subjects (Matiere) per student across all years of the subscription.
			string query4 = @"select StudentId student, count(Distinct Matiere) count  from EDT 	   
                    where SubscriptionId = ? GROUP BY  StudentId";
            return await conn.QueryAsync<(Guid student, int count)>(query4, sub);
        }

        public async Task<IEnumerable<Appointment>> GetList(Guid sub, Guid studentId,string classe)
        {
			var list= await conn.QueryAsync<EDTDto>("SELECT * FROM EDT WHERE SubscriptionId = ? AND StudentId = ? ORDER BY Start", sub, studentId);
            if(list!=null &&  list.Count>0)
            {
                // Unread years are collected before the update below, because the database flags
                // are cleared by it.
                var unreads = list.Where(x => x.Unread).Select(x => x.Year).Distinct().ToList();
                if(unreads!=null && unreads.Count > 0)
                {
                    // The update clears every unread row of this student, which matches the set of
                    // rows just read.
                    await conn.ExecuteAsync("UPDATE EDT SET Unread = false WHERE  SubscriptionId = ? AND studentId = ? AND Unread = true", sub, studentId);
                    foreach (var u in unreads)
					{
						// The key is built as year, "@", then classe, for example "Y1@6A", the
						// shape UpdateUnread splits on '@'.
						schoolQueueService.Post(MobileMessageType.ReadEDT, u + "@" + classe);
					}
                }
			}
            // The appointments are built from the rows as loaded, so they still carry the unread
            // state from before the update.
            return list.Select(x => new Appointment(x));
        }


        /// <summary>
        /// The "N" format writes the Guid as 32 hex digits without hyphens.
        /// </summary>
        private string getPdfFileName(Guid studentId) => $"cp-{studentId:N}";
        public async Task<bool> PdfExists(Guid sub, Guid studentId) => await StorageService.FileExists(sub, "edt", getPdfFileName(studentId));
        public string GetPdfFilename(Guid sub, Guid studentId) => StorageService.GetFullName(sub, "edt", getPdfFileName(studentId));
        public async Task<MessageProcessResult> Delete(Guid sub)
        {
            try
            {
                var unreads = await conn.ExecuteScalarAsync<int>("select count(*) from EDT Where SubscriptionId = ? and Unread=true", sub);
                await conn.ExecuteAsync("DELETE FROM EDT Where SubscriptionId = ?",sub);
                // The result is the positive number of unread rows removed, or Zero when none were
                // unread.
                return unreads > 0 ? MessageProcessResult.Changes(unreads) : MessageProcessResult.Zero;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
                return MessageProcessResult.Error;
            }
        }

        /// <summary>
        /// Same as the delete above, limited to one student and one year.
        /// </summary>
        public async Task<MessageProcessResult> Delete(Guid sub, Guid studentId,string year)
        {
            try
            {
                var unreads = await conn.ExecuteScalarAsync<int>("select count(*) from EDT Where SubscriptionId = ? and StudentId = ? and year = ? and Unread=true", sub, studentId,year);

                await conn.ExecuteAsync("DELETE FROM EDT Where SubscriptionId = ? and StudentId = ? and year = ?", sub, studentId,year);
                return unreads > 0 ? MessageProcessResult.Changes(unreads) : MessageProcessResult.Zero;
            }
            catch (Exception)
            {
                System.Diagnostics.Debugger.Break();
                return MessageProcessResult.Error;
            }
        }
        public async Task<MessageProcessResult> Update(Guid sub,Guid studentId,EDT? data)
        {
            try
            {
                // A null timetable returns NoChanges without deleting the year's existing rows.
                if ( data == null )
                {
                     return MessageProcessResult.NoChanges;
                }
                // Existing rows for the year are removed first, so the insert replaces them. This
                // Delete catches its own errors, so a failed delete does not stop the insert.
                await Delete(sub, studentId, data.Year);
                // An empty event list leaves the year with no rows and returns NoChanges.
                if (data.Events != null && data.Events.Any())
                {
                    var edts = data.Events.Select(x=>new EDTDto(sub, studentId, data.Year, x));
                    // Passing true runs all inserts in one transaction, so either every event row
                    // is stored or none is.
                    await conn.InsertAllAsync(edts,true);
					// The count comes from the incoming events: 5 events with 2 unread give
					// Changes(2).
					var unreads = data.Events.Where(x => x.Unread).Count();
					return unreads> 0 ? MessageProcessResult.Changes(unreads) : MessageProcessResult.Zero;
				}
				return MessageProcessResult.NoChanges;
			}
            catch 
            {
                return MessageProcessResult.Error;
            }
    }
		/// <summary>
		/// A null dictionary returns true. Each student is updated in turn and the results are
		/// discarded, so true is returned even when one update reports Error.
		/// </summary>
		public async Task<bool> Update(Guid sub, Dictionary<Guid, EDT?>? data)
        {
            try
            {
                if (data == null)
                {
                    return true;
                }
                foreach (var pair in data)
                {
                    await Update(sub, pair.Key, pair.Value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

		internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string key)
		{
            if (string.IsNullOrWhiteSpace(key))
                return MessageProcessResult.NoChanges;

            // The key is "year@classe" as posted by GetList. Fewer than two parts gives NoChanges,
            // and any parts after the second are ignored.
            var arr = key.Split('@');
            if (arr.Length < 2)
                return MessageProcessResult.NoChanges;

            var year = arr[0];
            var classe = arr[1];

            // The join to Student keeps only students of the given class in this subscription. The
            // update runs only when at least one such row is unread.
            if ((await conn.ExecuteScalarAsync<int>(@"select count(*) 
                                                           from EDT e inner join
                                                                Student s on s.StudentId = e.StudentId and s.SubscriptionId = e.SubscriptionId
                                                           where e.SubscriptionId = ?  and e.year = ? and s.Classe = ? and e.Unread=true", sub, year, classe)) > 0)
            {
			    // The subscription is bound twice, once for EDT and once for the Student subquery,
			    // to match the two placeholders.
			    await conn.ExecuteAsync(@"update EDT
                                      set Unread = false
                                      where SubscriptionId = ?  and year = ? and Unread=true 
                                            and StudentId in (Select StudentId From Student Where  SubscriptionId = ? and Classe = ?)",sub, year,sub, classe);
                // Changes(1) is returned however many rows were cleared.
                return MessageProcessResult.Changes(1);
            }
            return MessageProcessResult.NoChanges;
		}
	}
}
