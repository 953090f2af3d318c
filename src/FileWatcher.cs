/*
 * Gates the program on a licence key and decides at start-up whether to run as a Windows service
 * or open the configuration window. Licensing keeps one SerialsManager built from resource strings
 * and reads the key as raw text from license.txt beside the executing assembly. Its checks all
 * catch library exceptions, trace them and fall back to a negative or null result. Program loads
 * the JSON settings first, then chooses a mode from the first argument. Its IsWellConfigured
 * combines the licence checks with the mail-server settings and reports the first failure in a
 * message box.
 */
using SeriousBit.Licensing;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Windows.Forms;

namespace FileWatcher
{
    /// <summary>
    /// Lizenzierungsklasse.
    /// </summary>
    public static class Licensing
    {
        /// <summary>
        /// Gets the serial manager.
        /// </summary>
        private static readonly SeriousBit.Licensing.SerialsManager manager = new SeriousBit.Licensing.SerialsManager(Properties.Resources.CompanyName, Properties.Resources.CompanyVerificationKey)
        {
            PublicKey = Properties.Resources.VerificationPublicKey,
        }; 

        /// <summary>
        /// der Lizenzdateiname.
        /// </summary>
        private const string fileName = "license.txt";
       
        /// <summary>
        /// Ablauf Datum (Ewig falls keins existiert).
        /// </summary>
        internal static DateTime? ExpirationDateTime = null;

        /// <summary>
        /// Anzahl der Lizenzen falls vorhanden.
        /// </summary>
        internal static int LicenseCount = 0;

        /// <summary>
        /// Firma der Lizenz.
        /// </summary>
        internal static string notForResaleCompanyName = string.Empty;

        /// <summary>
        /// Lizenz ist nicht für den Wiederverkauf.
        /// </summary>
        internal static bool notForResaleKey = false;

        /// <summary>
        /// Informationen über den Pfad des Speicherortes.
        /// </summary>
        private static DirectoryInfo licenseDirectoryInfo = null;

        /// <summary>
        /// Validiert Lizenz Key.
        /// </summary>
        /// <param name="key">der Key.</param>
        /// <returns>true wenn der Key gültig ist.</returns>
        public static bool IsLicenseKeyValid(string key)
        {
            // A null, empty or blank key is rejected before the SerialsManager sees it.
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            try
            {
                // Builds the key with its characters in reverse order, so "AB-12" becomes "21-BA".
                string sig = new string(key.ToCharArray().Reverse().ToArray());
                // The key passes only if it is valid, its reversed form is not valid, and it has
                // not expired. The tests run left to right and stop at the first false one, so the
                // expiry test only runs for a key the manager accepts.
                return manager.IsValid(key) && !manager.IsValid(sig) && !IsLicenseKeyExpired(key);
            }
            catch (Exception ex)
            {
                // Any exception from the licensing library is only traced. Control then falls
                // through to return false, so a failure counts as an invalid key.
                Trace.TraceError("An error occured while validating. {0}", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Validiert Ablaufdatum.
        /// </summary>
        /// <param name="key">der Key.</param>
        /// <returns>true wenn der Key abgelaufen ist.</returns>
        public static bool IsLicenseKeyExpired(string key)
        {
            // A blank key is reported as not expired; IsLicenseKeyValid rejects it with its own
            // blank check first.
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            try
            {
                bool expired = false;
                // A key without an expiration date never expires.
                if (manager.HasExpirationDate(key))
                {
                    // DateTime.Today has no time part, so an expiry dated today is not less than
                    // today and stays valid through the whole day. It counts as expired only from
                    // the following day on.
                    expired = manager.GetExpirationDate(key) < DateTime.Today;
                }

                return expired;
            }
            catch (Exception ex)
            {
                // On an exception the method returns false, so a key whose date cannot be read is
                // treated as not expired.
                Trace.TraceError("An error occured while validating. {0}", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// gibt Ablaufdatum.
        /// </summary>
        /// <param name="key">der Key.</param>
        /// <returns>expiration date as date.</returns>
        internal static DateTime? GetExpirationDate(string key)
        {
            // Returns null both for a blank key and for a key without an expiration date, so
            // callers cannot tell these two cases apart.
            if (string.IsNullOrWhiteSpace(key))
            {
                return null;
            }

            try
            {
                if (manager.HasExpirationDate(key))
                {
                    return manager.GetExpirationDate(key);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Errors are traced and also end in null.
                Trace.TraceError("An error occured while validating. {0}", ex.ToString());
            }

            return null;
        }


        /// <summary>
        /// zieht Informationen.
        /// </summary>
        /// <param name="key">licence key.</param>
        /// <returns>true wenn Informationen in Ordnung ist.</returns>
        internal static bool GetLicenseInformation(string key)
        {
            // Fills the shared static fields ExpirationDateTime, notForResaleKey,
            // notForResaleCompanyName and LicenseCount from the key, for other code to read later.
            if (string.IsNullOrWhiteSpace(key))
            {
                return false;
            }

            try
            {
                // ExpirationDateTime is reset on every successful call. The resale and count
                // fields change only when the key carries a non-blank info field; otherwise they
                // keep the values from an earlier call.
                if (manager.HasExpirationDate(key))
                {
                    ExpirationDateTime = manager.GetExpirationDate(key);
                }
                else
                {
                    ExpirationDateTime = null;
                }

                if (manager.HasInfoField(key))
                {
                    string info = manager.GetInfo(key);
                    if (!string.IsNullOrWhiteSpace(info))
                    {
                        // Splits into at most two parts at the first '%', so "NFR%Some Name%X"
                        // gives "NFR" and "Some Name%X".
                        string[] splits = info.Split(new char[] { '%' }, 2);
                        // The marker "NFR" selects the not-for-resale case, which takes the
                        // company name from the second part and fixes the count at 25. With plain
                        // "NFR" and no '%' there is no second part, so the index throws and the
                        // catch makes the method return false.
                        if (splits[0] == "NFR")
                        {
                            notForResaleKey = true;
                            notForResaleCompanyName = splits[1];
                            LicenseCount = 25;
                        }
                        else
                        {
                            notForResaleKey = false;
                            notForResaleCompanyName = string.Empty;
                            // Any other info is read as a licence count, so "10" gives 10. A
                            // non-numeric value makes TryParse set LicenseCount to 0.
                            _ = int.TryParse(splits[0], out LicenseCount);
                        }
                    }
                }

                // Reaching here means the key was read without error, not that it is valid;
                // validity is checked by IsLicenseKeyValid.
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError("An error occured while validating. {0}", ex.ToString());
            }

            return false;
        }

        /// <summary>
        /// Lädt Lizenz Key aus der Datei.
        /// </summary>
        /// <returns>Lädt den Lizenz Key aus der Datei.</returns>
        public static string LoadLicenseKeyFromFile()
        {
            try
            {
                // The key file is license.txt in the folder of the executing assembly.
                var file = new FileInfo(Path.Combine(LicenseSourcePath, fileName));
                if (file.Exists)
                {
                    using (var stream = new FileStream(file.FullName, FileMode.Open))
                    {
                        using (StreamReader license = new StreamReader(stream))
                        {
                            // Returns the whole file content unchanged, including any surrounding
                            // whitespace or line breaks. Callers only test it for null or empty
                            // before passing it on.
                            string key = license.ReadToEnd();
                            license.Close();

                            return key;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A missing file or any read error leads to null. Program.IsWellConfigured and
                // WindowsService.IsWellConfigured both treat null as no licence.
                Trace.TraceError("An error occcured in method 'LoadLicenseKeyFromFile' while trying to load license key." + "{0}", ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Gibt Lizenz Key in der Datei.
        /// </summary>
        /// <param name="key">der Key.</param>
        internal static void WriteLicenseKeyToFile(string key)
        {
            try
            {
                // FileMode.Create replaces an existing key file completely rather than appending
                // to it.
                FileInfo fi = new FileInfo(Path.Combine(LicenseSourcePath, fileName));
                using (var stream = new FileStream(fi.FullName, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter license = new StreamWriter(stream))
                    {
                        license.Write(key);
                        license.Flush();
                        license.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed write is only traced; the caller gets no signal that the key was not
                // stored.
                Trace.TraceError("An error occcured in method 'WriteLicenseKeyToFile' while trying to save license key." + "{0}", ex.ToString());
            }
        }

        #region Local Props

        /// <summary>
        /// Gets lizenz quelle Pfad.
        /// </summary>
        internal static string LicenseSourcePath
        {
            get
            {
                // The folder is resolved once and cached in licenseDirectoryInfo for all later
                // reads and writes.
                if (licenseDirectoryInfo == null)
                {
                    FileInfo fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
                    if (!fileInfo.Exists)
                    {
                        // Thrown when the assembly file cannot be found. The load and write
                        // methods catch it and fall back to their error paths.
                        throw new ArgumentNullException();
                    }

                    licenseDirectoryInfo = new DirectoryInfo(fileInfo.DirectoryName);
                    if (!licenseDirectoryInfo.Exists)
                    {
                        // A missing folder only produces a console line. The path is still
                        // returned, and the file access then fails in the caller.
                        Console.WriteLine("LicenseSourcePath konnte nicht gefunden werden");
                    }
                }

                return licenseDirectoryInfo.FullName;
            }
        }

        #endregion
    }

    /// <summary>
    /// Programm Klasse.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                // Settings are loaded before either mode starts. If loading throws, the error is
                // only printed and SettingsManager.FileWatcherSettings keeps its previous value,
                // which is null in a fresh process.
                SettingsManager.Load();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }

            bool startWithConfig = false;

            if (args.Length > 0)
            {
                // Only the first argument is checked, and only for containing the text "config",
                // so both "config" and "/configuration" open the window.
                if(args[0].Contains("config"))
                {
                    startWithConfig = true;
                }
            }
            
            if(startWithConfig)
            {
                // These two calls must come before the first window is created. Main is marked
                // STAThread because Windows Forms needs a single-threaded apartment.
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new InfoForm());
            }
            else
            {
                // Without the argument the process hands control to the service control manager.
                StartUpWindowsService();
            }
        }

        /// <summary>
        /// Startet den Windows Service.
        /// </summary>
        private static void StartUpWindowsService()
        {
            ServiceBase[] ServicesToRun = new ServiceBase[]
            {
                new WindowsService()
            };

            // ServiceBase.Run only works when the service control manager started the process, and
            // it blocks until the services stop.
            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Programm ist konfiguriert zb. Lizenz etc..
        /// </summary>
        /// <returns>true wenn Programm richtig konfiguriert ist, false wenn nicht.</returns>
        public static bool IsWellConfigured()
        {
            // Runs the same checks in the same order as WindowsService.IsWellConfigured. It
            // differs in showing the first failure in a message box and stopping there.
            string licenseFromFile = Licensing.LoadLicenseKeyFromFile();
            if (string.IsNullOrEmpty(licenseFromFile))
            {
                _ = MessageBox.Show("Die Lizenz ist nicht gültig.\r\nBitte überprüfen und neu starten!", "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (!Licensing.IsLicenseKeyValid(licenseFromFile))
            {
                _ = MessageBox.Show("Die Lizenz ist nicht gültig.\r\nBitte überprüfen und neu starten!", "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // IsLicenseKeyValid above already includes this expiry test, so an expired key is
            // normally reported by the previous message.
            if (Licensing.IsLicenseKeyExpired(licenseFromFile))
            {
                _ = MessageBox.Show("Die Lizenz ist abgelaufen.\r\nBitte überprüfen und neu starten!", "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (string.IsNullOrWhiteSpace(SettingsManager.FileWatcherSettings.SmtpHostName))
            {
                _ = MessageBox.Show("Der Server ist nicht konfiguriert.\r\nBitte überprüfen und neu starten!", "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // A port of 0 counts as not configured; SmtpMailMessage likewise only sets the port
            // when it is non-zero.
            if (SettingsManager.FileWatcherSettings.SmtpHostPort == 0)
            {
                _ = MessageBox.Show("Der Port ist nicht konfiguriert.\r\nBitte überprüfen und neu starten!", "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (string.IsNullOrWhiteSpace(SettingsManager.FileWatcherSettings.SenderMailAddress))
            {
                _ = MessageBox.Show("Die Benutzername ist nicht konfiguriert.\r\nBitte überprüfen und neu starten!", "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            if (string.IsNullOrWhiteSpace(SettingsManager.FileWatcherSettings.SenderMailAddressDisplayName))
            {
                _ = MessageBox.Show("Der Anzeigename ist nicht konfiguriert.\r\nBitte überprüfen und neu starten!", "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            // This is the password as stored in the settings, which SmtpMailMessage later passes
            // to CryptographyManager.DecryptString. Only its presence is checked here.
            if (string.IsNullOrWhiteSpace(SettingsManager.FileWatcherSettings.SenderMailPassword))
            {
                _ = MessageBox.Show("Das Kennwort ist nicht konfiguriert.\r\nBitte überprüfen und neu starten!", "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            return true;
        }
    }
}
