using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

using netDumbster.smtp;
using Xunit;

// The tests share the settings and licence files beside FileWatcher.exe, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileWatcher.Tests
{
    public class MailTests
    {
        /// <summary>
        /// Writes complete mail-server settings to FileWatcher.exe.json and loads them as the program does.
        /// </summary>
        internal static void SaveAndLoadMailSettings(int port)
        {
            File.Delete(SettingsManager.FullFileName);
            SettingsManager.Load();
            SettingsManager.FileWatcherSettings.SmtpHostName = "127.0.0.1";
            SettingsManager.FileWatcherSettings.SmtpHostPort = port;
            SettingsManager.FileWatcherSettings.SmtpEnableSsl = false;
            SettingsManager.FileWatcherSettings.SenderMailAddress = "watcher@example.com";
            SettingsManager.FileWatcherSettings.SenderMailPassword = CryptographyManager.EncryptString("geheim");
            SettingsManager.Save();
            SettingsManager.Load();
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick a free loopback port. The listener is stopped again so
            // the SMTP server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string NewFolder()
        {
            // The GUID in "N" form gives each test its own folder, so events from earlier runs
            // cannot mix in.
            string folder = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static FileWatcherSetting Watch(string folder, string receivers, bool includeSubdirectories, ConcurrentQueue<string> messages)
        {
            var setting = new FileWatcherSetting { SourceUncPath = folder, ReceiverMailAddresses = receivers, IncludeSubdirectories = includeSubdirectories };
            // Events can come from watcher threads, hence the ConcurrentQueue. The sender's
            // ToString is the message text that the assertions search.
            setting.ProgressMessageInfo += (sender, e) => messages.Enqueue(sender.ToString());
            setting.CreateFileSystemWatcher();
            return setting;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls at most 200 times 100 ms, about 20 seconds, and returns quietly on timeout, so
            // the assertions after it report the failure.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Meldet über den Watcher des Eintrags einen Fehler, wie ihn das System meldet, in einem eigenen Thread.
        /// </summary>
        private static Task RaiseWatcherError(FileWatcherSetting setting)
        {
            // Reads the private fileSystemWatcher field and calls FileSystemWatcher.OnError, as
            // the system does on a buffer overflow. Task.Run keeps a handler that is still
            // retrying from blocking the test thread, and the task ends when the handler returns.
            object watcher = typeof(FileWatcherSetting).GetField("fileSystemWatcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(setting);
            MethodInfo onError = typeof(FileSystemWatcher).GetMethod("OnError", BindingFlags.NonPublic | BindingFlags.Instance);
            return Task.Run(() => onError.Invoke(watcher, new object[] { new ErrorEventArgs(new InternalBufferOverflowException()) }));
        }

        [Fact]
        public void WatcherErrorRestartsOneWatcherAndRetriesUntilFolderIsBack()
        {
            int port = FreePort();
            SaveAndLoadMailSettings(port);
            var messages = new ConcurrentQueue<string>();
            using (var server = SimpleSmtpServer.Start(port))
            {
                string folder = NewFolder();
                var setting = Watch(folder, "a@example.com", false, messages);

                Assert.True(RaiseWatcherError(setting).Wait(15000));
                File.WriteAllText(Path.Combine(folder, "eins.txt"), "neu");
                WaitFor(() => server.ReceivedEmailCount >= 1);
                // The extra second gives a second watcher time to send a duplicate. Exactly one
                // mail shows that the error left one running watcher.
                Thread.Sleep(1000);
                Assert.Equal(1, server.ReceivedEmailCount);

                Directory.Delete(folder, true);
                // With the folder gone, the restart fails and reports "konnte nicht gestartet
                // werden". Once the folder is back, the handler must finish within 15 s, so it
                // keeps retrying.
                Task restart = RaiseWatcherError(setting);
                WaitFor(() => messages.Any(m => m.Contains("konnte nicht gestartet werden")));
                Directory.CreateDirectory(folder);
                Assert.True(restart.Wait(15000));
                File.WriteAllText(Path.Combine(folder, "zwei.txt"), "neu");
                WaitFor(() => server.ReceivedEmailCount >= 2);
                Assert.Contains(server.ReceivedEmail, m => m.Headers["Subject"] == "Eine neue Datei wurde erstellt: zwei.txt");
            }
        }

        [Fact]
        public void NewFileIsMailedToEveryRecipient()
        {
            int port = FreePort();
            SaveAndLoadMailSettings(port);
            var messages = new ConcurrentQueue<string>();
            using (var server = SimpleSmtpServer.Start(port))
            {
                string folder = NewFolder();
                Watch(folder, "a@example.com;b@example.com", false, messages);
                File.WriteAllText(Path.Combine(folder, "bericht.txt"), "neu");

                // The test waits for both mails and the success message, since the message can
                // come after the mails arrive.
                WaitFor(() => server.ReceivedEmailCount >= 2 && messages.Any(m => m.Contains("erfolgreich versandt")));

                // Each recipient gets its own mail with a single To address. The addresses are
                // sorted because delivery order is not fixed.
                Assert.Equal(new[] { "a@example.com", "b@example.com" }, server.ReceivedEmail.Select(m => m.ToAddresses.Single().Address).OrderBy(a => a));
                Assert.All(server.ReceivedEmail, m => Assert.Equal("Eine neue Datei wurde erstellt: bericht.txt", m.Headers["Subject"]));
                Assert.Contains(messages, m => m.Contains("E-Mail mit Datei 'bericht.txt' erfolgreich versandt."));
            }
        }

        [Fact]
        public void EmptyRecipientsFailAndSubfoldersNeedIncludeSubdirectories()
        {
            int port = FreePort();
            SaveAndLoadMailSettings(port);
            var messages = new ConcurrentQueue<string>();
            using (var server = SimpleSmtpServer.Start(port))
            {
                string empty = NewFolder();
                // Empty receivers send no mail and produce only the error message checked below.
                Watch(empty, string.Empty, false, messages);
                File.WriteAllText(Path.Combine(empty, "leer.txt"), "neu");
                WaitFor(() => messages.Any(m => m.Contains("ReceiverMailAddresses ist leer!")));
                Assert.Contains(messages, m => m.Contains("Fehler beim Senden der E-Mail mit Datei 'leer.txt'. ReceiverMailAddresses ist leer!"));

                string folder = NewFolder();
                Directory.CreateDirectory(Path.Combine(folder, "unter"));
                // Both watchers watch the same folder, but the file is in the subfolder "unter".
                // Only the one with IncludeSubdirectories may send, and the wait after the first
                // mail leaves time for a wrong second one.
                Watch(folder, "flach@example.com", false, messages);
                Watch(folder, "tief@example.com", true, messages);
                File.WriteAllText(Path.Combine(folder, "unter", "tief.txt"), "neu");

                WaitFor(() => server.ReceivedEmailCount >= 1);
                Thread.Sleep(1000);
                Assert.Equal("tief@example.com", server.ReceivedEmail.Single().ToAddresses.Single().Address);
            }
        }
    }
}
