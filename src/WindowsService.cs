/*
 * Hosts the folder watching as a Windows service. OnStart checks the licence and mail settings
 * without showing anything. When all checks pass, it attaches this service's trace handler to each
 * configured folder entry and lets that entry create its file-system watcher. A change to any
 * application setting reruns this logic through OnStop and OnStart.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;

namespace FileWatcher
{
    /// <summary>
    /// Windows-Service.
    /// </summary>
    public class WindowsService : ServiceBase
    {
        /// <summary>
        /// die Komponenten.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsService"/> class.
        /// </summary>
        public WindowsService()
        {
            this.InitializeComponent();
            try
            {
                // Upgrade carries setting values over from a previous installation. A failure is
                // printed and rethrown, so the service object is not created.
                FileWatcher.Properties.Settings.Default.Upgrade();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }

            FileWatcher.Properties.Settings.Default.Reload();
            // Any change of a Properties.Settings value triggers a stop and a fresh start.
            FileWatcher.Properties.Settings.Default.PropertyChanged += this.Default_PropertyChanged;
        }

        /// <summary>
        /// Tritt auf, wenn sich einer der Einstellungswerte ändert.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Ereignisinformation.</param>
        private void Default_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.OnStop();
            // Start arguments are passed as null; OnStart does not read them.
            this.OnStart(null);
        }

        /// <summary>
        /// Startet den Service.
        /// </summary>
        /// <param name="args">die Argumente.</param>
        protected override void OnStart(string[] args)
        {
            // If a check fails, the service still reports as started but watches nothing.
            if (IsWellConfigured())
            {
                foreach (var fileWatcher in SettingsManager.FileWatcherSettings.FileWatcherSettingList)
                {
                    // An entry is used when it has a folder path or a recipient list; an entry
                    // with both empty is skipped.
                    if (!string.IsNullOrEmpty(fileWatcher.SourceUncPath) || !string.IsNullOrEmpty(fileWatcher.ReceiverMailAddresses))
                    {
                        fileWatcher.ProgressMessageInfo += this.FileWatcher_ProgressMessageInfo;
                        fileWatcher.CreateFileSystemWatcher();
                    }
                }               
            }            
        }

        /// <summary>
        /// ProgressMessageInfo EventHandler für den Eventlog.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">Ereignisargument.</param>
        private void FileWatcher_ProgressMessageInfo(object sender, EventArgs e)
        {
            try
            {
                // The sender object carries the progress text, which goes to the configured trace
                // listeners through its ToString. A failure here is only printed to the console.
                Trace.WriteLine(sender.ToString());
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// ist der Service richtig konfiguriert.
        /// </summary>
        /// <returns>bool.</returns>
        public static bool IsWellConfigured()
        {
            // Uses the same checks and order as Program.IsWellConfigured but shows no message
            // boxes, so it can run inside the service without a user. The first failed check
            // returns false.
            var licenseFromFile = Licensing.LoadLicenseKeyFromFile();
            if (string.IsNullOrEmpty(licenseFromFile))
            {
                return false;
            }

            if (!Licensing.IsLicenseKeyValid(licenseFromFile))
            {
                return false;
            }

            if (Licensing.IsLicenseKeyExpired(licenseFromFile))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(SettingsManager.FileWatcherSettings.SmtpHostName))
            {
                return false;
            }

            if (SettingsManager.FileWatcherSettings.SmtpHostPort == 0)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(SettingsManager.FileWatcherSettings.SenderMailAddress))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(SettingsManager.FileWatcherSettings.SenderMailAddressDisplayName))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(SettingsManager.FileWatcherSettings.SenderMailPassword))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// stoppt den Service.
        /// </summary>
        protected override void OnStop()
        {
        }

        /// <summary>
        /// Gibt die verwendeten Ressourcen frei.
        /// </summary>
        /// <param name="disposing">true, wenn verwaltete Ressourcen freigegeben werden sollen.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialisiert die Komponenten.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.ServiceName = "Service1";
        }
    }
}
