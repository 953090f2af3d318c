/*
 * Sends the new-file notice by SMTP. The constructor copies the mail-server settings from
 * SettingsManager into fields and decrypts the stored password. It then builds one SmtpClient and
 * sender address that every later send reuses. The public SendMessage splits the recipient list,
 * builds one HTML message per recipient from the file's details, and reports success or the first
 * error as a tuple instead of throwing. Dispose releases the client, after which every send
 * returns a failure result.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Security.Principal;
using System.Text;

namespace FileWatcher
{
    /// <summary>
    /// Smtp Mail Message.
    /// </summary>
    public class SmtpMailMessage : IDisposable
    {
        /// <summary>
        /// smtp Client.
        /// </summary>
        private SmtpClient smtpClient;

        /// <summary>
        /// smtp Host.
        /// </summary>
        private string smtpHost = string.Empty;

        /// <summary>
        /// Absendemailadresse.
        /// </summary>
        private MailAddress fromAddress;

        /// <summary>
        /// Sendermailadresse.
        /// </summary>
        private string senderMailAddress = string.Empty;

        /// <summary>
        /// Sendermailanzeigename.
        /// </summary>
        private string senderMailAddressDisplayName = string.Empty;

        /// <summary>
        /// Sendermailpassword.
        /// </summary>
        private string senderPassword = string.Empty;

        /// <summary>
        /// smtp Host Port.
        /// </summary>
        private int smtpHostPort;

        /// <summary>
        /// smtp verschlüsselt.
        /// </summary>
        private bool smtpHostEnableSsl = false;

        /// <summary>
        /// Kodierung des Nachrichtentextes.
        /// </summary>
        private Encoding encodingMessage = Encoding.UTF8;

        /// <summary>
        /// Ist der Text ist HTML.
        /// </summary>
        private bool isBodyHtml = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmtpMailMessage"/> class.
        /// </summary>
        public SmtpMailMessage()
        {
            // Settings are read once here, so changes saved later do not reach an existing
            // instance. SettingsManager.Load must already have run.
            smtpHost = SettingsManager.FileWatcherSettings.SmtpHostName;
            smtpHostPort = SettingsManager.FileWatcherSettings.SmtpHostPort;
            smtpHostEnableSsl = SettingsManager.FileWatcherSettings.SmtpEnableSsl;

            senderMailAddress = SettingsManager.FileWatcherSettings.SenderMailAddress;
            senderMailAddressDisplayName = SettingsManager.FileWatcherSettings.SenderMailAddressDisplayName;
            senderPassword = CryptographyManager.DecryptString(SettingsManager.FileWatcherSettings.SenderMailPassword);

            // Any exception from client creation propagates out of the constructor, so a caller
            // either gets a ready client or no instance.
            CreateSmtpClient();
        }

        /// <summary>
        /// Erstellt den SmtpClient.
        /// </summary>
        private void CreateSmtpClient()
        {
            try
            {
                smtpClient = new SmtpClient();
                // A port of 0 leaves SmtpClient at its default port.
                if (smtpHostPort != 0)
                {
                    smtpClient.Port = smtpHostPort;
                }

                smtpClient.Host = smtpHost;
                smtpClient.EnableSsl = smtpHostEnableSsl;
                // Timeout is in milliseconds, so a send that takes longer than 10 seconds fails.
                smtpClient.Timeout = 10000;
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                // International delivery format allows non-ASCII characters in the mail addresses
                // when the server supports it.
                smtpClient.DeliveryFormat = SmtpDeliveryFormat.International;
                // The server receives the sender address and the decrypted password.
                System.Net.NetworkCredential basicCredential = new System.Net.NetworkCredential(senderMailAddress, senderPassword);
                smtpClient.Credentials = basicCredential;

                // MailAddress throws for a malformed sender address; the catch below traces it and
                // rethrows.
                fromAddress = new MailAddress(senderMailAddress, senderMailAddressDisplayName);

            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("CreateSmtpClient: {0}", ex.ToString()));
                throw ex;
            }
        }

        /// <summary>
        /// Freigabe durch Garbagecollection.
        /// </summary>
        ~SmtpMailMessage()
        {
            // The finalizer reuses Dispose, which can run again because it nulls the client after
            // the first call.
            Dispose();
        }

        /// <summary>
        /// Sendet die Nachricht.
        /// </summary>
        /// <param name="message">mail nachricht.</param>
        private void SendMessage(MailMessage message)
        {
            try
            {
                // Sends synchronously. With no client nothing is sent and no error is raised. Send
                // errors go back to the public SendMessage, whose catch turns them into a result.
                smtpClient?.Send(message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sendet die Nachricht.
        /// </summary>
        /// <param name="fileInfo">file information.</param>
        /// <param name="receiverMailAddresses">mail addresse (to).</param>
        public (bool, string) SendMessage(FileInfo fileInfo, string receiverMailAddresses)
        {
            // Returns a (success, message) pair. The message is empty on success and otherwise
            // holds the reason or the full exception text.
            if(string.IsNullOrEmpty(receiverMailAddresses))
            {
                return (false, "ReceiverMailAddresses ist leer!");
            }

            if (smtpClient == null)
            {
                return (false, "SmtpClient ist null!");
            }

            try
            {
                string[] sendList = receiverMailAddresses.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach(string send in sendList)               
                {
                    using (MailMessage message = new MailMessage(fromAddress, new MailAddress(send))
                    {
                        SubjectEncoding = encodingMessage,
                        BodyEncoding = encodingMessage,
                        IsBodyHtml = isBodyHtml,
                        Subject = "Eine neue Datei wurde erstellt: " + fileInfo.Name,
                        Body = CreateMessageBodyHtml(fileInfo)
                    })
                    {
                        // The loop stops at the first failing recipient: those before it already got
                        // their mail, those after it get none, and the result is false.
                        SendMessage(message);
                    }
                }

                // Reached only after every recipient was sent to. A list that is empty after
                // splitting, such as ";;", also ends here with true.
                return (true, string.Empty);
            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("SendMessage: {0}", ex.ToString()));
                return (false, ex.ToString());
            }
        }

        /// <summary>
        /// Erstellt die HTML Nachricht.
        /// </summary>
        /// <param name="fileInfo">die Information zur Datei.</param>
        /// <returns>html teil als String.</returns>
        private static string CreateMessageBodyHtml(FileInfo fileInfo)
        {
            string text = string.Empty;
            try
            {
                // Builds a small HTML page with an inline style sheet and a one-row table of
                // folder, file name, creation time and size.
                StringBuilder builder = new StringBuilder(1000);
                builder.AppendLine("<html>");
                builder.AppendLine("<head>");
                builder.AppendLine("<style>");
                builder.AppendLine("table {");
                builder.AppendLine("    font-family: arial, sans-serif;");
                builder.AppendLine("    border-collapse: collapse;");
                builder.AppendLine("    width: 100%;");
                builder.AppendLine("}");
                builder.AppendLine("td, th {");
                builder.AppendLine("    border: 1px solid #dddddd;");
                builder.AppendLine("    text-align: left;");
                builder.AppendLine("    padding: 8px;");
                builder.AppendLine("}");
                builder.AppendLine("tr:nth-child(even) {");
                builder.AppendLine("    background-color: #dddddd;");
                builder.AppendLine("}");
                builder.AppendLine("</style>");
                builder.AppendLine("</head>");
                builder.AppendLine("<body>");
                builder.AppendLine("<h2>Eine neue Datei wurde erstellt</h2>");
                builder.AppendLine("<table>");
                builder.AppendLine("<tr>");
                builder.AppendLine("<th>Verzeichnis</th>");
                builder.AppendLine("<th>Dateiname</th>");
                builder.AppendLine("<th>Erstellt am</th>");
                builder.AppendLine("<th>Größe</th>");
                builder.AppendLine("</tr>");
                builder.AppendLine("<tr>");
                builder.AppendLine("<td>" + fileInfo.DirectoryName + "</td>");
                builder.AppendLine("<td>" + fileInfo.Name + "</td>");
                // The creation time uses the current culture's date format.
                builder.AppendLine(string.Format("<td>{0}</td>", fileInfo.CreationTime));
                // The size is the raw byte count from FileInfo.Length, which throws if the file no
                // longer exists. That exception reaches SendMessage and becomes a failure result.
                builder.AppendLine(string.Format("<td>{0}</td>", fileInfo.Length));
                builder.AppendLine("</tr>");
                builder.AppendLine("</table>");
                builder.AppendLine("</body>");
                builder.AppendLine("</html>");
                text = builder.ToString();

            }
            catch(Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("CreateMessageBodyHtml: " + ex.ToString());
                throw ex;
            }
            return text;
        }

        /// <summary>
        /// Beseitigt das Objekt.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The client is nulled after disposal, so later sends return the null-client
                // failure and a second Dispose skips this block.
                if (smtpClient != null)
                {
                    smtpClient.Dispose();
                    smtpClient = null;
                }

                System.GC.Collect();
            }
            catch(Exception ex)
            {
                // Errors during disposal are only written to the console.
                Console.WriteLine(ex);
            }
        }
    }
}
