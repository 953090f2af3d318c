/*
 * Serializable root of the configuration. It holds the SMTP host, port and SSL defaults, the
 * sender account used for the mails, and the list of directory settings, each of which is watched
 * separately.
 */
using System.Collections.Generic;

namespace FileWatcher
{
    [System.Serializable()]
    public class FileWatcherSettings
    {
        public string SmtpHostName { get; set; } = "";
        public int SmtpHostPort { get; set; } = 587;
        public bool SmtpEnableSsl { get; set; } = true;

        public string SenderMailAddress { get; set; } = "";
        public string SenderMailAddressDisplayName { get; set; } = "noreply - EDV Dradalio GmbH - FileWatcher";
        public string SenderMailPassword { get; set; } = "";

        public List<FileWatcherSetting> FileWatcherSettingList { get; set; } = new List<FileWatcherSetting>();
    }
}
