/*
 * Provides three IFileLogger implementations: FileLogger appends timestamped lines to a text file
 * in the app data directory, MemoryLogger keeps entries in a list, and NoLogger discards them. All
 * three set HasException when an exception is logged, and App reads that flag to decide whether to
 * copy the log to the clipboard. In both implementations that have it, ToClipboard reads the
 * current content and swallows any failure.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace selvaRex.Mobile
{
    public class FileLogger : IFileLogger
    {
        private readonly string logFilePath;

        /// <summary>
        /// Once set, this stays true for the life of the instance, since no member resets it.
        /// </summary>
        private bool hasException;
        public bool HasException => this.hasException;

        public FileLogger()
        {
            // Définir le chemin du fichier de log dans le répertoire de données locaux de l'application
            this.logFilePath = Path.Combine(FileSystem.AppDataDirectory, "logfile.txt");
        }

        public async Task LogAsync(string message)
        {
            try
            {
                // Each entry is local time in yyyy-MM-dd HH:mm:ss form, then " - ", then the
                // message and a newline.
                string logMessage = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {message}{Environment.NewLine}";
                // Write failures go only to the console, so logging never throws to the caller.
                await File.AppendAllTextAsync(this.logFilePath, logMessage);
            }
            catch (Exception ex)
            {
                // Gérer les erreurs d'écriture dans le fichier de log
                Console.WriteLine("Failed to write to log file: " + ex.Message);
            }
        }

        public async Task LogExceptionAsync(Exception ex)
        {
            hasException = true;
            // A null stack trace leaves the STACKTRACE: label with nothing after it.
            string logMessage = $"EXCEPTION: {ex.Message}{Environment.NewLine}STACKTRACE: {ex.StackTrace}";
            await LogAsync(logMessage);
        }

        public async Task LogExceptionAsync(string message, Exception ex)
        {
            hasException = true;

            string logMessage = $"{message}{Environment.NewLine}EXCEPTION: {ex.Message}{Environment.NewLine}STACKTRACE: {ex.StackTrace}";
            await LogAsync(logMessage);
        }

        public async Task<string> GetContent()
        {
            if (File.Exists(this.logFilePath))
            {
                return await File.ReadAllTextAsync(this.logFilePath);
            }
            // A missing file, for example right after Clear, yields an empty string.
            return string.Empty;
        }

        public void Clear()
        {
            // File.Delete does not throw when the file is absent, so Clear can run before any log
            // exists.
            File.Delete(this.logFilePath);
        }

        public async Task ToClipboard()
        {
            try
            {
                var c = await GetContent();
                // Any failure while reading the file or setting the clipboard is swallowed.
                await Clipboard.Default.SetTextAsync(c);
            }
            catch { }
        }
    }

    public class MemoryLogger : IFileLogger
    {
        private List<string> content = new List<string>();
        private bool hasException;
        public bool HasException => this.hasException;

        public void Clear()
        {
            this.content.Clear();
        }

        public async Task<string> GetContent()
        {
            // Entries are joined with CRLF in the order they were added; no timestamps are stored.
            return await Task.FromResult(String.Join("\r\n", content));
        }

        public async Task LogAsync(string message)
        {
            this.content.Add(message);
        }

        public async Task LogExceptionAsync(Exception ex)
        {
            hasException = true;
            this.content.Add(ex.Message + "\r\n" + ex.StackTrace);
        }

        public async Task LogExceptionAsync(string message, Exception ex)
        {
            hasException = true;
            this.content.Add(message + "\r\n" + ex.Message + "\r\n" + ex.StackTrace);
        }

        public async Task ToClipboard()
        {
            try
            {
                var c = await GetContent();
                await Clipboard.Default.SetTextAsync(c);
            }
            catch { }
        }
    }

    /// <summary>
    /// Discards every message but still sets HasException, so code that checks the flag behaves the
    /// same.
    /// </summary>
    public class NoLogger : IFileLogger
    {

        private bool hasException;
        public bool HasException => this.hasException;

        public void Clear()
        {            
        }

        public async Task<string> GetContent()
        {
            return await Task.FromResult(String.Empty);
        }

        public Task LogAsync(string message)
        {
            return Task.CompletedTask;
        }

        public Task LogExceptionAsync(Exception ex)
        {
            hasException = true;
            return Task.CompletedTask;
        }

        public Task LogExceptionAsync(string message, Exception ex)
        {
            hasException = true;
            return Task.CompletedTask;
        }

        public Task ToClipboard()
        {
            return Task.CompletedTask;
        }
    }
}
