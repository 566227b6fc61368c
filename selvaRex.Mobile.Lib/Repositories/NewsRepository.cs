/*
 * Stores and reads news items in the SQLite tables News, News_Lang, News_Sub and News_Category,
 * and keeps pictures and per-language HTML bodies as files in the "news" storage folder. A News
 * row can have several News_Sub links, keyed by SubscriptionId (which may be null), and each link
 * holds its own Unread and Likeit flags. Update writes rows and files together. Delete removes one
 * link and then clears the shared row, translations and files once no link remains. The readers
 * join these pieces into NewsModel or NewsInfo objects, and every file name comes from
 * GetImgFileName or GetHtmlFileName so that writers and readers agree.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace selvaRex.Mobile.Lib.Repositories
{
    public class NewsRepository
    {
        /// <summary>
        /// Connection supplied by the caller; the repository never opens or closes it, and all
        /// methods share it.
        /// </summary>
        private readonly SQLite.SQLiteAsyncConnection conn;

        public NewsRepository(SQLite.SQLiteAsyncConnection database)
        {
            conn = database;
        }

        /// <summary>
        /// Builds the full model for one item, returning null when the News row is missing. As a
        /// side effect it marks the matching link as read.
        /// </summary>
        public async Task<NewsModel> Get(Guid? sub, Guid uId)
        {
           
            var news  = await conn.FindAsync<NewsDto>(uId);
            if (news == null)
            {
                return null;
            }
            IEnumerable<NewsSubDto> userNewsData;
            // Two queries are needed because "SubscriptionId = ?" never matches a null value in
            // SQL.
            if (sub != null )
            {
                userNewsData = await conn.QueryAsync<NewsSubDto>("SELECT * FROM News_Sub  WHERE SubscriptionId = ? AND UId = ?", sub, uId);
            }
            else
            {
                userNewsData = await conn.QueryAsync<NewsSubDto>("SELECT * FROM News_Sub  WHERE SubscriptionId is null AND UId = ?", uId);
            }
            var userNews = userNewsData.FirstOrDefault();

            if (userNews != null)
            {
                if (userNews.Unread)
                {
                    // Here SQLite's "IS ?" compares null to null as equal, so this one statement
                    // covers both a null and a non-null sub. It only runs when the link exists and
                    // is still unread.
                    await conn.ExecuteAsync("UPDATE News_Sub Set Unread = false WHERE SubscriptionId IS ? AND UId = ?", sub, uId);
                }
            }
            var category = await conn.FindAsync<NewsCategoryDto>(news.Category);

            var cl = await conn.QueryAsync<NewsLangDto>("SELECT * FROM News_Lang WHERE UId = ?", uId);
           
            var img = await GetImageSource(news.UId);
            // Each body is read from its own file named by GetHtmlFileName with a fixed language
            // code; Language takes them in the order fr, ar, en, sp.
            var cfr = Extensions.HTMLWebSource(await StorageService.ReadAllTextAsync("news", GetHtmlFileName(uId, "fr")));
            var car = Extensions.HTMLWebSource(await StorageService.ReadAllTextAsync("news", GetHtmlFileName(uId, "ar")));
            var cen = Extensions.HTMLWebSource(await StorageService.ReadAllTextAsync("news", GetHtmlFileName(uId, "en")));
            var css = Extensions.HTMLWebSource(await StorageService.ReadAllTextAsync("news", GetHtmlFileName(uId, "sp")));
            Language content = new Language(cfr, car, cen, css);
          
            // Likeit is null-propagated, so an item with no link for this subscription still
            // yields a model.
            return new NewsModel(news, category, cl, userNews?.Likeit, content,img);
        }

        /// <summary>
        /// Returns the list-style summary for one item seen through one subscription link, or null
        /// when that link or the News row is absent.
        /// </summary>
        public async Task<NewsInfo> GetInfo(Guid? sub, Guid uid)
        {
            NewsInfoDto? news;
            if (sub == null)
            {
                var newsList = await conn.QueryAsync<NewsInfoDto>(
                "SELECT DISTINCT n.UId, n.Category, n.Date, s.Unread, s.Likeit, n.Url FROM News as n INNER JOIN News_Sub as s ON n.UId = s.UId WHERE n.UId = ? And  s.SubscriptionId IS NULL", uid);
                // The row comes from an inner join, so it exists only when a News_Sub link
                // matches; SingleOrDefault throws if more than one distinct row comes back.
                news = newsList.SingleOrDefault();
            }
            else
            {
                var newsList = await conn.QueryAsync<NewsInfoDto>(
                "SELECT DISTINCT n.UId, n.Category, n.Date, s.Unread, s.Likeit, n.Url FROM News as n INNER JOIN News_Sub as s ON n.UId = s.UId WHERE n.UId = ? And  s.SubscriptionId = ?", uid, sub);
                news = newsList.SingleOrDefault();
            }

            if (news == null)
            {
                return null;
            }
            var cat = await conn.FindAsync<NewsCategoryDto>(news.Category);
            var category = new NewsCategory(cat);

            var languageList = await conn.QueryAsync<NewsLangDto>("SELECT * FROM  News_Lang WHERE UId = ?", uid);
           
            var pic = await GetImageSource(uid);
           
            // Titles and descriptions come from the same News_Lang rows, giving one LanguageItem
            // per language row.
            var languages = languageList.Select(i => new LanguageItem(i.Lang, i.Title));
            var descriptions = languageList.Select(i => new LanguageItem(i.Lang, i.Description));

            var hasImage = await this.HasPicture(uid);

            return new NewsInfo(news, category, languages, descriptions, hasImage, pic);
        }

        /// <summary>
        /// Returns one page of summaries plus the total count that matches, so a virtualized list
        /// can size itself. When sub is set, rows with a null SubscriptionId are included as well.
        /// </summary>
        public async Task<VirtualizeResponse<NewsInfo>> GetList(Guid? sub, VirtualizeRequest<NewsFilterParams> @params)
        {
            if (@params.CancellationToken.IsCancellationRequested)
            {
                return VirtualizeResponse<NewsInfo>.Empty();
            }
            
           
            int count = 0;
            var unread = "";
            // The search matches only the News_Lang rows of the current UI language, taken as its
            // integer value.
            int lang = (int)Language.Current;
            if (@params != null && @params.Params != null && @params.Params.Unread)
            {
               // This fragment is appended to both the count and the page query, so the total and
               // the page always use the same filter.
               unread = " AND (s.Unread = true)";
            }
           
            IEnumerable<NewsInfoDto> news;
            if (@params?.Params != null && !string.IsNullOrEmpty(@params.Params.Search))
            {
                // Wraps the trimmed term for LIKE; for example, " rain " becomes "%rain%" and
                // matches any title or description that contains "rain".
                var search = "%" + @params.Params.Search.Trim() + "%";

                // The count uses DISTINCT UId because one item can have both a null link and a sub
                // link, which would otherwise be counted twice.
                count = await conn.ExecuteScalarAsync<int>(
                    "SELECT COUNT(distinct s.UId) FROM News_Sub as s INNER JOIN News_Lang as l ON s.UId = l.UId AND l.Lang=? WHERE (s.SubscriptionId is null or s.SubscriptionId = ?)  "+ unread + " AND (l.Title LIKE ? OR l.Description LIKE ?)" ,lang, sub, search, search);

                news = await conn.QueryAsync<NewsInfoDto>(
                                    "SELECT DISTINCT n.UId, n.Category, n.Date, s.Unread, s.Likeit, n.Url FROM News as n INNER JOIN News_Sub as s ON n.UId = s.UId INNER JOIN News_Lang as l ON n.UId = l.UId AND l.Lang=?  WHERE (s.SubscriptionId is null or s.SubscriptionId = ?) " + unread + " AND (l.Title LIKE ? OR l.Description LIKE ?)" +
                                    " ORDER BY Date DESC LIMIT ?,?",lang, sub, search, search, @params.StartIndex, @params.Limit);
            }
            else
            if (sub == null)
            {
                count = await conn.ExecuteScalarAsync<int>(
                    "SELECT COUNT(*) FROM News_Sub as s WHERE s.SubscriptionId IS NULL" + unread);
                news = await conn.QueryAsync<NewsInfoDto>(
                                "SELECT DISTINCT n.UId, n.Category, n.Date, s.Unread, s.Likeit, n.Url FROM News as n INNER JOIN News_Sub as s ON n.UId = s.UId WHERE (s.SubscriptionId IS NULL) " + unread +
                                " ORDER BY Date DESC LIMIT ?,?", @params.StartIndex, @params.Limit);
            }
            else
            {
                count = await conn.ExecuteScalarAsync<int>(
                   "SELECT COUNT(DISTINCT s.UId) FROM News_Sub as s WHERE (s.SubscriptionId is null or s.SubscriptionId = ?) "+ unread, sub);

                news = await conn.QueryAsync<NewsInfoDto>(
                                    "SELECT DISTINCT n.UId, n.Category, n.Date, s.Unread, s.Likeit, n.Url FROM News as n INNER JOIN News_Sub as s ON n.UId = s.UId WHERE (s.SubscriptionId is null or s.SubscriptionId = ?) "+unread +
                                    " ORDER BY Date DESC LIMIT ?,?", sub, @params.StartIndex, @params.Limit);
            }
            if (news == null)
            {
                return VirtualizeResponse<NewsInfo>.Empty();
            }
               
            // All categories are loaded once and looked up in memory rather than queried per item.
            var cats = await conn.QueryAsync<NewsCategoryDto>("SELECT * FROM News_Category");
            var categories = cats.Select(x=>new NewsCategory(x));

            // Items whose category code has no row fall back to this empty category instead of
            // null.
            var emptyCategory = new NewsCategory((NewsCategoryDto)null);
            Func<int, NewsCategory> getCategory = (code) =>
            {
                return categories.FirstOrDefault(x => x.Code == code) ?? emptyCategory;
            };

            // Builds a quoted, comma-separated list of the page's UIds so that a single query
            // fetches all their language rows.
            var uids = string.Join(",", news.Select(x => $"'{x.UId}'"));
            var langs = await conn.QueryAsync<NewsLangDto>($"SELECT * FROM  News_Lang WHERE UId IN ({uids})");

          

            // Image sources are resolved one by one before the parallel step, and each task reads
            // its own image from this dictionary by UId.
            Dictionary<Guid, ImageSource> pictures = new();

            foreach (var x in news)
            {
                pictures[x.UId] = await GetImageSource(x.UId);
            }
            
            // Task.WhenAll returns results in the order of its input, so the page keeps the Date
            // DESC order from the query.
            return new VirtualizeResponse<NewsInfo>(
                await Task.WhenAll(news.Select(async x =>
                {
                    return await Task.Run<NewsInfo>(async() =>
                    {
                        var c = getCategory(x.Category);
                        var l = langs.Where(i => i.UId == x.UId).Select(i => new LanguageItem(i.Lang, i.Title));
                        var d = langs.Where(i => i.UId == x.UId).Select(i => new LanguageItem(i.Lang, i.Description));
                        var hasPic = await this.HasPicture(x.UId);
                        return new NewsInfo(x, c, l, d, hasPic, pictures[x.UId]);
                    });
                })), count);

        }

        /// <summary>
        /// True only when the picture file written by Update exists for this UId.
        /// </summary>
        public async Task<bool> HasPicture(Guid uId)
        {
            return await StorageService.FileExists("news", GetImgFileName(uId));
        }

        /// <summary>
        /// Builds an image source from the expected file path without checking that the file
        /// exists; callers use HasPicture for that. Any exception from ImageSource.FromFile results
        /// in null.
        /// </summary>
        public async Task<ImageSource> GetImageSource(Guid uId)
        {

            var full = StorageService.GetFullName("news", GetImgFileName(uId));
            try
            {
                var image = ImageSource.FromFile(full);
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Reads the HTML body for the current culture's two-letter ISO language code, which must
        /// match a code used when the file was written.
        /// </summary>
        public async Task<string> GetContent(Guid uId)
        {
            var cl = CultureInfo.CurrentCulture?.TwoLetterISOLanguageName;
         
            var content = await StorageService.ReadAllTextAsync("news", GetHtmlFileName(uId, cl));
            return content;
        }
        /// <summary>
        /// Counts unread links for one non-null subscription only; links with a null SubscriptionId
        /// are never included.
        /// </summary>
        public async Task<int> UnreadCount(Guid sub)
        {
            var result =
                await conn.ExecuteScalarAsync<int>(
                    "SELECT COUNT(*) FROM News_Sub WHERE  SubscriptionId = ? AND  Unread = true", sub);
            return result;
        }

        private string GetHtmlFileName(Guid uid, string lng)
        {
            // The "N" format writes the Guid as 32 hex digits without hyphens, so a name looks
            // like "h-<32 digits>-fr".
            return $"h-{uid:N}-{lng}";
        }

        public string GetImgFileName(Guid uid)
        {
            // The picture name uses the same UId format with an "i-" prefix and no language part.
            return $"i-{uid:N}";
        }

        /// <summary>
        /// Empties the link, news and translation tables and every file in the "news" folder;
        /// categories are kept. Success is reported as MessageProcessResult.Zero.
        /// </summary>
        public async Task<MessageProcessResult> DeleteAll()
        {
            try
            {
                await conn.ExecuteAsync("delete from News_Sub");
                await conn.ExecuteAsync("delete from News");
                await conn.ExecuteAsync("delete from News_Lang");
                await StorageService.DeleteAllFiles("news");
                return MessageProcessResult.Zero;
            }
            catch (Exception)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }
        /// <summary>
        /// Removes one subscription link and reports whether the unread total dropped.
        /// </summary>
        public async Task<MessageProcessResult> Delete(Guid? sub, Guid uId)
        {
            try
            {
                bool unread = false;
                if(sub==null)
                {
                    unread = await conn.ExecuteScalarAsync<bool>("select unread from News_Sub Where SubscriptionId is null AND UId = ?", uId);
                    await conn.ExecuteAsync("delete from News_Sub where SubscriptionId is null AND UId = ?", uId);
                }
                else
                {

                    unread = await conn.ExecuteScalarAsync<bool>("select unread from News_Sub where SubscriptionId = ? AND UId = ?", sub.Value, uId);
                    await conn.ExecuteAsync("delete from News_Sub where SubscriptionId = ? AND UId = ?", sub.Value, uId);
                }
               
                // The News row, its translations and its files are shared by all links, so they
                // are removed only after the last link for this UId is gone.
                var uExist = await conn.ExecuteScalarAsync<bool>("select EXISTS ( select 1 from News_Sub where UId = ?)", uId);
                if (!uExist)
                {
                    await conn.ExecuteAsync("delete from News where UId = ? ", uId);
                    await conn.ExecuteAsync("delete from News_Lang where UId = ? ", uId);
                    await StorageService.DeleteFile("news", GetImgFileName(uId));
                    // Deletes the HTML file for every known language code, whether or not that
                    // file was ever written.
                    foreach (var l in Language.AllLanguages())
                    {
                        var lng = Lang.Get(l);
                        await StorageService.DeleteFile("news", GetHtmlFileName(uId, lng.Code));
                    }
                   
                }
                // Removing an unread link gives Changes(-1), so a caller that keeps an unread
                // total can lower it by one.
                return unread ? MessageProcessResult.Changes(-1) : MessageProcessResult.NoChanges;
            }
            catch (Exception)
            {
                Debugger.Break();
                return MessageProcessResult.Error;
            }
        }

        /// <summary>
        /// Inserts or refreshes one item for one subscription and returns Changes(1) when the
        /// stored link is unread. A null data is treated as no change.
        /// </summary>
        public async Task<MessageProcessResult> Update(Guid? sub, News data)
        {
            if (data == null)
            {
                return MessageProcessResult.NoChanges;
            }

            try
            {
                if (data.Category != null)
                {
                    // The category is upserted first, so later reads of news.Category can find it.
                    await conn.InsertOrReplaceAsync(new NewsCategoryDto(data.Category));
                }
                int unreads = 0;
                // This decides between the insert path and the update path; the News row is
                // shared, so it may already exist from another subscription.
                Guid? newsuid =  await conn.ExecuteScalarAsync<Guid?>("SELECT UId FROM News WHERE UId = ? LIMIT 0,1", data.UId);
                if (newsuid == null)
                {
                    var news = new NewsDto(data);
                    await conn.InsertAsync(news);

                    if (data.Content != null)
                    {
                        List<NewsLangDto> nl = new List<NewsLangDto>();
                        foreach (var lng in data.Content)
                        {
                            nl.Add(new NewsLangDto(lng, data.UId));
                        }

                        await conn.InsertAllAsync(nl, runInTransaction: true);
                    }
                    // Any Unread value other than false counts as one unread.
                    unreads += data.Unread != false ? 1 : 0;
                    await conn.InsertAsync(new NewsSubDto(sub, data.UId, data.Unread));

                }
                else
                {
                    var news = new NewsDto(data);
                    await conn.UpdateAsync(news);
                    // On an existing item, all old translation rows are dropped and rebuilt from
                    // data.Content. If Content is null, the item is left with no translations.
                    await conn.ExecuteAsync("delete from News_Lang where UId = ? ", data.UId);
                    if (data.Content != null)
                    {
                        List<NewsLangDto> nl = new List<NewsLangDto>();
                        foreach (var lng in data.Content)
                        {
                            nl.Add(new NewsLangDto(lng, data.UId));
                        }
                        await conn.InsertAllAsync(nl, runInTransaction: true);
                    }

                    // Only the link for this subscription is replaced, so links and flags held by
                    // other subscriptions stay untouched.
                    if (sub == null)
                    {
                        await conn.ExecuteAsync("delete from News_Sub where UId = ? and SubscriptionId is null", data.UId);
                    }
                    else
                    {
                        await conn.ExecuteAsync("delete from News_Sub where UId = ? and SubscriptionId = ?", data.UId, sub);
                    }
                    
                    unreads += data.Unread != false ? 1 : 0;
                    // Re-inserting the link resets Likeit to whatever NewsSubDto builds from these
                    // arguments.
                    await conn.InsertAsync(new NewsSubDto(sub, data.UId, data.Unread));

                }

                // Files are written after the rows; a null Picture or Content keeps any existing
                // file, which is overwritten otherwise.
                if (data.Picture != null)
                {
                    await StorageService.WriteAllBytesAsync("news", GetImgFileName(data.UId), data.Picture);
                }
                if (data.Content != null)
                {
                    foreach (var lng in data.Content)
                    {
                        if (lng.Content != null)
                        {
                            // The file name uses ModelsExtensions.Code for the language, so it
                            // must produce the same codes that Get, GetContent and Delete read
                            // with.
                            await StorageService.WriteAllTextAsync("news", GetHtmlFileName(data.UId, ModelsExtensions.Code(lng.Lang)), lng.Content);
                        }
                    }
                }

                return unreads > 0 ? MessageProcessResult.Changes(unreads) : MessageProcessResult.NoChanges;
            }
            catch (Exception)
            {
                return MessageProcessResult.Error;
            }
        }
        /// <summary>
        /// Runs the same unread count as UnreadCount for one non-null subscription.
        /// </summary>
        public async Task<int> GetUnreadNews(Guid sub)
        {
         
            var result = await conn.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM News_Sub WHERE  SubscriptionId = ? AND  Unread = true", sub);
            return result;
        }

        /// <summary>
        /// Sets the like flag on a single link; the two branches exist because "= ?" cannot match a
        /// null SubscriptionId. When no link exists, no row is changed.
        /// </summary>
        public async Task LikeIt(Guid? sub, Guid uid, bool value)
        {
            if (sub == null)
            {
                await conn.ExecuteAsync("UPDATE News_Sub Set Likeit = ? WHERE SubscriptionId is null AND UId = ?", value, uid);

            }
            else
            {
                await conn.ExecuteAsync("UPDATE News_Sub Set Likeit = ? WHERE SubscriptionId = ? AND UId = ?", value, sub, uid);
            }
        }
    }
}
