/*
 * Keeps textbook entries per subscription and student in SQLite, and keeps their HTML, PDF and
 * attachment bytes as files in a per-subscription "textbook" folder, named from an entry or
 * document Guid plus the student Guid. Update upserts incoming entries, their type and subject
 * lookup rows, documents and files, and reports how many new unread entries arrived. Get reads one
 * entry, downloads its content when the file is missing and the device is online, clears its
 * unread flag and queues a read message. Query methods group entries per student, day, week and
 * subject. Delete methods clear files before rows, because the file names come from the document
 * rows they delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

using selvaRex.Mobile.Lib.IServices;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;

using Microsoft.Maui.Storage;

using Nexsoft.Mobile.Framework.Exceptions;

using SQLite;

namespace selvaRex.Mobile.Lib.Repositories
{
	public class TextbookRepository
	{
		/// <summary>
		/// Passed with the subscription Guid to every StorageService call here, so all textbook
		/// files of one subscription share this folder.
		/// </summary>
		private const string FolderName = "textbook";

		private readonly SQLiteAsyncConnection conn;
		private readonly SchoolQueueService schoolQueueService;
		private readonly IDownloadFileService downloadService;
		private readonly Microsoft.Maui.Networking.IConnectivity connectivity;

		public TextbookRepository(SQLiteAsyncConnection database, SchoolQueueService schoolQueueService, IDownloadFileService downloadService, Microsoft.Maui.Networking.IConnectivity connectivity)
		{
			this.conn = database;
			this.schoolQueueService = schoolQueueService;
			this.downloadService = downloadService;
			this.connectivity = connectivity;
		}
		/// <summary>
		/// Returns the documents of entry id whose local file is missing. The UNION yields each
		/// document twice, tagged 'h' and 's'; because the Type column differs, UNION keeps both
		/// rows, so one document can be returned once for a missing 'ah-' file and once for a
		/// missing 'as-' file. sub only picks the storage folder; the query filters on id alone.
		/// </summary>
		public async Task<IEnumerable<DocumentAttachmentInfo>> GetNotDownloadedAttachments(Guid sub, Guid id)
		{
			var docs = await conn.QueryAsync<DocumentAttachmentInfo>(
								@"SELECT d.DownloadId, t.StudentId, d.Name, 'h' as Type FROM Textbook_Document d INNER JOIN Textbook t ON t.Id = d.TextbookId WHERE t.Id = ?
                                                                   UNION
                                                                   SELECT d.DownloadId, t.StudentId, d.Name, 's' as Type FROM Textbook_Document d INNER JOIN Textbook t ON t.Id = d.TextbookId WHERE t.Id = ?", id, id);
			var result = new List<DocumentAttachmentInfo>();
			if (docs != null)
			{

				foreach (var doc in docs)
				{
					var b = await StorageService.FileExists(sub, FolderName, doc.Type == "h" ? getAttachmentFileName(doc.DownloadId, doc.StudentId) : getAttachmentShareFileName(doc.DownloadId, doc.StudentId));

					if (!b)
					{
						result.Add(doc);
					}
				}
			}
			return result;
		}
		/// <summary>
		/// The projection is deferred, so each TextbookDocumentAttachment is built when the caller
		/// enumerates the result.
		/// </summary>
		private async Task<IEnumerable<TextbookDocumentAttachment>> GetAttachments(Guid id)
		{
			var items = await conn.QueryAsync<TextbookDocumentDto>("SELECT * FROM Textbook_Document WHERE TextbookId = ?", id);
			if (items == null || !items.Any()) return Enumerable.Empty<TextbookDocumentAttachment>();
			return items.Select(x => new TextbookDocumentAttachment(x));
		}
		private async Task<IEnumerable<SchoolbagAttachment>> GetSchoolbags(Guid textbookId)
		{
			var items = await conn.QueryAsync<SchoolbagAttachment>("SELECT Id, Name FROM Textbook_Document_Schoolbag WHERE TextbookId = ?", textbookId);
			return items ?? Enumerable.Empty<SchoolbagAttachment>();
		}

		private async Task<IEnumerable<TextbookDocumentDto>> GetAllDocuments(Guid sub, Guid studentId)
		{
			var sql = "SELECT d.Id, d.TextbookId, d.DownloadId, d.Type, d.Name " +
				" FROM Textbook_Document AS d INNER JOIN Textbook AS t ON d.TextbookId = t.Id " +
				" WHERE t.SubscriptionId = ? AND t.StudentId = ?";

			return await conn.QueryAsync<TextbookDocumentDto>(sql, sub, studentId);
		}
		/// <summary>
		/// One row per entry UId with its document count for this subscription and student; entries
		/// without documents produce no row, which GetDailyDetail turns into a count of 0.
		/// </summary>
		private async Task<IEnumerable<TextbookDocumentsCount>> GetDocumentsCount(Guid sub, Guid studentId)
		{
			var sql = "SELECT  t.UId, Count(*) as Count " +
				" FROM Textbook_Document AS d INNER JOIN Textbook AS t ON d.TextbookId = t.Id " +
				" WHERE t.SubscriptionId = ? AND t.StudentId = ? GROUP BY t.UId ";

			return await conn.QueryAsync<TextbookDocumentsCount>(sql, sub, studentId);
		}
		/// <summary>
		/// Looks the type up by primary key; a missing code yields an empty TextbookType, whereas
		/// the SingleOrDefault lookups in the list methods leave Type null.
		/// </summary>
		private async Task<TextbookType> GetType(int code)
		{

			var ti = await conn.FindAsync<TextbookTypeDto>(code);
			if (ti == null) return new TextbookType();

			return new TextbookType(ti);


		}
		/// <summary>
		/// A missing subject code gives an empty Subject, as in GetType.
		/// </summary>
		private async Task<Subject> GetMatiere(int code)
		{

			var m = await conn.FindAsync<MatiereDto>(code);
			if (m == null) return new Subject();

			return new Subject(m);


		}
		private async Task<IEnumerable<TextbookType>> GetAllTypes()
		{
			var items = await conn.QueryAsync<TextbookTypeDto>("SELECT * FROM Textbook_Type");
			if (items == null) return Enumerable.Empty<TextbookType>();
			return items.Select(t => new TextbookType(t));
		}

		public async Task<IEnumerable<Subject>> GetAllMatieres()
		{
			var items = await conn.QueryAsync<MatiereDto>("SELECT * FROM Matiere");
			if (items == null) return Enumerable.Empty<Subject>();
			return items.Select(m => new Subject(m));
		}


		public async Task<string> GetHtmlContent(Guid sub, Guid uid, Guid studentId)
		{
			var content = await StorageService.ReadAllTextAsync(sub, FolderName, getContentHtmlFileName(uid, studentId));
			return content;
		}
		private async Task<bool> FileContentExists(Guid sub, Guid uid, Guid studentId)
		{
			return await StorageService.FileExists(sub, FolderName, getContentHtmlFileName(uid, studentId));
		}
		public async Task<byte[]> GetPdfContent(Guid sub, Guid uid, Guid studentId)
		{
			var content = await StorageService.ReadAllBytesAsync(sub, FolderName, getContentPdfFileName(uid, studentId));
			return content;
		}
		public async Task<byte[]> GetHtmlAttachmentContent(Guid sub, Guid attachmentId, Guid studentId)
		{
			var content = await StorageService.ReadAllBytesAsync(sub, FolderName, getAttachmentFileName(attachmentId, studentId));
			return content;
		}
		public async Task<byte[]> GetShareAttachmentContent(Guid sub, Guid attachmentId, Guid studentId)
		{
			var content = await StorageService.ReadAllBytesAsync(sub, FolderName, getAttachmentShareFileName(attachmentId, studentId));
			return content;
		}
		public async Task<IEnumerable<(Guid student, int count)>> GetUnreadCountByStudent(Guid sub)
		{
			var sql = @"select StudentId student, count(*) count  from Textbook	   
                    where SubscriptionId = ? and Unread =true
                    GROUP BY  StudentId";

			var items = await conn.QueryAsync<(Guid student, int count)>(sql, sub);
			return items;
		}
		/// <summary>
		/// Sums the unread flags with a CASE, so a student whose entries are all read still appears
		/// with unread 0.
		/// </summary>
		public async Task<IEnumerable<(Guid student, int unread, int count)>> GetCountByStudent(Guid sub)
		{
			var sql = @"select StudentId student, sum(case when Unread = true then 1 else 0 end) unread, count(*) count  from Textbook	   
                    where SubscriptionId = ? 
                    GROUP BY  StudentId";

			var items = await conn.QueryAsync<(Guid student, int unread, int count)>(sql, sub);
			return items;
		}

		/// <summary>
		/// The window runs from minDate's midnight to one second before the midnight after maxDate,
		/// and an entry counts when its StartTime or EndTime ticks fall inside. Rows are grouped
		/// per student and per StartTime day as dd/mm/yyyy: StartTime/10000000 turns .NET ticks
		/// into seconds since year 1, and subtracting 62135596800 rebases them to the Unix epoch
		/// that strftime expects.
		/// </summary>
		public async Task<IEnumerable<TextbookDailyDoneInfo>> GetDailyDoneInfo(Guid sub, DateTime minDate, DateTime maxDate)
		{
			var minDateTicks = minDate.Date.Ticks;
			var maxDateTicks = maxDate.Date.AddDays(1).AddSeconds(-1).Ticks;

			return await conn.QueryAsync<TextbookDailyDoneInfo>($@"
                SELECT StudentId, strftime('%d/%m/%Y',StartTime/10000000 - 62135596800,'unixepoch') Date, COUNT(*) ItemCount,  SUM(case Done WHEN TRUE THEN 1 ELSE 0 END) DoneCount   
                FROM Textbook  
                WHERE SubscriptionId = ?  AND (StartTime BETWEEN {minDateTicks} AND {maxDateTicks} OR EndTime BETWEEN {minDateTicks} AND {maxDateTicks}) 
                Group by StudentId, strftime('%d/%m/%Y',StartTime/10000000 - 62135596800,'unixepoch')", sub);
		}
		/// <summary>
		/// Matches entries whose StartTime day string equals date formatted as dd/MM/yyyy, grouping
		/// per subject and teacher. Subjects are looked up by code, with an empty Subject when none
		/// matches. Each group receives every entry of that day with the same subject code, so two
		/// teachers of one subject both get the full list for that subject.
		/// </summary>
		public async Task<IEnumerable<TextbookDailySummary>> GetDailySummary(Guid sub, Guid studentId, DateTime date)
		{
			var list = await conn.QueryAsync<TextbookDailySummaryDto>(
				@"
                SELECT Matiere, Teacher, COUNT(*) Count, SUM(case Unread WHEN TRUE THEN 1 ELSE 0 END) Unread, SUM(case Done WHEN TRUE THEN 0 ELSE 1 END) NotDone   
                FROM Textbook  
                WHERE SubscriptionId = ? AND StudentId = ? AND (strftime('%d/%m/%Y',StartTime/10000000 - 62135596800,'unixepoch') = ?) 
                Group by Matiere,Teacher", sub, studentId, date.ToString("dd/MM/yyyy"));
			if (list == null || !list.Any()) return Enumerable.Empty<TextbookDailySummary>();

			var matieres = await GetAllMatieres();
			Func<int, Subject> gm = m => matieres.Where(x => x.Code == m).SingleOrDefault() ?? new Subject();

			var allDetails = await GetTextbookByDate(sub, studentId, date);
			Func<int, IEnumerable<TextbookDaily>> gd = m => allDetails.Where(x => x.Matiere == m);

			return list.Select(x => new TextbookDailySummary(x, gm(x.Matiere), gd(x.Matiere)));
		}
		/// <summary>
		/// Lists one day's entries, with document counts from a correlated subquery. Type is filled
		/// afterwards from all types and stays null for an unknown code.
		/// </summary>
		public async Task<IEnumerable<TextbookDaily>> GetTextbookByDate(Guid sub, Guid studentId, DateTime date)
		{
			var list = await conn.QueryAsync<TextbookDaily>(
				@"
                SELECT strftime('%d/%m/%Y',StartTime/10000000 - 62135596800,'unixepoch') as Date,t.Matiere, t.Id, t.UId, t.Type TypeCode, t.Subject, t.Unread, t.Done, (Select COUNT(*) FROM Textbook_Document WHERE TextbookId = t.Id) AS AttachmentsCount 
                FROM Textbook t
                WHERE t.SubscriptionId = ? AND t.StudentId = ? AND (strftime('%d/%m/%Y',StartTime/10000000 - 62135596800,'unixepoch') = ?) ", sub, studentId, date.ToString("dd/MM/yyyy"));

			if (list != null && list.Any())
			{
				var types = await GetAllTypes();
				list.ForEach(x => x.Type = types.Where(i => i.Code == x.TypeCode).SingleOrDefault());
			}
			return list ?? Enumerable.Empty<TextbookDaily>();
		}

		/// <summary>
		/// Unlike the daily methods, start keeps its time of day, while end is pushed to one second
		/// before the following midnight: with end at midnight the whole end day is covered. An
		/// entry counts when its StartTime or EndTime falls inside.
		/// </summary>
		public async Task<IEnumerable<TextbookDailySummary>> GetWeeklySummary(Guid sub, Guid studentId, DateTime start, DateTime end)
		{
			var startTicks = start.Ticks;
			var endTicks = end.AddDays(1).AddSeconds(-1).Ticks;
			var list = await conn.QueryAsync<TextbookDailySummaryDto>(
				$@"
                SELECT Matiere, Teacher,  COUNT(*) Count, SUM(case Unread WHEN TRUE THEN 1 ELSE 0 END) Unread, SUM(case Done WHEN TRUE THEN 0 ELSE 1 END) NotDone   
                FROM Textbook  
                WHERE SubscriptionId = ? AND StudentId = ? AND (StartTime BETWEEN {startTicks} AND {endTicks} OR EndTime BETWEEN {startTicks} AND {endTicks}) 
                Group by Matiere,Teacher", sub, studentId);
			if (list == null || !list.Any()) return Enumerable.Empty<TextbookDailySummary>();

			var matieres = await GetAllMatieres();
			Func<int, Subject> gm = m => matieres.Where(x => x.Code == m).SingleOrDefault();

			var allDetails = await GetTextbookByWeek(sub, studentId, start, end);
			Func<int, IEnumerable<TextbookDaily>> gd = m => allDetails.Where(x => x.Matiere == m);

			return list.Select(x => new TextbookDailySummary(x, gm(x.Matiere) ?? new Subject(), gd(x.Matiere)));
		}

		/// <summary>
		/// Uses the same window and overlap test as GetWeeklySummary, so these details line up with
		/// the summary groups built from them.
		/// </summary>
		public async Task<IEnumerable<TextbookDaily>> GetTextbookByWeek(Guid sub, Guid studentId, DateTime start, DateTime end)
		{
			var startTicks = start.Ticks;
			var endTicks = end.AddDays(1).AddSeconds(-1).Ticks;

			var sql = $@"
                SELECT strftime('%d/%m/%Y',StartTime/10000000 - 62135596800,'unixepoch') as Date, t.Matiere, t.Id, t.UId, t.Type TypeCode, t.Subject, t.Unread, t.Done, (Select COUNT(*) FROM Textbook_Document WHERE TextbookId = t.Id) AS AttachmentsCount 
                FROM Textbook t
                WHERE t.SubscriptionId = ? AND t.StudentId = ? AND (StartTime BETWEEN {startTicks} AND {endTicks} OR EndTime BETWEEN {startTicks} AND {endTicks}) ";


			var list = await conn.QueryAsync<TextbookDaily>(sql, sub, studentId);

			if (list != null && list.Any())
			{
				var types = await GetAllTypes();
				list.ForEach(x => x.Type = types.Where(i => i.Code == x.TypeCode).SingleOrDefault());
			}
			return list ?? Enumerable.Empty<TextbookDaily>();

		}

		/// <summary>
		/// Newest first by StartTime. Date carries the raw StartTime value rather than a formatted
		/// day, and Type is null for an unknown code.
		/// </summary>
		public async Task<IEnumerable<TextbookMatiere>> GetAllTBByMatiere(Guid sub, Guid studentId, int matiere)
		{
			var list = await conn.QueryAsync<TextbookMatiere>(
				@"
                SELECT t.Id, t.UId, t.Type TypeCode, t.Subject,StartTime Date, t.Unread, t.Done, (Select COUNT(*) FROM Textbook_Document WHERE TextbookId = t.Id) AS AttachmentsCount 
                FROM Textbook t
                WHERE t.SubscriptionId = ? AND t.StudentId = ? AND Matiere = ?
                ORDER BY StartTime DESC", sub, studentId, matiere);

			if (list == null || !list.Any()) return Enumerable.Empty<TextbookMatiere>();

			var ts = await GetAllTypes();
			Func<int, TextbookType> gt = t => ts.Where(x => x.Code == t).SingleOrDefault();
			list.ForEach(x => x.Type = gt(x.TypeCode));
			return list;
		}
		/// <summary>
		/// Covers the whole calendar day of date for one subject code. Only a null result returns
		/// early; an empty list still runs the two lookups and yields an empty sequence. Document
		/// counts are matched on UId and default to 0.
		/// </summary>
		public async Task<IEnumerable<TextbookInfo>> GetDailyDetail(Guid sub, Guid studentId, DateTime date, Subject matiere)
		{
			var fromTicks = date.Date.Ticks;
			var toTicks = date.Date.AddDays(1).AddSeconds(-1).Ticks;
			var list = await conn.QueryAsync<TextbookDto>($@"
                SELECT *   
                FROM Textbook  
                WHERE SubscriptionId = ? AND StudentId = ? AND Matiere = ? AND (StartTime BETWEEN {fromTicks} AND {toTicks} OR EndTime BETWEEN {fromTicks} AND {toTicks})", sub, studentId, matiere.Code);
			if (list == null) return Enumerable.Empty<TextbookInfo>();

			var types = await GetAllTypes();
			var documents = await GetDocumentsCount(sub, studentId);
			return list.Select(x => new TextbookInfo(x, types.Where(i => i.Code == x.Type).SingleOrDefault(), documents.Where(i => i.UId == x.UId).Select(i => i.Count).SingleOrDefault()));
		}

		/// <summary>
		/// Returns null for an unknown id. A download runs when IsDownloaded is false or the HTML
		/// file is missing, but only if the row has a DownloadUrl. Without internet access it
		/// throws InternetConnectionException before anything changes. A null download result
		/// leaves files and rows untouched. Clearing the unread flag updates only the database:
		/// item keeps the values read at the start, and the model is built from it.
		/// </summary>
		public async Task<TextbookModel> Get(Guid id)
		{
			var item = await conn.FindAsync<TextbookDto>(id);
			if (item == null) return null;
			var found = await FileContentExists(item.SubscriptionId, item.UId, item.StudentId);

			if (item.IsDownloaded == false || found == false)
			{
				if (!String.IsNullOrEmpty(item.DownloadUrl))
				{
					if (connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet) throw new InternetConnectionException();

					var tb = await this.downloadService.DownloadFileAsObjectAsync<Textbook>(item.DownloadUrl, System.Threading.CancellationToken.None);
					if (tb != null)
					{
						await StorageService.WriteAllBytesAsync(item.SubscriptionId, FolderName, getContentHtmlFileName(item.UId, item.StudentId), tb.Content);
						// Removes the entry's old attachment files, document rows and schoolbag
						// rows before the downloaded documents are inserted. This also empties
						// what GetSchoolbags reads further down.
						await this.DeleteAttachments(item.SubscriptionId, item.StudentId, item.UId);
						if (tb.Attachments != null && tb.Attachments.Any())
						{
							var attachments = tb.Attachments.Select(a => new TextbookDocumentDto(item.Id, a));
							// true runs the inserts in one transaction. Only non-empty attachment
							// contents are written, under the 'ah-' name.
							await conn.InsertAllAsync(attachments, true);
							foreach (var a in tb.Attachments)
							{
								if (a.Content != null && a.Content is not null && a.Content.Any())
								{
									await StorageService.WriteAllBytesAsync(item.SubscriptionId, FolderName, getAttachmentFileName(a.DownloadId, item.StudentId), a.Content);
								}
							}
						}

						// Set only when the flag was false, so a download triggered solely by a
						// missing file leaves an already-true flag alone.
						if (item.IsDownloaded == false)
						{
							await conn.ExecuteAsync(
													  "update Textbook set IsDownloaded=true WHERE Id = ? ",
													 id);
						}
					}
				}
			}

			if (item.Unread)
			{
				await conn.ExecuteAsync(
						   "UPDATE Textbook Set Unread = false WHERE Id = ? ",
						   id);
				// The queued code is the UId as a number when ToLong gives anything but -1, and
				// otherwise the Guid text; UpdateUnread parses both forms back.
				var code = item.UId.ToLong();
				var ms = code == -1 ? item.UId.ToString() : code.ToString();
				schoolQueueService.Post(MobileMessageType.ReadTextbook, ms);
			}
			var type = await GetType(item.Type);
			var matiere = await GetMatiere(item.Matiere);
			var content = await GetHtmlContent(item.SubscriptionId, item.UId, item.StudentId);
			if (content != null)
			{
				content = content.HTMLWebSource();
			}
			var docs = await GetAttachments(id);

			var schoolbags = await GetSchoolbags(id);

			return new TextbookModel(item, type, matiere, content, docs, schoolbags);
		}

		/// <summary>
		/// Resolves the row Id from subscription, student and UId, then delegates, so downloading
		/// and read marking happen as in Get(id).
		/// </summary>
		public async Task<TextbookModel> Get(Guid sub, Guid studentId, Guid uId)
		{
			var id = await conn.ExecuteScalarAsync<Guid?>("select id from Textbook where SubscriptionId = ? AND StudentId = ? and UId = ?", sub, studentId, uId);
			if (id == null) return null;
			return await Get(id.Value);
		}
		/// <summary>
		/// An unknown id matches no row and changes nothing.
		/// </summary>
		public async Task SetDone(Guid id, bool done)
		{
			await conn.ExecuteAsync(
								@"UPDATE Textbook Set Done = ? WHERE Id = ? ",
								done, id);

		}

		/// <summary>
		/// Any failure is reported as 0 instead of being thrown.
		/// </summary>
		public async Task<int> UnreadCount(Guid sub)
		{
			try
			{
				var count = await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Textbook WHERE  SubscriptionId = ? AND  Unread = true", sub);

				return count;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		#region Files Management
		/// <summary>
		/// Each name is a prefix plus both Guids in N format, which is 32 hex digits without
		/// hyphens. The prefixes are 'h' for entry HTML, 'p' for entry PDF, 'ah' for an attachment
		/// and 'as' for its share file. An HTML name is 'h-' + 32 + '-' + 32 characters, 67 in all.
		/// </summary>
		private string getContentHtmlFileName(Guid uid, Guid studentId) => $"h-{uid:N}-{studentId:N}";
		private string getContentPdfFileName(Guid uid, Guid studentId) => $"p-{uid:N}-{studentId:N}";
		private string getAttachmentFileName(Guid downloadId, Guid studentId) => $"ah-{downloadId:N}-{studentId:N}";
		private string getAttachmentShareFileName(Guid downloadId, Guid studentId) => $"as-{downloadId:N}-{studentId:N}";
		#endregion
		/// <summary>
		/// Child tables are cleared first because their subqueries find the entries through
		/// Textbook; deleting Textbook first would leave those rows unmatched. The file call
		/// receives only the subscription and folder, not the student. An exception calls
		/// Debugger.Break and returns Error.
		/// </summary>
		public async Task<MessageProcessResult> DeleteAll(Guid sub, Guid studentId)
		{
			try
			{

				await conn.ExecuteAsync("DELETE FROM Textbook_Document_Schoolbag WHERE TextbookId IN (SELECT Id From Textbook WHERE SubscriptionId = ? and StudentId = ?)", sub, studentId);

				await conn.ExecuteAsync("DELETE FROM Textbook_Document WHERE TextbookId IN (SELECT Id From Textbook WHERE SubscriptionId = ? and StudentId = ?)", sub, studentId);


				await conn.ExecuteAsync("DELETE FROM Textbook Where SubscriptionId = ? and StudentId = ?", sub, studentId);
				await StorageService.DeleteAllFiles(sub, FolderName);
				return MessageProcessResult.Zero;
			}
			catch (Exception)
			{
				System.Diagnostics.Debugger.Break();
				return MessageProcessResult.Error;
			}
		}

        /// <summary>
        /// For one entry UId, removes the 'ah-' and 'as-' file of each document, then the schoolbag
        /// rows and document rows. The Textbook row and its HTML file stay. Files go first because
        /// their names come from the rows deleted afterwards. Exceptions reach the caller.
        /// </summary>
        public async Task DeleteAttachments(Guid sub, Guid studentId, Guid uId)
		{
			// Files Delete
			var docs = await conn.QueryAsync<SchoolbagDocumentKey>("SELECT t.SubscriptionId, d.DownloadId, t.StudentId  \r\n                                                                    FROM Textbook_Document d INNER JOIN Textbook t ON t.Id = d.TextbookId \r\n                                                                    WHERE t.SubscriptionId = ? and t.StudentId = ? and t.UId = ? ",
				sub, studentId, uId);

			if (docs != null)
			{
				foreach (var item in docs)
				{
					await StorageService.DeleteFile(item.SubscriptionId, FolderName, getAttachmentFileName(item.Id, item.StudentId));
					await StorageService.DeleteFile(item.SubscriptionId, FolderName, getAttachmentShareFileName(item.Id, item.StudentId));
				}
			}

			// Database Delete.

			await conn.ExecuteAsync("DELETE FROM Textbook_Document_Schoolbag WHERE TextbookId IN (SELECT Id From Textbook WHERE SubscriptionId = ? AND StudentId = ? AND UId = ?)", sub, studentId, uId);

			await conn.ExecuteAsync("DELETE FROM Textbook_Document WHERE TextbookId IN (SELECT Id From Textbook WHERE SubscriptionId = ? AND StudentId = ? AND UId = ?)", sub, studentId, uId);

		}

        /// <summary>
        /// Removes files and child rows as DeleteAttachments does, then the Textbook row and its
        /// HTML file. unread is read before the row is gone, so deleting an unread entry reports
        /// Changes(-1).
        /// </summary>
        public async Task<MessageProcessResult> Delete(Guid sub, Guid studentId, Guid uId)
		{
			try
			{
				// Files Delete
				var docs = await conn.QueryAsync<SchoolbagDocumentKey>("SELECT t.SubscriptionId, d.DownloadId, t.StudentId  \r\n                                                                        FROM Textbook_Document d INNER JOIN Textbook t ON t.Id = d.TextbookId \r\n                                                                        WHERE t.SubscriptionId = ? and t.StudentId = ? and t.UId = ? ", sub, studentId, uId);
				if (docs != null)
				{
					foreach (var item in docs)
					{
						await StorageService.DeleteFile(item.SubscriptionId, FolderName, getAttachmentFileName(item.Id, item.StudentId));
						await StorageService.DeleteFile(item.SubscriptionId, FolderName, getAttachmentShareFileName(item.Id, item.StudentId));
					}
				}

				// Database Delete.
				var unread = await conn.ExecuteScalarAsync<bool>("select unread from Textbook Where SubscriptionId = ? AND StudentId = ? AND UId = ?", sub, studentId, uId);

				await conn.ExecuteAsync("DELETE FROM Textbook_Document_Schoolbag WHERE TextbookId IN (SELECT Id From Textbook WHERE SubscriptionId = ? AND StudentId = ? AND UId = ?)", sub, studentId, uId);

				await conn.ExecuteAsync("DELETE FROM Textbook_Document WHERE TextbookId IN (SELECT Id From Textbook WHERE SubscriptionId = ? AND StudentId = ? AND UId = ?)", sub, studentId, uId);

				await conn.ExecuteAsync("DELETE FROM Textbook Where SubscriptionId = ? AND StudentId = ? AND UId = ?", sub, studentId, uId);




				await StorageService.DeleteFile(sub, FolderName, getContentHtmlFileName(uId, studentId));
				return unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;
			}
			catch (Exception)
			{
				System.Diagnostics.Debugger.Break();
				return MessageProcessResult.Error;
			}
		}
		/// <summary>
		/// Upserts one incoming entry. Type and subject rows are replaced whenever present. A new
		/// entry is inserted with the Id of its new TextbookDto and counts as unread unless Unread
		/// is false. An existing entry keeps its Id, and its HTML file, 'ah-' files and document
		/// rows are removed before new ones are written. Only new unread entries make the result
		/// non-zero.
		/// </summary>
		public async Task<MessageProcessResult> Update(Guid sub, Guid studentId, Textbook data)
		{
			try
			{


				if (data.Type != null)
				{
					var ti = new TextbookTypeDto(data.Type);
					await conn.InsertOrReplaceAsync(ti);
				}
				if (data.Matiere != null)
				{
					var m = new MatiereDto(data.Matiere);
					await conn.InsertOrReplaceAsync(m);
				}
				int unreads = 0;
				var itemId = await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Textbook WHERE SubscriptionId = ? And UId = ? And StudentId = ?", sub, data.UId, studentId);
				if (itemId == null)
				{
					unreads += data.Unread != false ? 1 : 0;
					var item = new TextbookDto(sub, studentId, data);
					itemId = item.Id;
					await conn.InsertAsync(item);
				}
				else
				{
					var item = new TextbookDto(itemId.Value, sub, studentId, data);
					await conn.UpdateAsync(item);
					await StorageService.DeleteFile(sub, FolderName, getContentHtmlFileName(data.UId, studentId));

					// Collected before the DELETE below, because the file names need each
					// DownloadId.
					var oldAttachments = (await conn.QueryAsync<GuidResult>("select DownloadId Id FROM Textbook_Document WHERE TextbookId IN (SELECT Id From Textbook WHERE SubscriptionId = ? AND UId = ? AND StudentId = ?)", sub, data.UId, studentId))?.Select(x => x.Id);
					if (oldAttachments != null && oldAttachments.Any())
					{
						foreach (var da in oldAttachments)
						{
							await StorageService.DeleteFile(sub, FolderName, getAttachmentFileName(da.Value, studentId));
						}
					}
					await conn.ExecuteAsync("DELETE FROM Textbook_Document WHERE TextbookId IN (SELECT Id From Textbook WHERE SubscriptionId = ? AND UId = ? AND StudentId = ?)", sub, data.UId, studentId);
				}

				// When no content arrives, the HTML file deleted above stays absent, and a later
				// Get re-downloads it if the row has a DownloadUrl.
				if (data.Content != null && data.Content is not null && data.Content.Any())
				{
					await StorageService.WriteAllBytesAsync(sub, FolderName, getContentHtmlFileName(data.UId, studentId), data.Content);
				}
				if (data.Attachments != null && data.Attachments.Any())
				{
					var attachments = data.Attachments.Select(a => new TextbookDocumentDto(itemId.Value, a));
					await conn.InsertAllAsync(attachments, true);
					foreach (var a in data.Attachments)
					{
						if (a.Content != null && a.Content is not null && a.Content.Any())
						{
							await StorageService.WriteAllBytesAsync(sub, FolderName, getAttachmentFileName(a.DownloadId, studentId), a.Content);
						}
					}
				}

				return unreads > 0 ? MessageProcessResult.Changes(unreads) : MessageProcessResult.NoChanges;
			}
			catch (Exception)
			{
				System.Diagnostics.Debugger.Break();
				return MessageProcessResult.Error;
			}
		}

		/// <summary>
		/// code is either a number, turned into a Guid by ToGuid, or Guid text, matching the two
		/// forms Get posts; anything else is ignored. Only the first unread row with that UId in
		/// the subscription is changed, for any student. A null sub matches nothing, since SQL '=
		/// NULL' is never true.
		/// </summary>
		internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string code)
		{
			if (string.IsNullOrEmpty(code)) return MessageProcessResult.NoChanges;

			Guid csn;
			if (long.TryParse(code, out long i))
				csn = i.ToGuid();
			else if (!Guid.TryParse(code, out csn))
				return MessageProcessResult.NoChanges;

			var itemId = await conn.ExecuteScalarAsync<Guid?>("select Id from Textbook WHERE SubscriptionId = ? And UId = ? And Unread=true limit 1", sub, csn);
			if (itemId == null) return MessageProcessResult.NoChanges;


			await conn.ExecuteAsync("UPDATE Textbook Set Unread = false where Id = ? ", itemId);
			return MessageProcessResult.Changes(1);

		}
	}
}
