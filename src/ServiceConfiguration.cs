namespace FileWatcher
{
    /// <summary>
    /// Konfigurationsklasse.
    /// </summary>
    public class ServiceConfiguration
    {
        /// <summary>
        /// der Servicename
        /// </summary>
        public const string ServiceName = "EDVDradalioFileWatcher";

        /// <summary>
        /// display name.
        /// </summary>
        public const string DisplayName = "EDV Dradalio GmbH FileWatcher Windows Service";
    }
}
