using Humanizer;
using Nexsoft.Mobile.Framework.Extensions;
using SQLite;
using System.Diagnostics;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;

namespace selvaRex.Mobile.Lib.Repositories
{
    public class AttendanceRepository
    {
        private readonly SQLiteAsyncConnection conn;
		private readonly SchoolQueueService schoolQueueService;

		public AttendanceRepository(SQLiteAsyncConnection database, SchoolQueueService schoolQueueService)
        {
            conn = database;
			this.schoolQueueService = schoolQueueService;
		}

		public async Task<int> UnreadCount(Guid sub)
		{
			try
			{
				return await conn.ExecuteScalarAsync<int>(@"SELECT (SELECT COUNT(*) FROM Absence WHERE  SubscriptionId = ? AND  Unread = true)+(SELECT COUNT(*) FROM Retard WHERE  SubscriptionId = ? AND  Unread = true)", sub, sub);
			}
			catch (Exception ex)
			{
				return 0;
			}
		}
		public async Task<MessageProcessResult> DeleteAllAbsences(Guid sub)
		{
			try
			{
				await conn.ExecuteAsync($"DELETE FROM Absence Where SubscriptionId = ?", sub);
				return MessageProcessResult.Zero;
			}
			catch (Exception ex)
			{
				Debugger.Break();
				return MessageProcessResult.Error;
			}
		}

		public async Task<MessageProcessResult> DeleteAbsence(Guid sub, Guid studentId, string year, long code)
        {

			try
            {
                var unread = await conn.ExecuteScalarAsync<bool>($"select unread from Absence Where SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?", sub, studentId, year, code);

                await conn.ExecuteAsync($"DELETE FROM Absence Where SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?", sub, studentId, year, code);
                return unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;
            }
            catch (Exception ex)
            {
				Debugger.Break();
                return MessageProcessResult.Error;
			}
        }

		public async Task<MessageProcessResult> UpdateAbsence(Absence absence, Guid sub, Guid studentId)
		{
			try
			{
				var r = await conn.FindWithQueryAsync<UnreadId>("SELECT Id, Unread FROM Absence WHERE SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?", sub, studentId, absence.Year, absence.Code);
                if (r == null)
                {
                    var rdto = new AbsenceDto(sub, studentId, absence);
                    await conn.InsertAsync(rdto);
                } else {
                    absence.Unread = r.Unread;
					var rdto = new AbsenceDto(r.Id, sub, studentId, absence);
					await conn.UpdateAsync(rdto);
				}
				
				return absence.Unread ? MessageProcessResult.Changes(1) : MessageProcessResult.NoChanges;
			}
			catch (Exception ex)
			{
				Debugger.Break();
				return MessageProcessResult.Error;
			}

		}

		public async Task<MessageProcessResult> DeleteAllRetards(Guid sub)
		{
			try
			{
				await conn.ExecuteAsync($"DELETE FROM Retard Where SubscriptionId = ?", sub);
				return MessageProcessResult.Zero;
			}
			catch (Exception ex)
			{
				Debugger.Break();
				return MessageProcessResult.Error;
			}
		}

		public async Task<MessageProcessResult> DeleteRetard(Guid sub, Guid studentId, string year, long code)
		{

			try
			{
				var unread = await conn.ExecuteScalarAsync<bool>($"select unread from Retard Where SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?", sub, studentId, year, code);

				await conn.ExecuteAsync($"DELETE FROM Retard Where SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?", sub, studentId, year, code);
				return unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;
			}
			catch (Exception ex)
			{
				Debugger.Break();
				return MessageProcessResult.Error;
			}
		}

		public async Task<MessageProcessResult> UpdateRetard(Retard retard, Guid sub, Guid studentId)
		{
			try
			{
				var r = await conn.FindWithQueryAsync<UnreadId>("SELECT Id, Unread FROM Retard WHERE SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?", sub, studentId, retard.Year, retard.Code);
				if (r == null)
				{
					var rdto = new RetardDto(sub, studentId, retard);
					await conn.InsertAsync(rdto);
				}
				else
				{
					retard.Unread = r.Unread;
					var rdto = new RetardDto(r.Id, sub, studentId, retard);
					await conn.UpdateAsync(rdto);
				}

				return retard.Unread ? MessageProcessResult.Changes(1) : MessageProcessResult.NoChanges;
			}
			catch (Exception ex)
			{
				Debugger.Break();
				return MessageProcessResult.Error;
			}
		}

		public async Task<bool> Update(Guid sub, Dictionary<Guid, Attendances?>? data)
		{
			try
			{
				if (data == null)
					return true;
				await DeleteAllAbsences(sub);
				await DeleteAllRetards(sub);
				foreach (var item in data)
				{
					if (item.Value != null)
					{
						var absences = new List<AbsenceDto>();
						var retards = new List<RetardDto>();
						if (item.Value.Absences != null)
							foreach (var abs in item.Value.Absences)
                            {
                                absences.Add(new AbsenceDto(sub, item.Key, abs));
                            }
						if (item.Value.Retards != null)
							foreach (var r in item.Value.Retards)
                            {
                                await UpdateRetard(r, sub, item.Key);
                                retards.Add(new RetardDto(sub, item.Key, r));
                            }
						if (absences.Count > 0)
							await conn.InsertAllAsync(absences, true);
						if (retards.Count > 0)
							await conn.InsertAllAsync(retards, true);

					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		public async Task<IEnumerable<(Guid student, int absences, int retards)>> GetCountByStudent(Guid sub)
		{
			var sql = @"select CASE when a.student is null then r.student else a.student end student ,  case when a.count is null then 0 else a.count end absences, case when r.count is null then 0 else r.count end retards 
                    from (select StudentId student, count(distinct strftime('%d/%m/%Y',StartDate/10000000 - 62135596800,'unixepoch')) count from Absence where SubscriptionId = ? GROUP BY  StudentId) a FULL outer join
	                     (select StudentId student, count(*) count from Retard  where SubscriptionId = ? GROUP BY  StudentId) r on a.student=r.student";

			return await conn.QueryAsync<(Guid, int, int)>(sql, sub, sub);
		}

		public async Task<IEnumerable<AttendanceInfo>> GetList(Guid sub, Guid studentId)
		{
			var list = await conn.QueryAsync<AttendanceInfo>($@"SELECT Year, Code, CASE WHEN strftime('%m',datetime(StartDate/10000000 - 62135596800, 'unixepoch')) IN ('09', '10', '11', '12', '01') THEN 1 ELSE 2 END AS Periode, 1 as Type, StartDate as Date, Course, Teacher, Comment as Info , Unread
	                                                        FROM Absence
	                                                        WHERE SubscriptionId = ? AND StudentId = ?
	                                                    UNION 
                                                        SELECT Year, Code, CASE WHEN strftime('%m',datetime(StartDate/10000000 - 62135596800, 'unixepoch')) IN ('09', '10', '11', '12', '01') THEN 1 ELSE 2 END AS Periode, 2 as Type, StartDate as Date, Course, Teacher, Minutes || ' min' as Info , Unread
	                                                        FROM Retard
	                                                        WHERE SubscriptionId = ? AND StudentId = ?", sub, studentId, sub, studentId);
			var l = list.ToList();
			if (l != null && l.Count > 0)
			{
				var unreads = l.Where(x => x.Unread).ToList();
				if (unreads != null && unreads.Count > 0)
				{
					await conn.ExecuteAsync($@"UPDATE Absence SET Unread = false WHERE  SubscriptionId = ? AND studentId = ? AND Unread = true", sub, studentId);
					await conn.ExecuteAsync($@"UPDATE Retard SET Unread = false WHERE  SubscriptionId = ? AND studentId = ? AND Unread = true", sub, studentId);
                    foreach (var item in unreads)
                    {
                        this.schoolQueueService.Post(MobileMessageType.ReadAbsencesRetards, $"{item.Year.Replace("/", "")}.{studentId.ToLong()}.{item.Code}");
                    }
                }
			}
            foreach (var abs in l.Where(x => x.Type == TypeAttendance.Absence).GroupBy(x => x.Periode).Select(g => new { Key = g.Key, Count = g.Where(y => y.Unread).Select(y => y.Date.Date).Distinct().Count(), Unreads = g.Select(y => y.Date.Date).Distinct().Count() }))
				l.Where(x => x.Periode == abs.Key).ForEach(x => { x.PeriodeAbsenceCount = abs.Count; x.PeriodeAbsenceUnreadsCount = abs.Unreads; });
			foreach (var rtd in l.Where(x => x.Type == TypeAttendance.Retard).GroupBy(x => x.Periode).Select(g => new { Key = g.Key, Count = g.Where(y => y.Unread).Select(y => y.Date.Date).Distinct().Count(), Unreads = g.Count() }))
				l.Where(x => x.Periode == rtd.Key).ForEach(x => { x.PeriodeRetardCount = rtd.Count; x.PeriodeRetardUnreadsCount = rtd.Unreads; });
			foreach (var abs in l.Where(x => x.Type == TypeAttendance.Absence).GroupBy(x => new {dd = x.Date.Date.StartOfWeek(), df = x.Date.Date.EndOfWeek() }).Select(g => new { g.Key.dd, g.Key.df, Count = g.Where(y => y.Unread).Select(y => y.Date.Date).Distinct().Count(), Unreads = g.Select(y => y.Date.Date).Distinct().Count() }))
				l.Where(x => x.Date.Date >= abs.dd && x.Date.Date <= abs.df).ForEach(x => { x.WeekAbsenceCount = abs.Count; x.WeekAbsenceUnreadsCount = abs.Unreads; });
			foreach (var rtd in l.Where(x => x.Type == TypeAttendance.Retard).GroupBy(x => new { dd = x.Date.Date.StartOfWeek(), df = x.Date.Date.EndOfWeek() }).Select(g => new { g.Key.dd, g.Key.df, Count = g.Where(y => y.Unread).Count(), Unreads = g.Count() }))
				l.Where(x => x.Date.Date >= rtd.dd && x.Date.Date <= rtd.df).ForEach(x => { x.WeekRetardCount = rtd.Count; x.WeekRetardUnreadsCount = rtd.Unreads; });

			var wnum = 0;
			var lp = -1;
			foreach (var i in l.GroupBy(x => new { dd = x.Date.Date.StartOfWeek(), df = x.Date.Date.EndOfWeek(), p = x.Periode }).Select(g => new { g.Key.dd, g.Key.df, p = g.Key.p }).OrderByDescending(x => x.dd))
			{
				if (lp != i.p)
				{
					wnum = 0;
					lp = i.p;
				}
				wnum++;
				l.Where(x => x.Date.Date >= i.dd && x.Date.Date <= i.df).ForEach(x => { x.WeekNumber = wnum; });
			}
			foreach (var abs in l.Where(x => x.Type == TypeAttendance.Absence).GroupBy(x => x.Date.Date).Select(g => new { Date = g.Key, Count = g.Where(y => y.Unread).Count(), Unreads = g.Count() }))
				l.Where(x => x.Date.Date == abs.Date).ForEach(x => { x.DayAbsenceCount = abs.Count; x.DayAbsenceUnreadsCount = abs.Unreads; });
			foreach (var rtd in l.Where(x => x.Type == TypeAttendance.Retard).GroupBy(x => x.Date.Date).Select(g => new { Date = g.Key, Count = g.Where(y => y.Unread).Count(), Unreads = g.Count() }))
				l.Where(x => x.Date.Date == rtd.Date).ForEach(x => { x.DayRetardCount = rtd.Count; x.DayRetardUnreadsCount = rtd.Unreads; });

			var dnum = 0;
			var lwn = -1;
			lp = -1;
			foreach (var i in l.GroupBy(x => new { Date = x.Date.Date, x.WeekNumber, x.Periode }).Select(g => new { g.Key.Date, g.Key.WeekNumber, g.Key.Periode }).OrderByDescending(x => x.Date))
			{
				if (lwn != i.WeekNumber || lp != i.Periode)
				{
					dnum = 0;
					lwn = i.WeekNumber;
					lp = i.Periode;
				}
				dnum++;
				l.Where(x => x.Date.Date == i.Date).ForEach(x => { x.DayNumber = dnum; });
			}
			return l.OrderByDescending(x => x.Periode).OrderByDescending(x => x.Date);
		}

		public async Task<IEnumerable<AbsenceDetail>> GetAbsencesDetails(Guid sub, Guid studentId, int periode)
		{
			await conn.ExecuteAsync($@"UPDATE Absence Set Unread = false WHERE  SubscriptionId = ? AND StudentId = ? AND  CASE WHEN strftime('%m',datetime(StartDate/10000000 - 62135596800, 'unixepoch')) IN ('09', '10', '11', '12', '01') THEN 1 ELSE 2 END = ? AND Unread = true", sub, studentId, periode);
			return await conn.QueryAsync<AbsenceDetail>($@"Select StartDate AS Date, Course, Teacher, Justified, Comment
                                                        FROM Absence
                                                        WHERE SubscriptionId = ? AND StudentId = ? AND  CASE WHEN strftime('%m',datetime(StartDate/10000000 - 62135596800, 'unixepoch')) IN ('09', '10', '11', '12', '01') THEN 1 ELSE 2 END = ?
                                                        ORDER BY Date DESC", sub, studentId, periode);
		}
		public async Task<IEnumerable<RetardDetail>> GetRetardsDetails(Guid sub, Guid studentId, int periode)
		{
			await conn.ExecuteAsync($@"UPDATE Retard Set Unread = false WHERE  SubscriptionId = ? AND StudentId = ? AND  CASE WHEN strftime('%m',datetime(StartDate/10000000 - 62135596800, 'unixepoch')) IN ('09', '10', '11', '12', '01') THEN 1 ELSE 2 END = ? AND Unread = true", sub, studentId, periode);
			return await conn.QueryAsync<RetardDetail>($@"Select StartDate AS Date, Course, Teacher, Minutes
                                                        FROM Retard
                                                        WHERE SubscriptionId = ? AND StudentId = ? AND  CASE WHEN strftime('%m',datetime(StartDate/10000000 - 62135596800, 'unixepoch')) IN ('09', '10', '11', '12', '01') THEN 1 ELSE 2 END = ?
                                                        ORDER BY Date DESC", sub, studentId, periode);
		}

        internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string key)
        {
            if (string.IsNullOrWhiteSpace(key))
                return MessageProcessResult.NoChanges;
			var s = key.Split('.', StringSplitOptions.None);
            if (s.Length < 3)
				return MessageProcessResult.NoChanges;
            if (!long.TryParse(s[2], out var code))
                return MessageProcessResult.NoChanges;
			var abs = await conn.ExecuteScalarAsync<bool?>($@"select Unread from Absence where SubscriptionId = ? and code = ?", sub, code);
            if (abs.HasValue)
            {
                if (abs.Value)
                {
                    await conn.ExecuteAsync($@"UPDATE Absence Set Unread = false where SubscriptionId = ? and code = ?", sub, code);
                    return MessageProcessResult.Changes(1);
                }
                else
					return MessageProcessResult.NoChanges;
			}

			var rtd = await conn.ExecuteScalarAsync<bool?>($@"select Unread from Retard where SubscriptionId = ? and code = ?", sub, code);
			if (!rtd.HasValue || !rtd.Value)
				return MessageProcessResult.NoChanges;
			await conn.ExecuteAsync($@"UPDATE Retard Set Unread = false where SubscriptionId = ? and code = ?", sub, code);
			return MessageProcessResult.Changes(1);
		}
	}
}
