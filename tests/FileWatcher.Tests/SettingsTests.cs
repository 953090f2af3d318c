/*
 * Checks stored settings. A password with a non-ASCII letter encrypts to upper-case hex in whole
 * 64-digit groups and decrypts back, and DecryptString returns text that is not hex unchanged. A
 * missing settings file gives port 587, SSL on and no folders. Saving and loading keeps the server
 * name, port and folder entries.
 */
using System.IO;

using Xunit;

namespace FileWatcher.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void PasswordEncryptsToHexAndDecryptsBack()
        {
            string encrypted = CryptographyManager.EncryptString("Kennwort-ä1");

            Assert.Matches("^([0-9A-F]{64})+$", encrypted);
            Assert.Equal("Kennwort-ä1", CryptographyManager.DecryptString(encrypted));
            Assert.Equal("kein hex", CryptographyManager.DecryptString("kein hex"));
        }

        [Fact]
        public void SettingsSurviveSaveAndLoadAndMissingFileGivesDefaults()
        {
            // Deleting the file first makes Load start from defaults whatever earlier tests saved.
            File.Delete(SettingsManager.FullFileName);
            SettingsManager.Load();
            Assert.Equal(587, SettingsManager.FileWatcherSettings.SmtpHostPort);
            Assert.True(SettingsManager.FileWatcherSettings.SmtpEnableSsl);
            Assert.Empty(SettingsManager.FileWatcherSettings.FileWatcherSettingList);

            SettingsManager.FileWatcherSettings.SmtpHostName = "mail.example.com";
            SettingsManager.FileWatcherSettings.SmtpHostPort = 25;
            SettingsManager.FileWatcherSettings.FileWatcherSettingList.Add(new FileWatcherSetting { SourceUncPath = "/srv/eingang", ReceiverMailAddresses = "a@example.com", IncludeSubdirectories = true });
            SettingsManager.Save();
            // Loading after saving checks the file's content, not the object that was just
            // changed.
            SettingsManager.Load();

            Assert.Equal("mail.example.com", SettingsManager.FileWatcherSettings.SmtpHostName);
            Assert.Equal(25, SettingsManager.FileWatcherSettings.SmtpHostPort);
            var setting = Assert.Single(SettingsManager.FileWatcherSettings.FileWatcherSettingList);
            Assert.Equal("/srv/eingang", setting.SourceUncPath);
            Assert.Equal("a@example.com", setting.ReceiverMailAddresses);
            Assert.True(setting.IncludeSubdirectories);
        }
    }
}
