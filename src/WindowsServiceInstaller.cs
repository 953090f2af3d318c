/*
 * Registers the service with Windows when the assembly is run through the .NET installer tools,
 * which find this class through the RunInstaller attribute. The constructor configures one
 * installer for the service entry and one for the process account. It adds both to Installers,
 * which the installation runs.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace FileWatcher
{
    /// <summary>
    /// der Windows-Service-Installer.
    /// </summary>
    [RunInstaller(true)]
    public class WindowsServiceInstaller : System.Configuration.Install.Installer
    {
        /// <summary>
        /// der Serviceinstaller.
        /// </summary>
        private ServiceInstaller serviceInstaller;
        /// <summary>
        /// der Prozessinstaller.
        /// </summary>
        private ServiceProcessInstaller processInstaller;
        /// <summary>
        /// die Komponenten.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowsServiceInstaller"/> class.
        /// </summary>
        public WindowsServiceInstaller()
        {
            this.InitializeComponent();

            this.serviceInstaller = new ServiceInstaller();
            this.processInstaller = new ServiceProcessInstaller();
            
            // Here you can set properties on serviceInstaller
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            // The registered name and display name come from ServiceConfiguration, and the service
            // is set to start automatically with Windows.
            this.serviceInstaller.ServiceName = ServiceConfiguration.ServiceName;
            this.serviceInstaller.DisplayName = ServiceConfiguration.DisplayName;

            // Here you can set properties on processInstaller
            this.processInstaller.Account = ServiceAccount.LocalSystem;
            this.processInstaller.Username = "LocalSystemUsername";
            this.processInstaller.Password = "LocalSystemPassword";
            // Both installers must be in Installers for the installation to create the service
            // entry together with its account.
            Installers.Add(this.serviceInstaller);
            Installers.Add(this.processInstaller);
        }

        /// <summary>
        /// Gibt die verwendeten Ressourcen frei.
        /// </summary>
        /// <param name="disposing">true, wenn verwaltete Ressourcen freigegeben werden sollen.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the component container only when disposing explicitly, then lets the base
            // installer clean up.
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
        }
    }
}
