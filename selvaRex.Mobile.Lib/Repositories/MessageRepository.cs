/*
 * Keeps a school-messaging mailbox in a local SQLite database: inbox and outbox messages, their
 * attachments, appointment, document-request and reregistration details, and the known senders and
 * recipients for each subscription. Methods such as UpdateInbox, UpdateResponse and UpdateUsers
 * write incoming data. GetInboxModel and GetOutbox(key) load a full message, downloading its body
 * and attachments the first time it is opened and writing attachment bytes through StorageService
 * under the inboxmessages or outboxmessages folder. Attachment files are named from their row Id,
 * so the paths here that delete attachment rows also delete the matching files. Most write methods
 * catch exceptions and return a MessageProcessResult instead of throwing, and some return
 * Changes(n) based on a row's Unread flag.
 */
using SQLite;
using selvaRex.Mobile.Lib.IServices;
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Microsoft.Maui.Networking;
using Nexsoft.Mobile.Framework.Exceptions;
using System.Diagnostics;

namespace selvaRex.Mobile.Lib.Repositories
{
    /// <summary>
    /// Each message row has a Key, the primary key used by FindAsync and by attachment rows. It
    /// also has an Id that, with SubscriptionId, is used for outside lookups and for the
    /// appointment, document-request and reregistration rows.
    /// </summary>
    public class MessageRepository
    {
        /// <summary>
        /// Shared SQLite connection that every query and write here goes through. No explicit
        /// transactions are used, so steps finished before a failure stay written.
        /// </summary>
        private readonly SQLiteAsyncConnection conn;
        /// <summary>
        /// Used only to post a MessageWasRead notice when GetInboxModel opens an unread message.
        /// </summary>
        private readonly SchoolQueueService schoolQueueService;
        /// <summary>
        /// Fetches the full message body and attachments the first time an inbox or outbox message
        /// is opened.
        /// </summary>
        private readonly IDownloadFileService downloadService;
        /// <summary>
        /// Checked before any download; without an Internet connection, opening a message that is
        /// not yet downloaded throws InternetConnectionException.
        /// </summary>
        private readonly IConnectivity connectivity;

        public MessageRepository(
             SQLiteAsyncConnection database
            , SchoolQueueService schoolQueueService
            , IDownloadFileService downloadService
            , IConnectivity connectivity)
        {
            conn = database;
            this.schoolQueueService = schoolQueueService;
            this.downloadService = downloadService;
            this.connectivity = connectivity;
        }
        /// <summary>
        /// Builds an attachment's storage file name from its row Id. The N format gives 32 hex
        /// digits without hyphens, so the name is "a-" followed by those digits. The same name is
        /// used to write, locate and delete the file, so changing the format strands files already
        /// on disk.
        /// </summary>
        private string GetAttachmentFileName(Guid id) => $"a-{id:N}";
        /// <summary>
        /// Returns a placeholder with code 0, an empty Language and StudentRequired false when no
        /// code is given or no row matches. SingleOrDefault throws if two rows share the code.
        /// </summary>
        public async Task<MessageDocumentRequestType> GetDocumentRequestType(int? code)
        {
            if (!code.HasValue)
                return new MessageDocumentRequestType(0, new Models.Language(), false);
            var cdto = (await conn.QueryAsync<DocumentRequestTypeDto>("select * from Document_Request_Type where code = ?", code))
                .SingleOrDefault();
            if(cdto == null)
                return new MessageDocumentRequestType(0, new Models.Language(), false);
            
            return new MessageDocumentRequestType(cdto.Code
                , new Models.Language(cdto.Label_Fr, cdto.Label_Ar, cdto.Label_En, cdto.Label_Sp)
                , cdto.StudentRequired);   
        }

        /// <summary>
        /// Maps every stored document request type to the model, with labels in four languages; an
        /// empty table gives an empty sequence. The Select is returned unevaluated, so mapping
        /// happens when the caller enumerates it.
        /// </summary>
        public async Task<IEnumerable<MessageDocumentRequestType>> GetDocumentRequestTypes()
        {
            var list = await conn.QueryAsync<DocumentRequestTypeDto>("select * from Document_Request_Type");
            if(list == null || !list.Any())
                return Enumerable.Empty<MessageDocumentRequestType>();

            return list.Select(x => new MessageDocumentRequestType(x.Code
                , new Models.Language(x.Label_Fr, x.Label_Ar, x.Label_En, x.Label_Sp)
                , x.StudentRequired));
        }
        /// <summary>
        /// Finds the local Key from the subscription and message Id, then hands off to the key
        /// overload, so opening by Id also triggers the download and read handling. Returns null
        /// when no row matches.
        /// </summary>
        public async Task<MessageInboxModel> GetInboxModel(Guid sub, Guid id)
        {
            var key = await conn.ExecuteScalarAsync<Guid?>("SELECT Key FROM Message_Inbox WHERE  (SubscriptionId = ?) AND (Id = ?)", sub, id);
            if (key == null)
                return null;

            return await GetInboxModel(key.Value);
        }

        /// <summary>
        /// Loads a full inbox message for display. On first open it downloads the body, replaces
        /// the stored attachments and marks the row downloaded. It then clears the unread flag,
        /// resolves the sender, lists the attachment files and adds any appointment or
        /// document-request row. Returns null for an unknown key.
        /// </summary>
        public async Task<MessageInboxModel> GetInboxModel(Guid key)
        {
            var dto = await conn.FindAsync<MessageInboxDto>(key);
            if (dto == null)
                return null;

            // The download step runs until IsDownloaded is set. The flag is written only when the
            // download returned a message, so a null result is retried on the next open.
            if (!dto.IsDownloaded)
            {
                if (connectivity.NetworkAccess != NetworkAccess.Internet)
                    throw new InternetConnectionException();

                var message = await downloadService.DownloadFileAsObjectAsync<MessageInbox>(dto.DownloadUrl);
                // Old attachment rows and files are removed before new ones are written, so
                // reopening after a download that stopped partway does not leave duplicates.
                await DeleteInboxAttchments(dto.SubscriptionId, dto.Key);

                if (message != null && message.Attachments != null && message.Attachments.Any())
                {
                    foreach (var attachment in message.Attachments)
                    {
                        // Each attachment row is written before its file, under this message's
                        // Key; InsertOrReplaceAsync overwrites a row with the same primary key.
                        var adto = new MessageInboxAttachmentDto(dto.SubscriptionId, key, attachment);
                        await conn.InsertOrReplaceAsync(adto);
                        await StorageService.WriteAllBytesAsync(dto.SubscriptionId, "inboxmessages", GetAttachmentFileName(adto.Id), attachment.Content);
                    }
                }
                if (message != null)
                    await conn.ExecuteAsync("update Message_Inbox set IsDownloaded=true where Key = ?", key);

            }

            // dto holds the values read at the start of this call, so Unread reflects the state
            // before this open. The row is cleared, and the read notice is posted with the message
            // Id rather than the local Key.
            if (dto.Unread)
            {
                await conn.ExecuteAsync("UPDATE Message_Inbox Set Unread = false WHERE Key = ?", key);
                schoolQueueService.Post(MobileMessageType.MessageWasRead, dto.Id.ToString());
            }

            // MessageFrom packs the sender as a two-character type followed by an optional value.
            // For example, "AB123" gives type "AB" and value "123", while "AB" gives value null.
            // It must be at least two characters long, or Substring throws.
            string? type = dto.MessageFrom.Substring(0,2)
                , value = dto.MessageFrom.Length > 2 ? dto.MessageFrom[2..] : null;
            MessageUser? from;

            // A null value needs its own IS NULL query, because "Value = ?" bound to null never
            // matches in SQL. from stays null when no user row exists.
            if (string.IsNullOrEmpty(value))
            {
                from = await conn.FindWithQueryAsync<MessageUser>("SELECT * FROM Message_User WHERE SubscriptionId = ? and Type = ? and Value is null"
                                    , dto.SubscriptionId, type);
            }
            else
            {
                from = await conn.FindWithQueryAsync<MessageUser>("SELECT * FROM Message_User WHERE SubscriptionId = ? and Type = ? and Value = ?"
                                    , dto.SubscriptionId, type, value);
            }

            // Attachments are read back from the table, so they include any that the download
            // above just wrote. Each one is paired with the full path StorageService gives for its
            // file.
            var attachments = await conn.QueryAsync<MessageInboxAttachmentDto>("SELECT * FROM Message_Inbox_Attachment WHERE MessageKey = ?", key);
            var fileList = new List<MessageAttachmentInfo>();

            if (attachments != null && attachments.Any())
            {
                foreach (var inboxattach in attachments)
                {
                    var fileName = StorageService.GetFullName(dto.SubscriptionId, "inboxmessages", GetAttachmentFileName(inboxattach.Id));
                    fileList.Add(new MessageAttachmentInfo(inboxattach, fileName));
                }
            }
            // Appointment and DocumentRequest are looked up by the message Id and stay null when
            // the message has none.
            return new MessageInboxModel(dto, from, fileList)
            {
                Appointment = await conn.FindWithQueryAsync<MessageAppointmentDto>("SELECT * FROM Message_Appointment WHERE SubscriptionId = ? AND MessageId = ?", dto.SubscriptionId, dto.Id),
                DocumentRequest = await conn.FindWithQueryAsync<MessageDocumentRequestDto>("SELECT * FROM Message_DocumentRequest WHERE SubscriptionId = ? AND MessageId = ?", dto.SubscriptionId, dto.Id)
            };
        }
        /// <summary>
        /// Lightweight lookup for lists. It returns the row and its sender, resolved by the same
        /// rules as GetInboxModel, without downloading, changing Unread or loading attachments;
        /// returns null when no row matches.
        /// </summary>
        public async Task<MessageInboxInfo> GetInbox(Guid sub, Guid Id)
        {
            var dto = await conn.FindWithQueryAsync<MessageInboxDto>("SELECT * FROM Message_Inbox WHERE (SubscriptionId = ?) AND (Id = ?)", sub, Id);
            if (dto == null)
                return null;

            string? type = dto.MessageFrom.Substring(0,2)
                , value = dto.MessageFrom.Length > 2 ? dto.MessageFrom[2..] : null;
            MessageUser? from;

            if (string.IsNullOrEmpty(value))
            {
                from = await conn.FindWithQueryAsync<MessageUser>("SELECT * FROM Message_User WHERE SubscriptionId = ? and Type = ? and Value is null"
                                    , sub, type);
            }
            else
            {
                from = await conn.FindWithQueryAsync<MessageUser>("SELECT * FROM Message_User WHERE SubscriptionId = ? and Type = ? and Value = ?"
                                    , sub, type, value);
            }
            return new MessageInboxInfo(dto, from);
        }
        /// <summary>
        /// Turns one recipient token into a SQL condition on Message_User. Text after the first '['
        /// is taken and trailing ']' are trimmed: "[AB123]" gives "(type = 'AB' and value = '123')"
        /// and "[AB]" gives "(type = 'AB' and value is null)". Without a '[', IndexOf returns -1
        /// and the whole token is used. Single quotes are doubled because the values go into the
        /// SQL text rather than being bound.
        /// </summary>
        private string? getUserClause(string value)
        {
            var i = value.IndexOf('[');
            var fullvalue = value[(i + 1)..].TrimEnd(']');

            var type = fullvalue.Substring(0,2).Replace("'", "''");
            string value1 = fullvalue.Length > 2 ? fullvalue[2..].Replace("'", "''") : null;
            if(value1 != null)
                return $"(type = '{type}' and value = '{value1}')";
            
            return $"(type = '{type}' and value is null)";
        }
        /// <summary>
        /// Outbox counterpart of GetInboxModel. It downloads on first open under the same rules,
        /// then resolves all recipients and lists the attachment files; it does not touch the
        /// Unread flag.
        /// </summary>
        public async Task<MessageOutboxModel> GetOutbox(Guid key)
        {
            var dto = await conn.FindAsync<MessageOutboxDto>(key);

            if (dto == null)
                return null;

            if (!dto.IsDownloaded)
            {
                if (connectivity.NetworkAccess != NetworkAccess.Internet)
                    throw new InternetConnectionException();

                var message = await downloadService.DownloadFileAsObjectAsync<MessageOutbox>(dto.DownloadUrl);
                await DeleteOutboxAttchments(dto.SubscriptionId, dto.Key);

                if (message != null && message.Attachments != null && message.Attachments.Any())
                {
                    foreach (var attachment in message.Attachments)
                    {
                        var adto = new MessageOutboxAttachmentDto(dto.SubscriptionId, key, attachment);
                        await conn.InsertOrReplaceAsync(adto);
                        await StorageService.WriteAllBytesAsync(dto.SubscriptionId, "outboxmessages", GetAttachmentFileName(adto.Id), attachment.Content);
                    }
                }
                if (message != null)
                    await conn.ExecuteAsync("update Message_Outbox set IsDownloaded=true where Key = ?", key);
            }

            var tolist = new List<MessageUser>();

            // MessageTo holds ';'-separated tokens. For example, "[AB1];[CD]" becomes two clauses
            // joined by " or ", so one query returns every matching user. An empty MessageTo skips
            // the query and leaves the list empty.
            if (!string.IsNullOrEmpty(dto.MessageTo))
            {
                string where = string.Join(" or ", dto.MessageTo.Split(';').Select(x => getUserClause(x)).ToArray());
                var users = await conn.QueryAsync<MessageUser>("SELECT * FROM Message_User WHERE " + where);
                tolist.AddRange(users);
            }
            var attachments = await conn.QueryAsync<MessageOutboxAttachmentDto>("SELECT * FROM Message_Outbox_Attachment WHERE MessageKey = ?", key);
            // Unlike the inbox path, the attachment list is passed as an unevaluated Select, so
            // file paths are built when the model enumerates it.
            return new MessageOutboxModel(dto, tolist, attachments.Select(x => new MessageAttachmentInfo(x, StorageService.GetFullName(dto.SubscriptionId, "outboxmessages", GetAttachmentFileName(x.Id)))));
        }
        /// <summary>
        /// List-level outbox lookup without download. It loads all users of the subscription and
        /// keeps those whose "[Type+Value]" token appears in MessageTo. A null Value interpolates
        /// as empty, so a user of type "CD" with no value matches "[CD]".
        /// </summary>
        public async Task<MessageOutboxInfo> GetOutbox(Guid sub, Guid id)
        {
            var dto = await conn.FindWithQueryAsync<MessageOutboxDto>("SELECT * FROM Message_Outbox WHERE (SubscriptionId = ?) AND (Id = ?)", sub, id);
            if (dto == null)
                return null;

            var allusers  = await conn.QueryAsync<MessageUser>("SELECT * FROM Message_User where SubscriptionId = ?", sub);

            return new MessageOutboxInfo(dto, allusers.Where(x => dto.MessageTo.Contains($"[{x.Type}{x.Value}]")).ToList());
        }

        /// <summary>
        /// Counts unread inbox rows for the subscription; any query error is reported as 0 instead
        /// of being thrown.
        /// </summary>
        public async Task<int> UnreadCount(Guid sub){
            try {
                return await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Message_Inbox WHERE  SubscriptionId = ? AND  Unread = true", sub) ;
            } catch (Exception ){
                return 0;
            }
        }

        /// <summary>
        /// Deletes the stored files first, using the Ids read from the table, and then the rows.
        /// Nothing happens when the message has no attachment rows.
        /// </summary>
        public async Task DeleteInboxAttchments(Guid sub, Guid key)
        {
            var attachments = await conn.QueryScalarsAsync<Guid>("SELECT Id FROM Message_Inbox_Attachment WHERE MessageKey = ?", key);
            if (attachments != null && attachments.Any())
            {
                foreach (var id in attachments)
                {
                    await StorageService.DeleteFile(sub, "inboxmessages", GetAttachmentFileName(id));
                }
                await conn.ExecuteAsync("delete from Message_Inbox_Attachment WHERE MessageKey = ?", key);
            }
        }
        /// <summary>
        /// Removes one inbox message with its attachment files and rows. Returns Changes(-1) when
        /// the removed row was unread, matching the drop in UnreadCount. Returns NoChanges when the
        /// row was read or not found, and Error on any exception.
        /// </summary>
        public async Task<MessageProcessResult> DeleteInbox(Guid sub, Guid id)
        {
            try
            {
                var dto = await conn.FindWithQueryAsync<MessageInboxDto>("SELECT * FROM Message_Inbox WHERE (SubscriptionId = ?) AND (Id = ?)", sub, id);
                if (dto == null) return MessageProcessResult.NoChanges;
                var attachments = await conn.QueryScalarsAsync<Guid>("SELECT Id FROM Message_Inbox_Attachment WHERE MessageKey = ?", dto.Key);
                if (attachments != null && attachments.Any())
                {
                    foreach (var fid in attachments)
                    {
                        await StorageService.DeleteFile(sub, "inboxmessages", GetAttachmentFileName(fid));
                    }
                    await conn.ExecuteAsync("delete from Message_Inbox_Attachment WHERE MessageKey = ?", dto.Key);
                }

                await conn.DeleteAsync(dto);

                return dto.Unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;
            }
            catch
            {
                return MessageProcessResult.Error;
            }
        }
        /// <summary>
        /// Same order as DeleteInboxAttchments: files by Id, then rows, and only when rows exist.
        /// </summary>
        public async Task DeleteOutboxAttchments(Guid sub, Guid key)
        {
            var attachments = await conn.QueryScalarsAsync<Guid>("SELECT Id FROM Message_Outbox_Attachment WHERE MessageKey = ?", key);
            if (attachments != null && attachments.Any())
            {
                foreach (var id in attachments)
                {
                    await StorageService.DeleteFile(sub, "outboxmessages", GetAttachmentFileName(id));
                }
                await conn.ExecuteAsync("delete from Message_Outbox_Attachment WHERE MessageKey = ?", key);
            }
        }
        /// <summary>
        /// Unlike DeleteInbox, the attachment row delete runs even when no Ids were found. On
        /// success the result is NoChanges whatever the Unread flag.
        /// </summary>
        public async Task<MessageProcessResult> DeleteOutbox(Guid sub, Guid id)
        {
            try
            {
                var dto = await conn.FindWithQueryAsync<MessageOutboxDto>("SELECT * FROM Message_Outbox WHERE (SubscriptionId = ?) AND (Id = ?)", sub, id);
                if (dto == null) return MessageProcessResult.NoChanges;
                var attachments = await conn.QueryScalarsAsync<Guid>("SELECT Id FROM Message_Outbox_Attachment WHERE MessageKey = ?", dto.Key);
                if (attachments != null && attachments.Any())
                {
                    foreach (var fid in attachments)
                    {
                        await StorageService.DeleteFile(sub, "outboxmessages", GetAttachmentFileName(fid));
                    }
                }
                await conn.ExecuteAsync("delete from Message_Outbox_Attachment WHERE MessageKey = ?", dto.Key);
                await conn.DeleteAsync(dto);

                return MessageProcessResult.NoChanges;
            }
            catch
            {
                return MessageProcessResult.Error;
            }
        }

        /// <summary>
        /// Returns one page of inbox rows, newest first, plus the total count of the filtered set.
        /// LIMIT ?,? takes StartIndex as the offset and Limit as the row count, so StartIndex 20
        /// and Limit 10 give rows 21 to 30.
        /// </summary>
        public async Task<VirtualizeResponse<MessageInboxInfo>> GetInboxList(Guid sub, VirtualizeRequest<InboxFilterParams> @params)
        {
            // With search text, Subject and Body are matched with LIKE '%text%' after trimming.
            // The Unread filter is a fixed SQL fragment put into the text, while the search text
            // is bound as a parameter.
            if (@params.Params is not null && @params.Params.Search.IsNotNullOrEmpty())
            {
                var search = @params.Params.Search.Trim();
                var like = $"%{search}%";
                var unread = "";
                if (@params.Params.Unread)
                {
                    unread = " AND (Unread = true)";
                }
                // The count uses the same filter as the page query, so the total matches the rows
                // that paging can reach.
                var count = await conn.ExecuteScalarAsync<int>($"SELECT COUNT(*) FROM Message_Inbox WHERE (SubscriptionId = ?) {unread} AND (Subject LIKE ? OR Body LIKE ?)", sub, like, like);

                var items = await conn.QueryAsync<MessageInboxDto>($"SELECT * FROM Message_Inbox WHERE (SubscriptionId = ?) {unread} AND (Subject LIKE ? OR Body LIKE ?)  ORDER BY Date DESC LIMIT ?,?", sub, like, like, @params.StartIndex, @params.Limit);

                var allusers = await conn.QueryAsync<MessageUser>("SELECT * FROM Message_User WHERE SubscriptionId = ?", sub);


                // Senders are matched in memory against all users of the subscription by comparing
                // Type plus Value to MessageFrom. A null Value concatenates as empty, so "AB"
                // matches a user of type "AB" with no value; a message with no match gets null.
                return new VirtualizeResponse<MessageInboxInfo>(items.Select(m => new MessageInboxInfo(m, allusers.Where(x => x.Type + x.Value == m.MessageFrom).FirstOrDefault())), count);
            }
            else
            {
                // Without search text, only the optional Unread filter applies.
                var unread = "";
                if (@params is not null && @params.Params is not null && @params.Params.Unread)
                {
                    unread = " AND (Unread = true)";
                }
                var count = await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Message_Inbox WHERE (SubscriptionId = ?) " + unread, sub);

                var items = await conn.QueryAsync<MessageInboxDto>("SELECT * FROM Message_Inbox WHERE (SubscriptionId = ?) " + unread + " ORDER BY Date DESC LIMIT ?,?", sub, @params.StartIndex, @params.Limit);
                var allusers = await conn.QueryAsync<MessageUser>("SELECT * FROM Message_User WHERE SubscriptionId = ?", sub);

                return new VirtualizeResponse<MessageInboxInfo>(items.Select(m => new MessageInboxInfo(m, allusers.Where(x => x.Type + x.Value == m.MessageFrom).FirstOrDefault())), count);
            }
        }
        /// <summary>
        /// Returns users of the subscription with the given CanRespond flag whose MessageType is 0
        /// or null.
        /// </summary>
        public async Task<IEnumerable<MessageUser>> GetUsers(Guid sub, bool canRespond)
        {

            return await conn.QueryAsync<MessageUser>("SELECT * FROM Message_User Where SubscriptionId = ? and CanRespond = ? and (MessageType = 0 Or MessageType IS NULL)", sub, canRespond);
        }
        /// <summary>
        /// Returns users whose MessageType equals the given category. Unlike GetUsers, rows with a
        /// null MessageType never match here.
        /// </summary>
        public async Task<IEnumerable<MessageUser>> GetRecipients(Guid sub, bool canRespond, MessageCategory type)
        {
            return await conn.QueryAsync<MessageUser>("SELECT * FROM Message_User Where SubscriptionId = ? and CanRespond = ? and MessageType = ? ", sub, canRespond, type);
        }
        /// <summary>
        /// Outbox paging works like GetInboxList but has no Unread filter. If cancellation was
        /// already requested on entry, an empty response is returned; cancellation is not checked
        /// again during the queries.
        /// </summary>
        public async Task<VirtualizeResponse<MessageOutboxInfo>> GetOutboxList(Guid sub, VirtualizeRequest<OutboxFilterParams> @params)
        {
            if (@params.CancellationToken.IsCancellationRequested)
                return VirtualizeResponse<MessageOutboxInfo>.Empty();

            if (@params.Params is not null && @params.Params.Search.IsNotNullOrEmpty())
            {

                var search = @params.Params.Search.Trim();
                var like = $"%{search}%";
                var count = await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Message_Outbox WHERE (SubscriptionId = ?) AND (Subject LIKE ? OR Body LIKE ?)", sub, like, like);

                var items = await conn.QueryAsync<MessageOutboxDto>("SELECT * FROM Message_Outbox WHERE (SubscriptionId = ?) AND (Subject LIKE ? OR Body LIKE ?)  ORDER BY Date DESC LIMIT ?,?", sub, like, like, @params.StartIndex, @params.Limit);

                var allusers = await conn.QueryAsync<MessageUser>("SELECT * FROM Message_User where SubscriptionId = ?", sub);
                // Recipients are matched with the same bracketed-token rule as GetOutbox(sub, id).
                return new VirtualizeResponse<MessageOutboxInfo>(items.Select(m => new MessageOutboxInfo(m, allusers.Where(x => m.MessageTo.Contains($"[{x.Type}{x.Value}]")).ToList())), count);
            }
            else
            {
                var count = await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM Message_Outbox WHERE (SubscriptionId = ?)", sub);
                var items = await conn.QueryAsync<MessageOutboxDto>("SELECT * FROM Message_Outbox WHERE (SubscriptionId = ?) ORDER BY Date DESC LIMIT ?,?", sub, @params.StartIndex, @params.Limit);
                var allusers = await conn.QueryAsync<MessageUser>("SELECT * FROM Message_User where SubscriptionId = ?", sub);

                return new VirtualizeResponse<MessageOutboxInfo>(items.Select(m => new MessageOutboxInfo(m, allusers.Where(x => m.MessageTo.Contains($"[{x.Type}{x.Value}]")).ToList())), count);
            }
        }
        /// <summary>
        /// True when at least one user has MessageType 0 or null and can respond, the same filter
        /// GetUsers(sub, true) uses.
        /// </summary>
        public async Task<bool> CanSendMessages(Guid sub)
        {
            return (await conn.ExecuteScalarAsync<int>("SELECT count(*) FROM Message_User WHERE SubscriptionId = ? And (MessageType = 0 Or MessageType IS NULL) And CanRespond = true", sub)) > 0;
        }
        /// <summary>
        /// True when at least one user with MessageType 2 can respond.
        /// </summary>
        public async Task<bool> CanRequestDocuments(Guid sub)
        {
            return (await conn.ExecuteScalarAsync<int>("SELECT count(*) FROM Message_User WHERE SubscriptionId = ? And MessageType = 2 And CanRespond = true", sub)) > 0;
        }

        /// <summary>
        /// True when at least one user with MessageType 1 can respond.
        /// </summary>
        public async Task<bool> CanMakeAppointments(Guid sub)
        {
            return (await conn.ExecuteScalarAsync<int>("SELECT count(*) FROM Message_User WHERE SubscriptionId = ? And MessageType = 1 And CanRespond = true", sub)) > 0;
        }

        /// <summary>
        /// Stores a locally composed message in the outbox with its attachments and, depending on
        /// its category, its document request or appointment. Attachments are written only when
        /// AttachmentsCount is positive and the list is present. Detail rows use the message Id,
        /// while attachment rows use the local Key. On an exception, steps done before the failure
        /// stay saved and Error is returned.
        /// </summary>
        public async Task<MessageProcessResult> AddMessage(Guid sub, MessageOutbox m, bool? unread)
        {
            try
            {
                var mDto = new MessageOutboxDto(sub, m, unread);
                await conn.InsertAsync(mDto);

                if (m.AttachmentsCount > 0 && m.Attachments != null)
                {
                    foreach (var attachment in m.Attachments)
                    {
                        var a = new MessageOutboxAttachmentDto(sub, mDto.Key, attachment);
                        await conn.InsertAsync(a);
                        await StorageService.WriteAllBytesAsync(sub, "outboxmessages", GetAttachmentFileName(a.Id), attachment.Content);

                    }
                }
                if (m.Type == MessageCategory.CertificateRequest && m.DocumentRequest != null)
                {
                    var d = new MessageDocumentRequestDto(sub, mDto.Id, m.DocumentRequest);
                    await conn.InsertAsync(d);
                }
                if (m.Type == MessageCategory.Appointment && m.Appointment != null)
                {
                    var a = new MessageAppointmentDto(sub, mDto.Id, m.Appointment);
                    await conn.InsertAsync(a);
                }
                return MessageProcessResult.NoChanges;
            }
            catch
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }

        /// <summary>
        /// Clears the whole inbox of one subscription. The reregistration, appointment and
        /// document-request deletes come first because they select message Ids from Message_Inbox;
        /// deleting the inbox rows earlier would leave those rows unmatched. Stored files are
        /// removed last, after all rows.
        /// </summary>
        public async Task<MessageProcessResult> DeleteAllInbox(Guid sub)
        {
            try
            {
                await conn.ExecuteAsync("DELETE FROM Message_Reregistration WHERE SubscriptionId = ? AND MessageId IN (SELECT Id FROM Message_Inbox WHERE SubscriptionId = ?)", sub, sub);
                await conn.ExecuteAsync("DELETE FROM Message_Appointment WHERE SubscriptionId = ? AND MessageId IN (SELECT Id FROM Message_Inbox WHERE SubscriptionId = ?)", sub, sub);
                await conn.ExecuteAsync("DELETE FROM Message_DocumentRequest WHERE SubscriptionId = ? AND MessageId IN (SELECT Id FROM Message_Inbox WHERE SubscriptionId = ?)", sub, sub);
                await conn.ExecuteAsync("DELETE FROM Message_Inbox_Attachment WHERE  SubscriptionId = ?", sub);
                await conn.ExecuteAsync("DELETE FROM Message_Inbox WHERE  SubscriptionId = ?", sub);
                await StorageService.DeleteAllFiles(sub, "inboxmessages");
                return MessageProcessResult.Zero;
            }
            catch (Exception e)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }
        /// <summary>
        /// Same delete order as DeleteAllInbox, applied to the outbox tables and folder; returns
        /// NoChanges on success.
        /// </summary>
        public async Task<MessageProcessResult> DeleteAllOutbox(Guid sub)
        {
            try
            {
                await conn.ExecuteAsync("DELETE FROM Message_Reregistration WHERE SubscriptionId = ? AND MessageId IN (SELECT Id FROM Message_Outbox WHERE SubscriptionId = ?)", sub, sub);
                await conn.ExecuteAsync("DELETE FROM Message_Appointment WHERE SubscriptionId = ? AND MessageId IN (SELECT Id FROM Message_Outbox WHERE SubscriptionId = ?)", sub, sub);
                await conn.ExecuteAsync("DELETE FROM Message_DocumentRequest WHERE SubscriptionId = ? AND MessageId IN (SELECT Id FROM Message_Outbox WHERE SubscriptionId = ?)", sub, sub);
                await conn.ExecuteAsync("DELETE FROM Message_Outbox_Attachment WHERE  SubscriptionId = ?", sub);
                await conn.ExecuteAsync("DELETE FROM Message_Outbox WHERE  SubscriptionId = ?", sub);
                await StorageService.DeleteAllFiles(sub, "outboxmessages");
                return MessageProcessResult.NoChanges;
            }
            catch (Exception e)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }
        /// <summary>
        /// Applies a reply to a message that may be in either the inbox or the outbox. The inbox is
        /// tried first, then the outbox, and NoChanges is returned when neither holds the Id. The
        /// row found is marked unread and given a status, then the matching detail row is inserted
        /// or updated.
        /// </summary>
        public async Task<MessageProcessResult> UpdateResponse(Guid sub, MessageResponse response)
        {
            if(response == null)
                return MessageProcessResult.NoChanges;
            try
            {
                // Key is aliased as Id so the row maps onto UnreadId. SingleOrDefault throws on
                // duplicate rows, and the catch turns that into Error.
                var exists = await conn.QueryAsync<UnreadId>("SELECT Key as Id, Unread FROM Message_Inbox WHERE SubscriptionId = ? And Id = ?", sub, response.MessageId).ConfigureAwait(false);
                var inbox = exists.SingleOrDefault();
                // For Reregistration the status is 1 when a response is present and 0 when
                // Reregistration or its Response is null. For Appointment and CertificateRequest
                // it is the detail's Status, or null when the detail is missing; other categories
                // get null.
                int? status = response.Type switch
                {
                    MessageCategory.Reregistration=> (int?)(response.Reregistration?.Response == null ? 0 : 1),
                    MessageCategory.Appointment=> response.Appointment?.Status,
                    MessageCategory.CertificateRequest=> response.DocumentRequest?.Status,
                    _ => null,
                };
                if (inbox != null)
                {
                    await conn.ExecuteAsync("update Message_Inbox set unread = true, Status = ? where key = ?", status, inbox.Id);
                }
                else
                {
                    exists = await conn.QueryAsync<UnreadId>("SELECT Key as Id, Unread FROM Message_outbox WHERE SubscriptionId = ? And Id = ?", sub, response.MessageId).ConfigureAwait(false);
                    inbox = exists.SingleOrDefault();
                    if (inbox == null)
                        return MessageProcessResult.NoChanges;
                    else
                        await conn.ExecuteAsync("update Message_outbox set unread = true, Status = ? where key = ?", status, inbox.Id);
                }
                if (response.Type == MessageCategory.Appointment && response.Appointment != null)
                {
                    // Each detail table is upserted by SubscriptionId and MessageId: an existing
                    // row keeps its Key and is updated, otherwise a new row is inserted.
                    var pKey = await conn.ExecuteScalarAsync<Guid?>("SELECT Key FROM Message_Appointment WHERE SubscriptionId = ? And MessageId = ?", sub, response.MessageId);

                    if (pKey == null)
                    {
                        var adto = new MessageAppointmentDto(sub, response.MessageId, response.Appointment);
                        await conn.InsertAsync(adto);
                    }
                    else
                    {
                        var adto = new MessageAppointmentDto(pKey.Value, sub, response.MessageId, response.Appointment);
                        await conn.UpdateAsync(adto);
                    }
                }
                else if(response.Type == MessageCategory.CertificateRequest && response.DocumentRequest != null)
                {
                    var pKey = await conn.ExecuteScalarAsync<Guid?>("SELECT Key FROM Message_DocumentRequest WHERE SubscriptionId = ? And MessageId = ?", sub, response.MessageId);

                    if (pKey == null)
                    {
                        var adto = new MessageDocumentRequestDto(sub, response.MessageId, response.DocumentRequest);
                        await conn.InsertAsync(adto);
                    }
                    else
                    {
                        var adto = new MessageDocumentRequestDto(pKey.Value, sub, response.MessageId, response.DocumentRequest);
                        await conn.UpdateAsync(adto);
                    }
                }
                else if (response.Type == MessageCategory.Reregistration && response.Reregistration != null)
                {
                    var pKey = await conn.ExecuteScalarAsync<Guid?>("SELECT Key FROM Student_Reregistration WHERE SubscriptionId = ? And MessageId = ?", sub, response.MessageId);

                    if (pKey == null)
                    {
                        var adto = new StudentReregistrationDto(sub, response.MessageId, response.Reregistration);
                        await conn.InsertAsync(adto);
                    }
                    else
                    {
                        var adto = new StudentReregistrationDto(pKey.Value, sub, response.MessageId, response.Reregistration);
                        await conn.UpdateAsync(adto);
                    }
                }
                return MessageProcessResult.NoChanges;
            }
            catch (Exception )
            {
                return MessageProcessResult.Error;
            }

        }
        /// <summary>
        /// Inserts or refreshes one received message. The status is worked out first, the sender is
        /// added to Message_User if unknown, and the message row is inserted or updated.
        /// Attachments and detail rows are then replaced, so repeated syncs of the same message do
        /// not pile up rows.
        /// </summary>
        public async Task<MessageProcessResult> UpdateInbox(Guid sub, MessageInbox message, IEnumerable<StudentReregistration> studentReregistrations, bool? unread)
        {
            if (message == null)
                return MessageProcessResult.NoChanges;
            try
            {
                // For Reregistration the status is 1 when any student has a non-empty Response and
                // 0 when all are empty. An empty list gives 0 because All returns true. A null
                // list gives 1 because the null-coalesced false is negated.
                message.Status = message.Type switch
                {
                    MessageCategory.Reregistration => !(studentReregistrations?.All(x => string.IsNullOrEmpty(x.Response)) ?? false) ? 1 : 0,
                    MessageCategory.Appointment => message.Appointment?.Status ,
                    MessageCategory.CertificateRequest => message.DocumentRequest?.Status,
                    _ => null,
                };
                var exists = await conn.QueryAsync<UnreadId>("SELECT Key as Id, Unread FROM Message_Inbox WHERE SubscriptionId = ? And Id = ?", sub, message.Id).ConfigureAwait(false);
                var inbox = exists.SingleOrDefault();
                MessageInboxDto dto;

                if (inbox == null)
                {
                    // The sender is added only if no user with its type and value exists, using a
                    // separate IS NULL query because "Value = ?" never matches null. Existing
                    // users are not updated here.
                    if(string.IsNullOrEmpty(message.From.Value))
                    {
                        var uk = await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Message_User WHERE SubscriptionId = ? And Type = ? And Value is null", sub, message.From.Type);
                        if(!uk.HasValue)
                        {
                            var uto = new MessageUserDto(sub, message.From);
                            await conn.InsertAsync(uto);
                        }
                    }
                    else
                    {
                        var uk = await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Message_User WHERE SubscriptionId = ? And Type = ? And Value = ?", sub, message.From.Type, message.From.Value);
                        if(!uk.HasValue)
                        {
                            var uto = new MessageUserDto(sub, message.From);
                            await conn.InsertAsync(uto);
                        }
                    }

                    dto = new MessageInboxDto(sub, message, unread);
                    // inbox is set to the new Key so the attachment inserts below link to this row
                    // in both branches.
                    inbox = new UnreadId(){ Id = dto.Key };

                    await conn.InsertAsync(dto);
                }
                else
                {
                    // An update keeps the stored Unread flag unless the caller passes one. It
                    // drops all old attachment files and rows so they are rebuilt from the
                    // message.
                    dto = new MessageInboxDto(inbox.Id, sub, message, unread ?? inbox.Unread);
                    await conn.UpdateAsync(dto);
                    var attachments = await conn.QueryScalarsAsync<Guid>("SELECT Id FROM Message_Inbox_Attachment WHERE MessageKey = ?", inbox.Id);
                    if (attachments != null && attachments.Any())
                    {
                        foreach (var aid in attachments)
                        {
                            await StorageService.DeleteFile(sub, "inboxmessages", GetAttachmentFileName(aid));
                        }
                        await conn.ExecuteAsync("DELETE FROM Message_Inbox_Attachment WHERE  MessageKey = ?", inbox.Id);
                    }
                }

                if (message.Attachments != null && message.Attachments.Any())
                {
                    foreach (var attachment in message.Attachments)
                    {
                        var adto = new MessageInboxAttachmentDto(sub, inbox.Id, attachment);
                        await conn.InsertAsync(adto);
                        await StorageService.WriteAllBytesAsync(sub, "inboxmessages", GetAttachmentFileName(adto.Id), attachment.Content);
                    }
                }
                // Detail rows are replaced by a delete then an insert, keyed by the message Id. A
                // category without its detail object leaves any existing row untouched.
                if (message.Type == MessageCategory.CertificateRequest && message.DocumentRequest != null)
                {
                    await conn.ExecuteAsync("DELETE FROM Message_DocumentRequest WHERE SubscriptionId = ? And MessageId = ?", sub, dto.Id);
                    var adto = new MessageDocumentRequestDto(sub, dto.Id, message.DocumentRequest);
                    await conn.InsertAsync(adto);
                }
                if (message.Type == MessageCategory.Appointment && message.Appointment != null)
                {
                    await conn.ExecuteAsync("DELETE FROM Message_Appointment WHERE SubscriptionId = ? And MessageId = ?", sub, dto.Id);
                    var adto = new MessageAppointmentDto(sub, dto.Id, message.Appointment);
                    await conn.InsertAsync(adto);
                }
                // Reregistration needs both the message detail and the student list. Both tables
                // are cleared for this message before the new rows go in.
                if (message.Type == MessageCategory.Reregistration && message.Reregistration != null && studentReregistrations != null)
                {
                    await conn.ExecuteAsync("DELETE FROM Message_Reregistration WHERE SubscriptionId = ? And MessageId = ?", sub, dto.Id);
                    await conn.ExecuteAsync("DELETE FROM Student_Reregistration WHERE SubscriptionId = ? And MessageId = ?", sub, dto.Id);
                    var rdto = new MessageReregistrationDto(sub, dto.Id, message.Reregistration);
                    await conn.InsertAsync(rdto);
                    foreach (var student in studentReregistrations)
                    {
                        var dtoStudent = new StudentReregistrationDto(sub, dto.Id, student);
                        await conn.InsertAsync(dtoStudent);
                    }
                }

                // Changes(1) is reported whenever the stored row is left unread, for new and
                // updated rows alike.
                return dto.Unread ? MessageProcessResult.Changes(1) : MessageProcessResult.NoChanges;
            }
            catch
            {
                return MessageProcessResult.Error;
            }

        }

        /// <summary>
        /// Removes every known user of the subscription; messages that refer to them keep their
        /// MessageFrom and MessageTo text.
        /// </summary>
        public async Task<MessageProcessResult> DeleteAllUsers(Guid sub)
        {
            try
            {
                await conn.ExecuteAsync("DELETE FROM Message_User Where SubscriptionId = ? ", sub);
                return MessageProcessResult.NoChanges;
            }
            catch (Exception e)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }
        /// <summary>
        /// The first ','-separated part of key is read as a two-character type followed by the
        /// value, so "AB123,x" deletes type "AB" with value "123". A part shorter than two
        /// characters throws and is returned as Error.
        /// </summary>
        public  async Task<MessageProcessResult> DeleteUser(Guid sub, string key)
        {
            try
            {
                var keyComps = key.Split(',');
                string type = keyComps[0].Substring(0, 2);
                string value = keyComps[0][2..];

                await conn.ExecuteAsync("DELETE FROM Message_User Where SubscriptionId = ? and Type = ? and Value = ? ", sub, type, value);
                return MessageProcessResult.NoChanges;
            }
            catch (Exception e)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }
        /// <summary>
        /// Upserts each user by SubscriptionId, Type and Value, treating an empty Value like null.
        /// A failure stops the loop and returns Error, with earlier users already saved. Null or
        /// empty input returns NoChanges without touching the database.
        /// </summary>
        public async Task<MessageProcessResult> UpdateUsers(IEnumerable<MessageUser> users, Guid sub)
        {
            if(users == null || !users.Any())
                return MessageProcessResult.NoChanges;
            try
            {
                foreach (var u in users)
                {
                    var key = string.IsNullOrEmpty(u.Value) 
                            ? await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Message_User WHERE SubscriptionId = ? And Type = ? And Value is null", sub, u.Type)
                            : await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Message_User WHERE SubscriptionId = ? And Type = ? And Value = ?", sub, u.Type, u.Value);

                    if (key == null)
                    {
                        var dto = new MessageUserDto(sub, u);
                        await conn.InsertAsync(dto);
                    }
                    else
                    {
                        var dto = new MessageUserDto((Guid)key, sub, u);
                        await conn.UpdateAsync(dto);
                    }
                }
                return MessageProcessResult.NoChanges;
            }
            catch (Exception e)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }
        /// <summary>
        /// Single-user form of UpdateUsers, with the same match and upsert rules.
        /// </summary>
        public async Task<MessageProcessResult> UpdateUser(MessageUser mu, Guid sub)
        {
            if(mu == null)
                return MessageProcessResult.NoChanges;
            try
            {
                var key = string.IsNullOrEmpty(mu.Value) 
                        ? await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Message_User WHERE SubscriptionId = ? And Type = ? And Value is null", sub, mu.Type)
                        : await conn.ExecuteScalarAsync<Guid?>("SELECT Id FROM Message_User WHERE SubscriptionId = ? And Type = ? And Value = ?", sub, mu.Type, mu.Value);

                if (key == null)
                {
                    var dto = new MessageUserDto(sub, mu);
                    await conn.InsertAsync(dto);
                }
                else
                {
                    var dto = new MessageUserDto((Guid)key, sub, mu);
                    await conn.UpdateAsync(dto);
                }
               
                return MessageProcessResult.NoChanges;
            }
            catch (Exception e)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }

        /// <summary>
        /// Clears the Unread flag of one inbox message, identified by its message Id as text.
        /// Returns NoChanges when code is not a Guid or the row is missing or already read, and
        /// Changes(1) only when the flag was actually cleared. A null sub binds as NULL and matches
        /// no row.
        /// </summary>
        internal async Task<MessageProcessResult> UpdateInboxUnread(Guid? sub, string code)
        {
            if (!Guid.TryParse(code, out var id))
                return MessageProcessResult.NoChanges;

            // The nullable scalar is null when no row matches, and the check below treats that
            // like a read message.
            var unread = await conn.ExecuteScalarAsync<bool?>("select Unread from Message_Inbox where SubscriptionId = ? and Id = ?", sub, id);
            if (!unread.HasValue || !unread.Value)
                return MessageProcessResult.NoChanges;
            await conn.ExecuteAsync("UPDATE Message_Inbox Set Unread = false where SubscriptionId = ? and Id = ?", sub, id);        
            return MessageProcessResult.Changes(1);
            
        }

        /// <summary>
        /// Outbox form of UpdateInboxUnread, with the same rules and results.
        /// </summary>
        internal async Task<MessageProcessResult> UpdateOutboxUnread(Guid? sub, string code)
        {
            if(!Guid.TryParse(code, out var id))
                return MessageProcessResult.NoChanges;

            var unread = await conn.ExecuteScalarAsync<bool?>("select Unread from Message_Outbox where SubscriptionId = ? and Id = ?", sub, id);
            if(!unread.HasValue || !unread.Value)
                return MessageProcessResult.NoChanges;
            await conn.ExecuteAsync("UPDATE Message_Outbox Set Unread = false where SubscriptionId = ? and Id = ?", sub, id);        
            return MessageProcessResult.Changes(1);
        }
    }
}
