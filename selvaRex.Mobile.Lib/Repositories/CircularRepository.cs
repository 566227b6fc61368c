/*
 * Keeps circulars for each subscription in the SQLite table Circulars, and stores each circular's
 * HTML body as a file named from its code in the "circulars" folder. Get loads a row and downloads
 * the body when the row is not flagged as downloaded or the file is missing. It then marks an
 * unread circular as read, posts a read message to the school queue and returns the cleaned
 * content. Update inserts or updates rows from incoming circulars, and Delete and DeleteAll remove
 * rows and files. The mutating methods return a MessageProcessResult whose change amount follows
 * the unread count.
 */
using selvaRex.Mobile.Lib.IServices;
using selvaRex.Mobile.Lib.Models;
using Nexsoft.Mobile.Framework.Exceptions;
using Nexsoft.Mobile.Framework.Helpers;
using SQLite;
using System.Diagnostics;
using selvaRex.Mobile.Lib.Services;

namespace selvaRex.Mobile.Lib.Repositories;

public class CircularRepository
{
	readonly SQLiteAsyncConnection conn;
	readonly IDownloadFileService downloadService;
	readonly SchoolQueueService schoolQueueService;
	readonly IConnectivity connectivity;

	public CircularRepository(SQLiteAsyncConnection database, IDownloadFileService downloadService, SchoolQueueService schoolQueueService, IConnectivity connectivity)
	{
		this.conn = database;
		this.downloadService = downloadService;
		this.schoolQueueService = schoolQueueService;
		this.connectivity = connectivity;
	}

	/// <summary>
	/// The file name depends only on the code, so code 57 gives "ch-57". Get, Delete and Update all
	/// build it the same way so they reach the same file.
	/// </summary>
	string getHtmlFileName(int code) => $"ch-{code}";

	public async Task<CircularModel?> Get(Guid sub,int code)
    {
		var lst = await conn.QueryAsync<CircularDto>("select * from Circulars where SubscriptionId = ? and code = ?", sub, code);
		// SingleOrDefault gives null when no row matches and throws when more than one row shares
		// this subscription and code.
		var cir = lst.SingleOrDefault();
		if (cir == null) return null;

		var htmlFileExists = await StorageService.FileExists(sub, "circulars", getHtmlFileName(cir.Code));
		// A download is tried when either the flag is unset or the file has gone, so a deleted
		// file is fetched again even for a row already marked downloaded.
		if (!cir.IsDownloaded || !htmlFileExists)
		{
			if (!string.IsNullOrEmpty(cir.DownloadUrl))
			{
			    // Without internet access the caller gets an InternetConnectionException instead
			    // of stale or missing content.
			    if(connectivity.NetworkAccess !=  NetworkAccess.Internet) throw new InternetConnectionException();
				var fileBytes = await downloadService.DownloadFileAsObjectAsync<Circular>(cir.DownloadUrl, CancellationToken.None, true);
				// A null or empty download writes nothing and leaves IsDownloaded unset, so the
				// next Get tries again.
				if (fileBytes != null && fileBytes.Content != null && fileBytes.Content.Any())
				{
					await StorageService.WriteAllBytesAsync(sub, "circulars", getHtmlFileName(fileBytes.Code), fileBytes.Content).ConfigureAwait(false);
					// The flag is written only when it is still false; when only the file was
					// missing, just the file is rewritten.
					if(!cir.IsDownloaded)
						await conn.ExecuteAsync("update Circulars set IsDownloaded=true where SubscriptionId = ? and code = ?", sub, code);
				}
			}
		}
		// The row is marked read and the queue message is posted only on the first Get of an
		// unread circular, because later calls see Unread as false.
		if (cir.Unread)
		{
			await conn.ExecuteAsync("UPDATE Circulars Set Unread = false WHERE Id = ?",cir.Id);
            schoolQueueService.Post(MobileMessageType.ReadCircular, code.ToString());
        }
		// The stored text goes through HTMLWebSource and then RemoveTargetAttribute before it is
		// wrapped in the model.
		var content = await StorageService.ReadAllTextAsync(cir.SubscriptionId, "circulars", getHtmlFileName(cir.Code));
		content=content.HTMLWebSource();
		content = content.RemoveTargetAttribute();
		return new CircularModel(cir, content);
	}
	/// <summary>
	/// Any query failure yields 0 instead of an exception.
	/// </summary>
	public async Task<int> UnreadsCount(Guid sub)
	{
		try
		{
			return await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) [Count] FROM Circulars WHERE  Unread = true and SubscriptionId = ?", sub);
		}
		catch (Exception ex)
		{
			return 0;
		}
	}
    /// <summary>
    /// Newest first. On failure it breaks into an attached debugger and returns an empty sequence.
    /// </summary>
    public async Task<IEnumerable<CircularInfo>> GetList(Guid sub)
    {
        try
        {
            return await conn.QueryAsync<CircularInfo>("SELECT Id, Code, Date, Title, Description, Type, Unread FROM Circulars WHERE SubscriptionId = ? ORDER BY Date DESC", sub);
        }
        catch (Exception ex)
        {
            Debugger.Break();
            return Enumerable.Empty<CircularInfo>();
        }
    }
    public async Task<CircularInfo?> GetInfo(Guid? sub, int code)
    {
        try
        {
            return (await conn.QueryAsync<CircularInfo>("SELECT Id, Code, Date, Title, Description, Type, Unread FROM Circulars WHERE SubscriptionId = ? AND Code = ? ORDER BY Date DESC", sub, code))?.SingleOrDefault();
		}
        catch (Exception ex)
        {
            Debugger.Break();
            return null;
        }
    }
    /// <summary>
    /// Rows are deleted before files, so if the file step fails the rows are already gone and the
    /// result is Error.
    /// </summary>
    public async Task<MessageProcessResult> DeleteAll(Guid sub)
    {
        try
        {
            await conn.ExecuteAsync("DELETE FROM Circulars Where SubscriptionId = ?", sub);
            await StorageService.DeleteAllFiles(sub, "circulars");
            return MessageProcessResult.Zero;
        }
        catch (Exception ex)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }
    public async Task<MessageProcessResult> Delete(Guid sub, int code)
    {
        try
        {
            // The unread flag is read before the delete, because the row no longer exists
            // afterwards.
            var unread= await conn.ExecuteScalarAsync<bool>("select unread from Circulars Where SubscriptionId = ? and Code = ?",sub, code);

            await conn.ExecuteAsync("DELETE FROM Circulars Where SubscriptionId = ? and Code = ?", sub, code);
            await StorageService.DeleteFile(sub, "circulars", getHtmlFileName(code));
			// Changes(-1) reports that one unread circular left the count; a read circular reports
			// NoChanges.
			return unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;

        }
        catch (Exception ex)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }
    public async Task<MessageProcessResult> Update(Guid sub, Circular circular)
    {
        try
        {
            // The lookup returns the existing row's Id and Unread flag, or null when this code is
            // new for the subscription.
            var id = (await conn.QueryAsync<UnreadId>("SELECT Id, Unread FROM Circulars WHERE SubscriptionId = ? And Code = ?", sub, circular.Code))?.SingleOrDefault();
            CircularDto cir;
            if (id == null){
                cir=new CircularDto(sub, circular);
                await conn.InsertAsync(cir);
            }
            else{
                // The stored flag overrides the incoming one, so a circular that was already read
                // stays read when it is sent again.
                circular.Unread = id.Unread;
                cir = new CircularDto(id.Id, sub, circular);
                await conn.UpdateAsync(cir);
            }
            // The body file is written only for non-empty content; otherwise any existing file is
            // kept.
            if (circular.Content != null && circular.Content.Any())
                await StorageService.WriteAllBytesAsync(sub, "circulars", getHtmlFileName(circular.Code), circular.Content).ConfigureAwait(false);
            // Changes(1) is returned whenever the saved circular is unread, including an existing
            // row that is still unread.
            return circular.Unread ? MessageProcessResult.Changes(1): MessageProcessResult.NoChanges;
        }
        catch (Exception ex)
        {
            Debugger.Break();
            return MessageProcessResult.Error;
        }
    }

    /// <summary>
    /// A missing row (null) or a row already read gives NoChanges. Otherwise the flag is cleared
    /// and Changes(1) is returned.
    /// </summary>
    internal async Task<MessageProcessResult> UpdateUnread(Guid? sub, string code)
    {
        var unread = await conn.ExecuteScalarAsync<bool?>("select Unread from Circulars where SubscriptionId = ? and code = ?", sub, code);
        if(!unread.HasValue || !unread.Value)
            return MessageProcessResult.NoChanges;
        await conn.ExecuteAsync("UPDATE Circulars Set Unread = false where SubscriptionId = ? and code = ?", sub, code);
        return MessageProcessResult.Changes(1);
    }
}
