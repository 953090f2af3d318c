/*
 * Drives the configuration window end to end. The test stores mail settings with two folders and
 * an old licence key, then opens InfoForm and checks what it loaded. It edits fields and the
 * folder list through the named controls and buttons, saves, and reads both files back. It depends
 * on the control names set in InfoForm.
 */
using System.IO;
using System.Windows.Forms;

using Xunit;

namespace FileWatcher.Tests
{
    public class InfoFormTests
    {
        /// <summary>
        /// Find searches nested controls and takes the first match, so a missing name throws
        /// IndexOutOfRangeException instead of returning null.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

        [Fact]
        public void SaveWritesChangedSettingsAndKey()
        {
            // Port 25 is never contacted here. What matters is the stored password "geheim", which
            // the form must show decrypted.
            MailTests.SaveAndLoadMailSettings(25);
            SettingsManager.FileWatcherSettings.FileWatcherSettingList.Add(new FileWatcherSetting { SourceUncPath = "/srv/a", ReceiverMailAddresses = "a@example.com" });
            SettingsManager.FileWatcherSettings.FileWatcherSettingList.Add(new FileWatcherSetting { SourceUncPath = "/srv/b", ReceiverMailAddresses = "b@example.com" });
            SettingsManager.Save();
            Licensing.WriteLicenseKeyToFile("ALT-KEY");

            using (var form = new InfoForm())
            {
                form.Show();
                Assert.Equal("ALT-KEY", Find<TextBox>(form, "textBoxLicenseKey").Text);
                Assert.Equal("Die Lizenz ist nicht gültig.", Find<Label>(form, "labelLicenseInformation").Text);
                Assert.Equal("geheim", Find<TextBox>(form, "textBoxSenderMailPassword").Text);

                Find<TextBox>(form, "textBoxLicenseKey").Text = "NEU-KEY";
                Find<TextBox>(form, "textBoxSmtpHostName").Text = "mail.example.com";
                Find<NumericUpDown>(form, "numericUpDownSmtpHostPort").Value = 465;
                Find<TextBox>(form, "textBoxSenderMailPassword").Text = "neues Kennwort";

                var folders = Find<ListBox>(form, "listBoxFileWatcherSettings");
                // Entry 1 (/srv/b) is removed, then entry 0 (/srv/a) is selected so its fields are
                // loaded, and only its receivers are changed. Add then reuses the fields, which
                // still hold those receivers, with the path set to /srv/c and subfolders on. That
                // gives two entries.
                folders.SelectedIndex = 1;
                Find<Button>(form, "buttonRemove").PerformClick();
                folders.SelectedIndex = 0;
                Find<TextBox>(form, "textBoxReceiverMailAddresses").Text = "a@example.com;c@example.com";
                Find<Button>(form, "buttonChange").PerformClick();
                Find<TextBox>(form, "textBoxSourceUncPath").Text = "/srv/c";
                Find<CheckBox>(form, "checkBoxIncludeSubdirectories").Checked = true;
                Find<Button>(form, "buttonAdd").PerformClick();

                Find<Button>(form, "buttonSave").PerformClick();
            }

            // license.txt must hold exactly the key text, without a line break.
            Assert.Equal("NEU-KEY", File.ReadAllText(Path.Combine(Licensing.LicenseSourcePath, "license.txt")));
            // The raw file may contain only the encrypted form of the new password.
            Assert.DoesNotContain("neues Kennwort", File.ReadAllText(SettingsManager.FullFileName));
            // Load reads the file again, so the assertions check what was written, not the object
            // the form changed.
            SettingsManager.Load();
            var settings = SettingsManager.FileWatcherSettings;
            Assert.Equal("mail.example.com", settings.SmtpHostName);
            Assert.Equal(465, settings.SmtpHostPort);
            Assert.Equal("neues Kennwort", CryptographyManager.DecryptString(settings.SenderMailPassword));
            Assert.Equal(2, settings.FileWatcherSettingList.Count);
            Assert.Equal("a@example.com;c@example.com", settings.FileWatcherSettingList[0].ReceiverMailAddresses);
            Assert.Equal("/srv/c", settings.FileWatcherSettingList[1].SourceUncPath);
            Assert.True(settings.FileWatcherSettingList[1].IncludeSubdirectories);
        }
    }
}
