/*
 * Holds the settings for one watched directory and, at run time, the FileSystemWatcher built from
 * them. CreateFileSystemWatcher must be called to start watching. After that, each file created in
 * the directory is sent by mail to ReceiverMailAddresses through SmtpMailMessage. Status text goes
 * to subscribers of ProgressMessageInfo as the sender argument. On a watcher error the watcher is
 * rebuilt from the same settings.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

namespace FileWatcher
{
    [Serializable()]
    public class FileWatcherSetting
    {
        /// <summary>
        /// Excluded from serialization so that subscribers are not written out with the settings.
        /// </summary>
        [NonSerialized]
        public EventHandler ProgressMessageInfo;

        public string SourceUncPath { get; set; } = "";

        public string ReceiverMailAddresses { get; set; } = "";

        public bool IncludeSubdirectories { get; set; }

        #region nur Runtime

        /// <summary>
        /// This exists only at run time, and after deserialization it stays null until
        /// CreateFileSystemWatcher runs.
        /// </summary>
        [NonSerialized]
        private FileSystemWatcher fileSystemWatcher;
        #endregion


        public void CreateFileSystemWatcher()
        {
            // An empty path produces only a message and no watcher, so no file events are raised
            // for this setting.
            if (string.IsNullOrEmpty(SourceUncPath))
            {
                ProgressMessageInfo?.Invoke($"{DateTime.Now} {SourceUncPath} existiert nicht.", EventArgs.Empty);
                return;
            }

            // The FileSystemWatcher constructor throws if the directory does not exist, and the
            // retry loop in FileSystemWatcher_Error catches that.
            fileSystemWatcher = new FileSystemWatcher(SourceUncPath);
            fileSystemWatcher.IncludeSubdirectories = IncludeSubdirectories;
            fileSystemWatcher.Created += FileSystemWatcher_Created;
            fileSystemWatcher.Error += FileSystemWatcher_Error;

            ProgressMessageInfo?.Invoke($"{DateTime.Now} {SourceUncPath} wird gestartet.", EventArgs.Empty);
            // Events are enabled last, after both handlers are attached, so no event arrives
            // before they are wired.
            fileSystemWatcher.EnableRaisingEvents = true;

        }

        private void FileSystemWatcher_Error(object sender, ErrorEventArgs e)
        {
            ProgressMessageInfo?.Invoke($"{DateTime.Now} Es wurd eine Ausnahme '{e.GetException()}' ausgelöst. Der FileWatcher wird neu gestartet.", EventArgs.Empty);
            // The old watcher is disposed, so after the restart only the new one raises events.
            fileSystemWatcher?.Dispose();
            fileSystemWatcher = null;
            // The 10-second pause gives an unreachable share time to return. While the start still
            // fails, it is tried again every 10 seconds. This blocks the thread that raised the
            // error event.
            bool started = false;
            while (!started)
            {
                System.Threading.Thread.Sleep(new TimeSpan(0, 0, 0, 10));
                try
                {
                    // An empty SourceUncPath returns without throwing, so the loop ends after one
                    // pass and no watcher exists.
                    CreateFileSystemWatcher();
                    started = true;
                }
                catch (Exception ex)
                {
                    ProgressMessageInfo?.Invoke($"{DateTime.Now} {SourceUncPath} konnte nicht gestartet werden: '{ex.Message}'. Neuer Versuch in 10 Sekunden.", EventArgs.Empty);
                }
            }
        }

        private void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            var fileInfo = new FileInfo(e.FullPath);

            ProgressMessageInfo?.Invoke($"{fileInfo.CreationTime} Datei: '{fileInfo.FullName}' wurde erstellt.", EventArgs.Empty);

            // Each created file gets its own SmtpMailMessage, and the using disposes it after
            // sending.
            using (var smtpMailMessage = new SmtpMailMessage())
            {


                var (success, errorMessage) = smtpMailMessage.SendMessage(fileInfo, ReceiverMailAddresses);
                if (success)
                {
                    ProgressMessageInfo?.Invoke($"{DateTime.Now} E-Mail mit Datei '{fileInfo.Name}' erfolgreich versandt.", EventArgs.Empty);
                }
                else
                {
                    ProgressMessageInfo?.Invoke($"{DateTime.Now} Fehler beim Senden der E-Mail mit Datei '{fileInfo.Name}'. {errorMessage}", EventArgs.Empty);
                }
            }
        }

    }
}
