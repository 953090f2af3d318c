/*
 * Checks licensing two ways. Through the service check, with complete mail settings, configuration
 * still fails with no licence file and with a key that is not accepted. Called directly, a written
 * key reads back unchanged, and a blank key is neither valid nor expired and yields no
 * information.
 */
using System.IO;

using Xunit;

namespace FileWatcher.Tests
{
    public class LicensingTests
    {
        private static string LicenseFile => Path.Combine(Licensing.LicenseSourcePath, "license.txt");

        [Fact]
        public void ServiceCheckRefusesMissingAndRefusedKeyDespiteMailSettings()
        {
            MailTests.SaveAndLoadMailSettings(2525);

            // File.Delete does not throw when the file is absent, so this works on a fresh run
            // too.
            File.Delete(LicenseFile);
            Assert.False(WindowsService.IsWellConfigured());

            Licensing.WriteLicenseKeyToFile("ABCDE-12345-FGHIJ");
            Assert.False(WindowsService.IsWellConfigured());
        }

        [Fact]
        public void WrittenKeyReadsBackAndBlankKeyIsNeitherValidNorExpired()
        {
            Licensing.WriteLicenseKeyToFile("ABCDE-12345");
            Assert.Equal("ABCDE-12345", Licensing.LoadLicenseKeyFromFile());

            Assert.False(Licensing.IsLicenseKeyValid(" "));
            Assert.False(Licensing.IsLicenseKeyExpired(" "));
            Assert.False(Licensing.GetLicenseInformation(" "));
        }
    }
}
