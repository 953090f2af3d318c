/*
 * Builds the service installer and checks the service name, automatic start and the LocalSystem
 * account. Single throws if either installer kind is missing or present twice.
 */
using System.Linq;
using System.ServiceProcess;

using Xunit;

namespace FileWatcher.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallerRegistersAutomaticLocalSystemService()
        {
            var installer = new WindowsServiceInstaller();

            var service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal("EDVDradalioFileWatcher", service.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
        }
    }
}
