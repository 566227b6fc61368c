/*
 * Stores key/value parameters as text in the Params table. Strings are stored as given, and other
 * types as JSON with the surrounding quotes trimmed; reading reverses this. Setting a null or
 * empty value deletes the key. Settings received from the server go through a key mapping: some
 * keys are renamed, queue keys are ignored, contact HTML keys are written to files through
 * StorageService, and any other key is stored with the settings flag. Delete applies the same
 * mapping, so a server key removes whatever its update wrote.
 */
using selvaRex.Mobile.Lib.Models;
using selvaRex.Mobile.Lib.Services;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace selvaRex.Mobile.Lib.Repositories
{
    public class ParamsRepository
    {

        private readonly SQLiteAsyncConnection conn;
        public ParamsRepository(SQLiteAsyncConnection database)
        {
            conn = database;
        }

        /// <summary>
        /// Trimming quotes lets JSON string values such as a Guid be stored bare. An int 5 becomes
        /// "5", while any string that starts or ends with a quote loses that quote. A result that
        /// is empty after trimming returns null, which makes Set delete the key.
        /// </summary>
        static string ConvertToString<T>(T value)
        {
            if (value != null)
            {
                string sval;

                if (typeof(T).FullName == "System.String")
                {
                    sval = (string)(object)value;
                }
                else
                {
                    sval = JsonSerializer.Serialize<T>(value);
                }

                if (string.IsNullOrEmpty(sval)) return null;

                sval = sval.Trim('"');

                if (string.IsNullOrEmpty(sval)) return null;

                return sval;
            }

            return null;
        }
        /// <summary>
        /// JSON parsing is tried first. On a JsonException the text is wrapped back in quotes, so
        /// values stored bare by ConvertToString, such as a Guid, still parse. If the second
        /// attempt also fails, its exception reaches Get, which returns the default.
        /// </summary>
        static T ConvertFrom<T>(string value)
        {
            T val = default;

            if (value != null)
            {

                value = value.Trim('"');

                if (typeof(T).FullName == "System.String")
                {
                    return (T)(object)value;
                }

                try
                {
                    val = JsonSerializer.Deserialize<T>(value);
                }
                catch (JsonException)
                {
                    val = JsonSerializer.Deserialize<T>("\"" + value + "\"");
                }
            }
            return val;
        }

        /// <summary>
        /// True even when the stored value is blank; ExistsAndNotEmpty also rejects null and
        /// whitespace-only values.
        /// </summary>
        public async Task<bool> Exists(string key)
        {
            return await conn.ExecuteScalarAsync<bool>("select EXISTS (select key from Params p where key = ?)", key);
        }

        public async Task<bool> ExistsAndNotEmpty(string key)
        {
            return await conn.ExecuteScalarAsync<bool>("select EXISTS (select key from Params p where key = ? and value is not null and trim(value)!='' )", key);
        }

        /// <summary>
        /// Null or empty converted values go to delete, so Params never holds an empty value
        /// written by this method.
        /// </summary>
        public async Task Set<T>(string key, T value, bool isSettings = false)
        {
            var val = ConvertToString(value);

            if (string.IsNullOrEmpty(val))
                await conn.ExecuteAsync("delete from Params where key = ? ", key);
            else
            {
                var dto = new ParamsDto(key, val, isSettings);
                _ = await conn.InsertOrReplaceAsync(dto);
            }

        }

        /// <summary>
        /// A missing key and a value that fails to convert both return defaultValue.
        /// </summary>
        public async Task<T> Get<T>(string key, T defaultValue = default)
        {
            var param = await conn.FindAsync<ParamsDto>(key);

            if (param == null) return defaultValue;

            try
            {
                return ConvertFrom<T>(param.Value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Each entry with a key is stored as a raw string with the settings flag. It calls Set
        /// directly and bypasses the key mapping of the single-setting overload.
        /// </summary>
        public async Task UpdateSettings(IEnumerable<ClientSettings> settings)
        {
            if (settings == null || !settings.Any())
            {
                return;
            }
            foreach (ClientSettings param in settings)
            {
                if (! string.IsNullOrEmpty(param.Key)) 
                {
                    await Set<string>(param.Key, param.Value, true);                
                }                               
            }
        }

        public async Task UpdateSettings(ClientSettings settings)
        {
            if (settings == null) return;

            if (!string.IsNullOrEmpty(settings.Key))
            {
                switch (settings.Key)
                {
                    case "QueueVirtualHost":
                    case "QueueIPAddress":
                    case "QueuePort":
                    case "QueueUserName":
                    case "QueueUserPassword":
                        // Queue keys are dropped and never stored.
                        break;

                    case "ClientFacebookPageUrl":
                        await Set("facebook-page-url", settings.Value, false);
                        break;
                    case "ClientInstagramPageUrl":
                        await Set("instagram-page-url", settings.Value, false);
                        break;
                    case "ClientWebSiteUrl":
                        await Set("web-site-url", settings.Value, false);
                        break;
                    case "ClientYoutubeChannelUrl":
                        await Set("youtube-channel-url", settings.Value, false);
                        break;

                    case "ClientLocation":
                        // When parsing yields null, Set also takes its delete path, because a null
                        // value converts to null.
                        var loc = selvaRex.Mobile.Lib.Models.Location.Parse(settings.Value);
                        if (loc == null)
                        {
                            await Delete("location");
                        }

                        await Set("location", loc, false);
                        break;
                    case "contact.fr.html":
                    case "contact.ar.html":
                    case "contact.en.html":
                    case "contact.es.html":
                        // Writes the HTML to a file in the contact folder, named by the key,
                        // instead of storing it in Params.
                        await StorageService.WriteAllTextAsync("contact", settings.Key, settings.Value);
                        break;
                    default:
                        // Any unlisted key is stored under its own name with the settings flag.
                        await Set(settings.Key, settings.Value, true);
                        break;
                }
            }


        }
        /// <summary>
        /// The renames match UpdateSettings, so deleting a server key removes the row stored under
        /// the mapped name.
        /// </summary>
        public async Task Delete(string key)
        {
            if (string.IsNullOrEmpty(key)) return;

            switch (key)
            {
                case "ClientFacebookPageUrl":
                    key = "facebook-page-url";
                    break;
                case "ClientInstagramPageUrl":
                    key = "instagram-page-url";
                    break;
                case "ClientWebSiteUrl":
                    key = "web-site-url";
                    break;
                case "ClientYoutubeChannelUrl":
                    key = "youtube-channel-url";
                    break;
                case "ClientLocation":
                    key = "location";
                    break;

                case "QueueVirtualHost":
                case "QueueIPAddress":
                case "QueuePort":
                case "QueueUserName":
                case "QueueUserPassword":
                    return;
                case "contact.fr.html":
                case "contact.ar.html":
                case "contact.en.html":
                case "contact.es.html":
                    await StorageService.DeleteFile("contact", key);
                    return;
            }

            await conn.ExecuteAsync("delete from Params where key = ? ", key);
        }
    }
}
