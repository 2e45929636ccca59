/*
 * Appends log entries to the file named by Global.Instance.LogFile, as an ILogger that accepts
 * every level and returns no scope. Log hands each entry to a background task. LogAsync formats
 * the entry with a timestamp, level and any exception. Holding a one-slot semaphore, it renames
 * the current file aside when adding the entry would pass 20971520, then appends.
 */
using OBRAVAN;
using Microsoft.Extensions.Logging;

namespace WelvaRo.Core.Helpers
{
    public class FileLogger : ILogger
    {
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
            {
                return;
            }

            // Fire-and-forget: Log returns at once and the write happens later on the thread pool,
            // so entries logged close together are not guaranteed to land in call order.
            Task.Run(async () => await LogAsync(logLevel, eventId, state, exception, formatter));
        }

        private async Task LogAsync<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            var global = Global.Instance;
            string message = formatter(state, exception);
            string logMessage = $"{DateTime.Now:HH:mm:ss dd-MM-yyyy} [{logLevel}] {message}";

            if (exception != null)
                logMessage += $"\nException: {exception}";

            await _semaphoreSlim.WaitAsync();
            try
            {
                var fileInfo = new FileInfo(global.LogFile);
                // Adds bytes on disk to the message's character count. For example, a
                // 20,971,000-byte file plus a 600-character entry gives 20,971,600, which is above
                // 20,971,520, so the file is renamed first.
                if (fileInfo.Exists && (fileInfo.Length + logMessage.Length) > 20971520)
                {
                    var directoryPath = Path.GetDirectoryName(fileInfo.FullName);
                    var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fileInfo.Name);
                    var extension = Path.GetExtension(fileInfo.Name);
                    // For a log named app.log this yields app_yyyyMMddHHmmss.log in the same
                    // folder, and the append below then starts a new app.log.
                    var newName = Path.Combine(directoryPath, $"{fileNameWithoutExtension}_{DateTime.Now:yyyyMMddHHmmss}{extension}");
                    File.Move(global.LogFile, newName);
                }
                await File.AppendAllTextAsync(global.LogFile, logMessage + "\n");
            }
            finally
            {
                // Released in finally so a failed move or write does not block every later entry.
                _semaphoreSlim.Release();
            }
        }
    }
}
