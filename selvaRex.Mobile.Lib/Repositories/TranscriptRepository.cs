/*
 * Keeps transcript rows in a local SQLite table and their image bytes in per-subscription app
 * storage under a "transcripts" folder, queried by subscription and student. Student, year and
 * code pick out one transcript in both stores, because file names are built from those three
 * values. Update, Delete and DeleteAll write the table and the files together, report the change
 * in unread rows as a MessageProcessResult, and return Error on any exception. Get reads one row,
 * downloads missing content when online, marks it read and posts a ReadBulletin message whose
 * "student.year.code" key has the same form that UpdateUnread parses.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.IServices;
using selvaRex.Mobile.Lib.Services;
using Microsoft.Maui.Networking;
using Nexsoft.Mobile.Framework.Exceptions;
using SQLite;
using System.Diagnostics;


namespace selvaRex.Mobile.Lib.Repositories;

public class TranscriptRepository
{
    private readonly SQLiteAsyncConnection conn;
    /// <summary>
    /// Receives the read notice that Get posts when it opens an unread transcript.
    /// </summary>
    private readonly SchoolQueueService schoolQueueService;
    private readonly IDownloadFileService downloadService;
    /// <summary>
    /// Checked in Get before a download; only NetworkAccess.Internet lets the download go ahead.
    /// </summary>
    private readonly IConnectivity connectivity;


    public TranscriptRepository(SQLiteAsyncConnection database,
        SchoolQueueService schoolQueueService,
        IDownloadFileService downloadService,
        IConnectivity connectivity)
    {
        conn = database;
        this.schoolQueueService = schoolQueueService;
        this.downloadService = downloadService;
        this.connectivity = connectivity;
    }

    /// <summary>
    /// Image file name built from the studentId in N format (32 hex digits, no dashes), the year
    /// with slashes removed and the code; e.g. year "x/y" and code 5 give "ti-&lt;32 hex&gt;-xy-5".
    /// Get, Update and Delete all use it, so they reach the same file.
    /// </summary>
    private string getImgFileName(Guid studentId, string year, int code)
    {
        return $"ti-{studentId:N}-{year.Replace("/", "")}-{code}";
    }

    /// <summary>
    /// Same pattern with a "tp-" prefix; only Get uses it, to build the path handed back in
    /// TranscriptModel.
    /// </summary>
    private string getPdfFileName(Guid studentId, string year, int code)
    {
        return $"tp-{studentId:N}-{year.Replace("/", "")}-{code}";
    }

    //indicates if there are notification to show as badge on the app icon if running
    public async Task<int> UnreadCount(Guid sub)
    {
        try
        {
            // Counts unread rows of one subscription across all its students.
            var count = await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Transcript WHERE " +
                " SubscriptionId = ? AND " +
                " Unread = true", sub);
            return count;

        }
        catch (Exception x)
        {
            //ignoring any read error. as it happens when the schooling year is changing and before any sync is done
            //with the new year DB. Stating the app with shellcontent will cause the asking for selecting a linked child
            return 0;
        }
    }
    /// <summary>
    /// Returns null when no row has this id. The row b is read before any update, so the returned
    /// model carries the Unread and IsDownloaded values as they were on entry.
    /// </summary>
    public async Task<TranscriptModel?> Get(Guid id)
    {
        var b = await conn.FindAsync<TranscriptDto>(id);
        if (b == null)
        {
            return null;
        }
        var exists = await StorageService.FileExists(b.SubscriptionId, "transcripts", getImgFileName(b.StudentId, b.Year, b.Code));
        // A download is tried when the row was never marked downloaded or its image file is gone;
        // with no DownloadUrl the method goes on and reads whatever is stored.
        if (!b.IsDownloaded || !exists)
        {
            if (!string.IsNullOrEmpty(b.DownloadUrl))
            {
                // Throws instead of falling back to stored data, so callers must handle
                // InternetConnectionException when content is missing.
                if(connectivity.NetworkAccess != NetworkAccess.Internet)
                {
                    throw new InternetConnectionException();
                }
                var tr = await downloadService.DownloadFileAsObjectAsync<Transcript>(b.DownloadUrl, CancellationToken.None, true);
                if (tr != null)
                {
                    // Null or empty Content writes nothing and leaves IsDownloaded unchanged, so
                    // the next Get tries the download again.
                    if (tr.Content != null && tr.Content.Any())
                    {
                        await StorageService.WriteAllBytesAsync(b.SubscriptionId, "transcripts", getImgFileName(b.StudentId, b.Year, b.Code), tr.Content)
                            .ConfigureAwait(false);
                        if (!b.IsDownloaded)
                        {
                            await conn.ExecuteAsync("update Transcript set IsDownloaded=true where Id = ?", id);
                        }
                    }

                }
            }
        }
        // The "AND Unread = true" guard keeps a repeated update from changing anything; the posted
        // key uses the default Guid format, followed by year and code.
        if (b.Unread)
        {
            await conn.ExecuteAsync("UPDATE Transcript Set Unread = false WHERE Id = ? AND Unread = true", id);
            schoolQueueService.Post(MobileMessageType.ReadBulletin, $"{b.StudentId}.{b.Year}.{b.Code}");
        }
        // Reads the image file even when the download above was skipped or returned nothing.
        var content = await StorageService.ReadAllBytesAsync(b.SubscriptionId, "transcripts", getImgFileName(b.StudentId, b.Year, b.Code));
        var fileName = StorageService.GetFullName(b.SubscriptionId, "transcripts", getPdfFileName(b.StudentId, b.Year, b.Code));
        return new TranscriptModel(b, content, fileName);
    }

    public async Task<IEnumerable<(Guid student, int count)>> GetUnreadCountByStudent(Guid sub)
    {
        // Only students with at least one unread row appear in the result.
        var sql = @"select StudentId student, count(*) count  from Transcript	   
                    where SubscriptionId = ? and Unread =true
                    GROUP BY  StudentId";
        return await conn.QueryAsync<(Guid, int)>(sql, sub);
    }
    public async Task<IEnumerable<(Guid student, int count)>> GetCountByStudent(Guid sub)
    {
        var sql = @"select StudentId student, count(*) count  from Transcript	   
                    where SubscriptionId = ?
                    GROUP BY  StudentId";
        return await conn.QueryAsync<(Guid, int)>(sql, sub);
    }

    /// <summary>
    /// Newest first by Date.
    /// </summary>
    public async Task<IEnumerable<TranscriptInfo>> GetList(Guid sub, Guid studentId)
    {
        var list = await
            conn.QueryAsync<TranscriptInfo>("SELECT * FROM Transcript WHERE SubscriptionId = ? AND StudentId = ?"
                + "  ORDER BY Date DESC", sub, studentId);

        return list;

    }

        /// <summary>
        /// Removes the student's rows, then deletes every file in the subscription's transcripts
        /// folder; on any exception it calls Debugger.Break and returns Error.
        /// </summary>
        public async Task<MessageProcessResult> DeleteAll(Guid sub, Guid studentId)
        {
            try
            {
                await conn.ExecuteAsync("DELETE FROM Transcript Where SubscriptionId = ? and StudentId = ?", sub, studentId);
                await StorageService.DeleteAllFiles(sub, "transcripts");
                return MessageProcessResult.Zero;
            }
            catch (Exception x)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }

        }

     public async Task<MessageProcessResult> Delete( Guid sub, Guid studentId, string year, int code)
        {
            try
            {
                // Unread is read before the delete because the row is gone afterwards; removing an
                // unread row reports Changes(-1) so the unread total can drop by one.
                var unread = await conn.ExecuteScalarAsync<bool>("select unread FROM Transcript Where SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?", sub, studentId, year, code);
                await conn.ExecuteAsync("DELETE FROM Transcript Where SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?", sub, studentId, year, code);
                await StorageService.DeleteFile(sub, "transcripts", getImgFileName(studentId, year, code));
                return unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges  ;
            }
            catch (Exception x)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }

        }

        public async Task<MessageProcessResult> Update(Guid sub,Guid studentId,  Transcript bull)
        {
            try
            {
                // SingleOrDefault throws if more than one row matches, which lands in the catch
                // and returns Error.
                var bullId = (await conn.QueryAsync<UnreadId>("SELECT Id, Unread FROM Transcript WHERE SubscriptionId = ? And StudentId = ? And Year = ? And Code = ?",
                   sub, studentId, bull.Year, bull.Code)).SingleOrDefault();

                if (bullId == null)
                {
                    var row = new TranscriptDto(sub,  studentId, bull);
                    await conn.InsertAsync(row);
                }
                else
                {
                    // An existing row keeps its Id and its stored Unread flag, so resending a
                    // transcript that was already opened leaves it read.
                    bull.Unread = bullId.Unread;
                    var row = new TranscriptDto(bullId.Id, sub, bull);
                    await conn.UpdateAsync(row);
                }
                //save the content to app storage
                if (bull.Content != null)
                {
                    // Null Content leaves any stored file as it is.
                    await StorageService.WriteAllBytesAsync(sub, "transcripts", getImgFileName(studentId, bull.Year, bull.Code), bull.Content);
                }
                // The result follows the final Unread value: the incoming flag for a new row, the
                // stored flag for an existing one.
                return bull.Unread ? MessageProcessResult.Changes(1) : MessageProcessResult.NoChanges;
            }
            catch (Exception x)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }

        }

        internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string? key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return MessageProcessResult.NoChanges;
            }


            // Key form is studentId.year.code, as posted by Get; e.g. "<guid>.x/y.5" splits into
            // three parts, and any parts after the third are ignored.
            var parts = key.Split('.');
            if (parts.Length < 3)
            {
                return MessageProcessResult.NoChanges;
            }
            var studentId = Guid.Parse(parts[0]);
            var year = parts[1];
            var code = int.Parse(parts[2]);
          

            var unread = await conn.ExecuteScalarAsync<bool?>("select Unread from Transcript where SubscriptionId = ? " +
                " And StudentId = ? And Year = ? And Code = ?", sub, studentId, year, code);
            // No matching row (null) or a row already read changes nothing.
            if (!unread.HasValue || !unread.Value)
            {
                return MessageProcessResult.NoChanges;
            }

            var n = await conn.ExecuteAsync("UPDATE Transcript Set Unread = false where SubscriptionId = ?" +
                " And StudentId = ? And Year = ? And Code = ?", sub, studentId, year, code);
            return MessageProcessResult.Changes(1);

        }

    

}
