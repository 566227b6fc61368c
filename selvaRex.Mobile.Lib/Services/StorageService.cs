/*
 * Keeps the app's files under the MAUI app data directory, in one of two roots. Overloads without
 * a Guid use the shared root. The Guid overloads use a per-subscription root named fs- plus the
 * Guid in N format, which is 32 hex digits with no hyphens. Writers create any missing folders
 * first and report failure as false instead of throwing. Readers return null when the file is
 * absent, and deleters return true when there is nothing to delete. The synchronous System.IO
 * calls are wrapped in tasks started with Task.Factory.StartNew so callers can await them.
 */
namespace selvaRex.Mobile.Lib.Services;

public static class StorageService
{
    /// <summary>
    /// Relative subfolder names. Any of them can be passed as the folder argument of the methods
    /// below, which combine it under the shared or the per-subscription root.
    /// </summary>
    public class Folders
    {
        public const string Contact = "contact";
        public const string Circulars = "circulars";
        public const string Notifications = "notifications";
        public const string Transcripts = "transcripts";
        public const string Payments = "payments";
        public const string Events = "events";
        public const string InboxMessages = "inboxmessages";
        public const string OutboxMessages = "outboxmessages";
        public const string EDT = "edt";
        public const string Textbook = "textbook";
        public const string Schoolbag = "schoolbag";
        public const string News = "news";
        public const string Backup = "backup";
    }

    /// <summary>
    /// Shared root for every overload that takes no Guid; folder and file names are appended to it
    /// with Path.Combine.
    /// </summary>
    private static string getRootFolder()
    {
        return FileSystem.Current.AppDataDirectory;
    }

    /// <summary>
    /// The N format drops hyphens and braces, so each subscription maps to AppDataDirectory/fs-
    /// followed by 32 hex digits. Deleting that single directory removes everything stored for the
    /// subscription.
    /// </summary>
    private static string getRootFolder(Guid sub)
    {
        return Path.Combine(FileSystem.Current.AppDataDirectory, $"fs-{sub:N}");
    }

    /// <summary>
    /// Creates the folder under the shared root if needed and returns its full path. Unlike the
    /// write methods, an IO exception here is not caught and faults the returned task.
    /// </summary>
    public static async Task<string> CreateFolder(string folderName)
    {
        return await Task.Factory.StartNew(() =>
        {
            var folder = Path.Combine(getRootFolder(), folderName);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
            return folder;
        });
    }

    /// <summary>
    /// Returns full paths of the files directly in the folder, without recursing.
    /// Directory.GetFiles throws DirectoryNotFoundException when the folder does not exist.
    /// </summary>
    public static async Task<string[]> GetFiles(string folderName)
    {
        return await Task.Factory.StartNew(() =>
            Directory.GetFiles(Path.Combine(getRootFolder(), folderName))
        );
    }

    /// <summary>
    /// Ensures the subscription root exists and turns any IO error into false. The Guid write
    /// overloads call it before creating their subfolder.
    /// </summary>
    private static async Task<bool> CreateSubscriptionRootFolder(Guid sub)
    {
        return await Task.Factory.StartNew(() =>
        {
            try
            {
                var root = getRootFolder(sub);
                if (!Directory.Exists(root))
                    Directory.CreateDirectory(root);
                return true;
            }
            catch
            {
                return false;
            }
        });
    }

    /// <summary>
    /// Removes the whole subscription tree recursively, and an absent root counts as success. A
    /// failed recursive delete, such as one blocked by a file in use, returns false and may leave
    /// part of the tree already removed.
    /// </summary>
    public static async Task<bool> DeleteSubscriptionRootFolder(Guid sub)
    {
        return await Task.Factory.StartNew(() =>
        {
            var root = StorageService.getRootFolder(sub);
            if (!Directory.Exists(root))
                return true;

            try
            {
                Directory.Delete(root, true);
            }
            catch
            {
                return false;
            }

            return true;
        });
    }

    /// <summary>
    /// Takes a full path, not one relative to a root, and returns null instead of throwing when the
    /// file does not exist.
    /// </summary>
    public static async Task<byte[]> ReadAllBytesAsync(string filePath)
    {
        if (!await FileExists(filePath))
            return null;

        return await File.ReadAllBytesAsync(filePath);
    }

    /// <summary>
    /// Same as the full-path overload, with the path built as shared root/folder/filename.
    /// </summary>
    public static async Task<byte[]> ReadAllBytesAsync(string folder, string filename)
    {
        var filePath = Path.Combine(getRootFolder(), folder, filename);
        if (!await FileExists(filePath))
            return null;

        return await File.ReadAllBytesAsync(filePath);
    }

    public static async Task<byte[]> ReadAllBytesAsync(Guid sub, string folder, string filename)
    {
        var filePath = Path.Combine(getRootFolder(sub), folder, filename);
        if (!await FileExists(filePath))
            return null;

        return await File.ReadAllBytesAsync(filePath);
    }

    /// <summary>
    /// Text counterpart of the byte reader. File.ReadAllTextAsync detects the encoding from a byte
    /// order mark and otherwise reads UTF-8.
    /// </summary>
    public static async Task<string> ReadAllTextAsync(string folder, string filename)
    {
        var filePath = Path.Combine(getRootFolder(), folder, filename);
        if (!await FileExists(filePath))
            return null;

        return await File.ReadAllTextAsync(filePath);
    }

    /// <summary>
    /// Returns null for a missing file, so callers must tell that apart from an existing empty
    /// file, which reads as an empty string.
    /// </summary>
    public static async Task<string> ReadAllTextAsync(Guid sub, string folder, string filename)
    {
        var filePath = Path.Combine(getRootFolder(sub), folder, filename);
        if (!await FileExists(filePath))
            return null;

        return await File.ReadAllTextAsync(filePath);
    }

    /// <summary>
    /// Only builds the path; it neither checks for nor creates the folder.
    /// </summary>
    public static string GetFolderPath(Guid sub, string folder)
    {
        return Path.Combine(getRootFolder(sub), folder);
    }

    /// <summary>
    /// Creates the folder first, then writes, overwriting any existing file. Null content writes a
    /// zero-byte file. Any failure, in either step, returns false with the exception discarded.
    /// </summary>
    public static async Task<bool> WriteAllBytesAsync(string folder, string filename, byte[] content)
    {
        var folderUsed = Path.Combine(getRootFolder(), folder);
        if (!await CreateDirectory(folderUsed))
            return false;

        var blobPath = Path.Combine(folderUsed, filename);
        try
        {
            await File.WriteAllBytesAsync(blobPath, content ?? []);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The subscription root and then the subfolder are ensured in that order before the write, and
    /// null content still produces a zero-byte file.
    /// </summary>
    public static async Task<bool> WriteAllBytesAsync(Guid sub, string folder, string filename, byte[] content)
    {
        if (!await CreateSubscriptionRootFolder(sub))
            return false;

        var folderUsed = Path.Combine(getRootFolder(sub), folder);
        if (!await CreateDirectory(folderUsed))
            return false;

        var blobPath = Path.Combine(folderUsed, filename);
        try
        {
            await File.WriteAllBytesAsync(blobPath, content ?? []);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Null becomes an empty string, so the file exists afterwards with no content.
    /// File.WriteAllTextAsync writes UTF-8 without a byte order mark.
    /// </summary>
    public static async Task<bool> WriteAllTextAsync(string folder, string filename, string content)
    {
        var folderUsed = Path.Combine(getRootFolder(), folder);
        if (!await CreateDirectory(folderUsed))
            return false;

        var blobPath = Path.Combine(folderUsed, filename);
        try
        {
            await File.WriteAllTextAsync(blobPath, content ?? string.Empty);
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static async Task<bool> WriteAllTextAsync(Guid sub, string folder, string filename, string content)
    {
        if (!await CreateSubscriptionRootFolder(sub))
            return false;

        var folderUsed = Path.Combine(getRootFolder(sub), folder);
        if (!await CreateDirectory(folderUsed))
            return false;


        var blobPath = Path.Combine(folderUsed, filename);
        try
        {
            await File.WriteAllTextAsync(blobPath, content ?? string.Empty);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Every write overload uses this. Directory.CreateDirectory also creates missing parents, so a
    /// nested folder such as a/b works in one call. The result is false only when creation throws.
    /// </summary>
    public static async Task<bool> CreateDirectory(string path)
    {
        return await Task.Factory.StartNew(() =>
        {
            try
            {
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);

                return true;

            }
            catch (Exception)
            {
                return false;
            }
        });
    }

    /// <summary>
    /// File.Exists returns false, rather than throwing, for null, empty or invalid paths and for
    /// paths naming a directory.
    /// </summary>
    public static async Task<bool> FileExists(string path)
    {
        return await Task.Factory.StartNew(() =>
        {
            return File.Exists(path);
        });
    }

    /// <summary>
    /// Checking the folder first answers false directly when the folder was never created.
    /// </summary>
    public static async Task<bool> FileExists(string folder, string filename)
    {
        return await Task.Factory.StartNew(() =>
        {
            var folderUsed = Path.Combine(getRootFolder(), folder);
            if (!Directory.Exists(folderUsed))
                return false;

            var blobPath = Path.Combine(folderUsed, filename);
            return File.Exists(blobPath);
        });
    }

    public static async Task<bool> FileExists(Guid sub, string folder, string filename)
    {
        return await Task.Factory.StartNew(() =>
        {
            var folderUsed = Path.Combine(getRootFolder(sub), folder);
            if (!Directory.Exists(folderUsed))
                return false;

            var blobPath = Path.Combine(folderUsed, filename);
            return File.Exists(blobPath);
        });
    }

    /// <summary>
    /// Pure path composition under the shared root; the result may name a file that does not exist.
    /// </summary>
    public static string GetFullName(string folder, string filename)
    {
        return Path.Combine(getRootFolder(), folder, filename);
    }

    public static string GetFullName(Guid sub, string folder, string filename)
    {
        return Path.Combine(getRootFolder(sub), folder, filename);
    }

    /// <summary>
    /// Deleting an absent file counts as success, so true means the file is gone afterwards. The
    /// result is false only when File.Delete throws, for example on a locked file or missing
    /// permission.
    /// </summary>
    public static async Task<bool> DeleteFile(string filePath)
    {
        return await Task.Factory.StartNew(() =>
        {
            if (!File.Exists(filePath))
                return true;

            try
            {
                File.Delete(filePath);
                return true;
            }
            catch
            {
            }
            return false;
        });
    }

    /// <summary>
    /// Either a missing folder or a missing file short-circuits to true before any delete is
    /// attempted.
    /// </summary>
    public static async Task<bool> DeleteFile(string folder, string filename)
    {
        return await Task.Factory.StartNew(() =>
        {
            var folderUsed = Path.Combine(getRootFolder(), folder);
            if (!Directory.Exists(folderUsed))
                return true;

            var blobPath = Path.Combine(folderUsed, filename);
            if (!File.Exists(blobPath))
                return true;

            try
            {
                File.Delete(blobPath);
                return true;
            }
            catch
            {
            }
            return false;
        });
    }


    public static async Task<bool> DeleteFile(Guid sub, string folder, string filename)
    {
        return await Task.Factory.StartNew(() =>
        {
            var folderUsed = Path.Combine(getRootFolder(sub), folder);
            if (!Directory.Exists(folderUsed))
                return true;

            var blobPath = Path.Combine(folderUsed, filename);
            if (!File.Exists(blobPath))
                return true;

            try
            {
                File.Delete(blobPath);
                return true;
            }
            catch
            {
            }
            return false;
        });
    }

    /// <summary>
    /// Deletes the folder itself, not just its files. The next write recreates it through
    /// CreateDirectory, but until then GetFiles on it throws.
    /// </summary>
    public static async Task<bool> DeleteAllFiles(string folder)
    {
        return await Task.Factory.StartNew(() =>
        {
            var folderUsed = Path.Combine(getRootFolder(), folder);
            if (!Directory.Exists(folderUsed))
                return true;

            try
            {
                Directory.Delete(folderUsed, true);
                return true;
            }
            catch
            {
            }

            return false;
        });
    }

    /// <summary>
    /// Per-subscription counterpart; only the named subfolder is removed and the subscription root
    /// stays.
    /// </summary>
    public static async Task<bool> DeleteAllFiles(Guid sub, string folder)
    {
        return await Task.Factory.StartNew(() =>
        {
            var folderUsed = Path.Combine(getRootFolder(sub), folder);
            if (!Directory.Exists(folderUsed))
                return true;

            try
            {
                Directory.Delete(folderUsed, true);
                return true;
            }
            catch
            {
            }

            return false;
        });
    }
}
