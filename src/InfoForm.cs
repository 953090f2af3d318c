/*
 * The configuration window that "FileWatcher.exe config" opens. It shows the logo and the licence
 * information and edits what the service reads: the licence key in license.txt and the settings in
 * FileWatcher.exe.json. The password is shown decrypted and stored encrypted, as SmtpMailMessage
 * decrypts it. Save writes both files; the check runs Program.IsWellConfigured, whose message
 * boxes tell the user what is still missing.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace FileWatcher
{
    /// <summary>
    /// Konfigurationsfenster.
    /// </summary>
    public class InfoForm : Form
    {
        /// <summary>
        /// Each control field is null until InitializeComponent creates it through AddRow. The
        /// constructor then fills the controls from the licence file and
        /// SettingsManager.FileWatcherSettings, and ButtonSave_Click reads them back into both.
        /// </summary>
        private PictureBox pictureBoxLogo;
        private TextBox textBoxLicenseKey;
        private Label labelLicenseInformation;
        private TextBox textBoxSmtpHostName;
        /// <summary>
        /// The control's Minimum stays at its default of 0 and InitializeComponent sets Maximum to
        /// 65535, so every port the form can hold fits the int cast made on save.
        /// </summary>
        private NumericUpDown numericUpDownSmtpHostPort;
        private CheckBox checkBoxSmtpEnableSsl;
        private TextBox textBoxSenderMailAddress;
        private TextBox textBoxSenderMailAddressDisplayName;
        private TextBox textBoxSenderMailPassword;
        /// <summary>
        /// Items are FileWatcherSetting objects, not strings, and DisplayMember shows their
        /// SourceUncPath. ButtonSave_Click casts every item back to FileWatcherSetting, so only
        /// that type may be added.
        /// </summary>
        private ListBox listBoxFileWatcherSettings;
        private TextBox textBoxSourceUncPath;
        private TextBox textBoxReceiverMailAddresses;
        private CheckBox checkBoxIncludeSubdirectories;

        /// <summary>
        /// Initializes a new instance of the <see cref="InfoForm"/> class.
        /// </summary>
        public InfoForm()
        {
            // This call has to come first, because every line below it writes to a control field
            // that is null until then.
            this.InitializeComponent();

            // ShowLicenseInformation reads the key from this text box, not from the file, so the
            // box must be filled before that call.
            this.textBoxLicenseKey.Text = Licensing.LoadLicenseKeyFromFile();
            this.ShowLicenseInformation();

            var settings = SettingsManager.FileWatcherSettings;
            this.textBoxSmtpHostName.Text = settings.SmtpHostName;
            // Assigning a Value outside 0..65535 throws ArgumentOutOfRangeException, so a stored
            // port outside that range stops the form from being built.
            this.numericUpDownSmtpHostPort.Value = settings.SmtpHostPort;
            this.checkBoxSmtpEnableSsl.Checked = settings.SmtpEnableSsl;
            this.textBoxSenderMailAddress.Text = settings.SenderMailAddress;
            this.textBoxSenderMailAddressDisplayName.Text = settings.SenderMailAddressDisplayName;
            this.textBoxSenderMailPassword.Text = CryptographyManager.DecryptString(settings.SenderMailPassword);
            // The list starts in the stored order, so index 0 here is entry 0 of
            // FileWatcherSettingList, and saving keeps that order.
            this.listBoxFileWatcherSettings.Items.AddRange(settings.FileWatcherSettingList.ToArray());
        }

        /// <summary>
        /// Zeigt die Lizenzinformationen des eingegebenen Keys.
        /// </summary>
        private void ShowLicenseInformation()
        {
            // The key is taken as typed, so after an unsaved edit the label describes a key that
            // is not yet in license.txt.
            string key = this.textBoxLicenseKey.Text;
            // Expiry is tested first, so an expired key shows the expiry message even when the
            // later checks would also fail.
            if (Licensing.IsLicenseKeyExpired(key))
            {
                this.labelLicenseInformation.Text = Properties.Resources.EnsureProductRuntime_EvaluationExpired_Message;
            }
            else if (!Licensing.IsLicenseKeyValid(key) || !Licensing.GetLicenseInformation(key))
            {
                // The || short-circuits, so GetLicenseInformation runs only for a key that
                // IsLicenseKeyValid accepts. The InfoForm test expects the text "Die Lizenz ist
                // nicht gültig." here for a key that is not accepted.
                this.labelLicenseInformation.Text = Properties.Resources.LicenseInvalidMessage;
            }
            else
            {
                // A null ExpirationDateTime shows "keins", and the third placeholder stays empty
                // unless notForResaleKey is set. With 5 licences and no date, for example, the
                // label reads "Ablaufdatum: keins, Anzahl Lizenzen: 5". The date format follows
                // the current culture.
                this.labelLicenseInformation.Text = string.Format("Ablaufdatum: {0}, Anzahl Lizenzen: {1}{2}",
                    Licensing.ExpirationDateTime?.ToShortDateString() ?? "keins",
                    Licensing.LicenseCount,
                    Licensing.notForResaleKey ? ", nicht für den Wiederverkauf: " + Licensing.notForResaleCompanyName : string.Empty);
            }
        }

        /// <summary>
        /// Zeigt den gewählten Ordner in den Eingabefeldern.
        /// </summary>
        private void ListBoxFileWatcherSettings_SelectedIndexChanged(object sender, EventArgs e)
        {
            // When nothing is selected, as after a removal, SelectedItem is null and the pattern
            // fails, so the fields keep their last text.
            if (this.listBoxFileWatcherSettings.SelectedItem is FileWatcherSetting setting)
            {
                this.textBoxSourceUncPath.Text = setting.SourceUncPath;
                this.textBoxReceiverMailAddresses.Text = setting.ReceiverMailAddresses;
                this.checkBoxIncludeSubdirectories.Checked = setting.IncludeSubdirectories;
            }
        }

        /// <summary>
        /// Übernimmt die Eingabefelder in einen Ordner.
        /// </summary>
        /// <param name="setting">der Ordner.</param>
        /// <returns>der Ordner.</returns>
        private FileWatcherSetting ApplyFolderFields(FileWatcherSetting setting)
        {
            // All three fields are copied as typed, empty text included. Add and Change share this
            // one mapping, so a new folder field only has to be added here and in
            // SelectedIndexChanged.
            setting.SourceUncPath = this.textBoxSourceUncPath.Text;
            setting.ReceiverMailAddresses = this.textBoxReceiverMailAddresses.Text;
            setting.IncludeSubdirectories = this.checkBoxIncludeSubdirectories.Checked;
            return setting;
        }

        /// <summary>
        /// Fügt einen Ordner aus den Eingabefeldern hinzu.
        /// </summary>
        private void ButtonAdd_Click(object sender, EventArgs e)
        {
            // Items.Add returns the new index, so with two folders the new one gets index 2.
            // Selecting it raises SelectedIndexChanged, which writes the same values back into the
            // fields.
            this.listBoxFileWatcherSettings.SelectedIndex = this.listBoxFileWatcherSettings.Items.Add(this.ApplyFolderFields(new FileWatcherSetting()));
        }

        /// <summary>
        /// Ändert den gewählten Ordner.
        /// </summary>
        private void ButtonChange_Click(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and then the button does nothing.
            int index = this.listBoxFileWatcherSettings.SelectedIndex;
            if (index >= 0)
            {
                // Setting the item again refreshes the shown path.
                this.listBoxFileWatcherSettings.Items[index] = this.ApplyFolderFields((FileWatcherSetting)this.listBoxFileWatcherSettings.Items[index]);
            }
        }

        /// <summary>
        /// Entfernt den gewählten Ordner.
        /// </summary>
        private void ButtonRemove_Click(object sender, EventArgs e)
        {
            if (this.listBoxFileWatcherSettings.SelectedIndex >= 0)
            {
                // The index is read again at the moment of removal. The selection is then cleared,
                // and the folder fields keep the removed entry's text.
                this.listBoxFileWatcherSettings.Items.RemoveAt(this.listBoxFileWatcherSettings.SelectedIndex);
            }
        }

        /// <summary>
        /// Speichert Lizenz Key und Einstellungen.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The key is written before the settings. If this write throws, the settings below
                // are neither changed nor saved, and the catch reports the error.
                Licensing.WriteLicenseKeyToFile(this.textBoxLicenseKey.Text);

                // The assignments go into the shared settings object before Save. If Save throws,
                // memory already holds the new values even though the file does not.
                var settings = SettingsManager.FileWatcherSettings;
                settings.SmtpHostName = this.textBoxSmtpHostName.Text;
                // The NumericUpDown value is a decimal, and the cast to int cannot overflow
                // because Maximum is 65535.
                settings.SmtpHostPort = (int)this.numericUpDownSmtpHostPort.Value;
                settings.SmtpEnableSsl = this.checkBoxSmtpEnableSsl.Checked;
                settings.SenderMailAddress = this.textBoxSenderMailAddress.Text;
                settings.SenderMailAddressDisplayName = this.textBoxSenderMailAddressDisplayName.Text;
                // An empty password stays empty, so the check still reports it as missing.
                settings.SenderMailPassword = string.IsNullOrEmpty(this.textBoxSenderMailPassword.Text) ? string.Empty : CryptographyManager.EncryptString(this.textBoxSenderMailPassword.Text);
                // Cast<FileWatcherSetting> throws InvalidCastException for any other item type.
                // The new list replaces the stored one in the order shown.
                settings.FileWatcherSettingList = this.listBoxFileWatcherSettings.Items.Cast<FileWatcherSetting>().ToList();
                SettingsManager.Save();
            }
            catch (Exception ex)
            {
                // The message keeps the exception text after a line break. The form stays open, so
                // the user can correct the input and save again.
                _ = MessageBox.Show("Die Einstellungen konnten nicht gespeichert werden.\r\n" + ex.Message, "Fehler",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            // This runs after success and after failure alike, so the label follows the typed key
            // either way.
            this.ShowLicenseInformation();
        }

        /// <summary>
        /// Prüft die gespeicherte Konfiguration.
        /// </summary>
        private void ButtonCheck_Click(object sender, EventArgs e)
        {
            // A false result shows nothing more here; only success gets its own box.
            if (Program.IsWellConfigured())
            {
                _ = MessageBox.Show("Die Konfiguration ist in Ordnung.", "Info",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Fügt ein Steuerelement mit Beschriftung in die Zeile ein.
        /// </summary>
        /// <param name="control">das Steuerelement.</param>
        /// <param name="name">der Name.</param>
        /// <param name="label">die Beschriftung.</param>
        /// <param name="row">die Zeile.</param>
        /// <returns>das Steuerelement.</returns>
        private T AddRow<T>(T control, string name, string label, int row) where T : Control
        {
            // Each row is 28 pixels high and starts at 100, below the logo, which ends at 92. The
            // list box in row 8 starts at 324 and, at height 100, reaches 424. Rows 9 to 11 (352,
            // 380, 408) would overlap it, so the next row used is 12 at 436. Row 14 sits at 492,
            // above the buttons at 520.
            int top = 100 + (row * 28);
            // The label sits 3 pixels lower to line up with the control's text, and its 150-pixel
            // width ends at 162, before the control at 170. Check boxes pass an empty label text.
            this.Controls.Add(new Label { Text = label, Left = 12, Top = top + 3, Width = 150 });
            // The control names are what Controls.Find in the tests looks up, so renaming a
            // control breaks those lookups.
            control.Name = name;
            control.Left = 170;
            control.Top = top;
            control.Width = 400;
            this.Controls.Add(control);
            return control;
        }

        /// <summary>
        /// Fügt eine Schaltfläche ein.
        /// </summary>
        /// <param name="name">der Name.</param>
        /// <param name="text">die Beschriftung.</param>
        /// <param name="left">der linke Rand.</param>
        /// <param name="top">der obere Rand.</param>
        /// <param name="click">der Click-Handler.</param>
        private void AddButton(string name, string text, int left, int top, EventHandler click)
        {
            // The buttons are 130 wide and placed 135 apart, at 170, 305 and 440, so the last one
            // ends at 570, inside the 584-pixel client width.
            var button = new Button { Name = name, Text = text, Left = left, Top = top, Width = 130 };
            button.Click += click;
            this.Controls.Add(button);
        }

        /// <summary>
        /// Initialisiert die Komponenten.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.pictureBoxLogo = new PictureBox { Name = "pictureBoxLogo", Left = 12, Top = 12, Size = new System.Drawing.Size(240, 80), Image = Properties.Resources.edv_dradalio_logo };
            this.Controls.Add(this.pictureBoxLogo);
            this.textBoxLicenseKey = this.AddRow(new TextBox(), "textBoxLicenseKey", "Lizenz Key:", 0);
            this.labelLicenseInformation = this.AddRow(new Label(), "labelLicenseInformation", "Lizenz:", 1);
            this.textBoxSmtpHostName = this.AddRow(new TextBox(), "textBoxSmtpHostName", "SMTP Server:", 2);
            this.numericUpDownSmtpHostPort = this.AddRow(new NumericUpDown { Maximum = 65535 }, "numericUpDownSmtpHostPort", "SMTP Port:", 3);
            this.checkBoxSmtpEnableSsl = this.AddRow(new CheckBox { Text = "SSL verwenden" }, "checkBoxSmtpEnableSsl", string.Empty, 4);
            this.textBoxSenderMailAddress = this.AddRow(new TextBox(), "textBoxSenderMailAddress", "Absender E-Mail:", 5);
            this.textBoxSenderMailAddressDisplayName = this.AddRow(new TextBox(), "textBoxSenderMailAddressDisplayName", "Anzeigename:", 6);
            this.textBoxSenderMailPassword = this.AddRow(new TextBox { UseSystemPasswordChar = true }, "textBoxSenderMailPassword", "Kennwort:", 7);
            this.listBoxFileWatcherSettings = this.AddRow(new ListBox { DisplayMember = "SourceUncPath", Height = 100 }, "listBoxFileWatcherSettings", "Überwachte Ordner:", 8);
            this.listBoxFileWatcherSettings.SelectedIndexChanged += this.ListBoxFileWatcherSettings_SelectedIndexChanged;
            this.textBoxSourceUncPath = this.AddRow(new TextBox(), "textBoxSourceUncPath", "Ordner:", 12);
            this.textBoxReceiverMailAddresses = this.AddRow(new TextBox(), "textBoxReceiverMailAddresses", "Empfänger:", 13);
            this.checkBoxIncludeSubdirectories = this.AddRow(new CheckBox { Text = "Unterordner einschließen" }, "checkBoxIncludeSubdirectories", string.Empty, 14);
            this.AddButton("buttonAdd", "Hinzufügen", 170, 520, this.ButtonAdd_Click);
            this.AddButton("buttonChange", "Ändern", 305, 520, this.ButtonChange_Click);
            this.AddButton("buttonRemove", "Entfernen", 440, 520, this.ButtonRemove_Click);
            this.AddButton("buttonSave", "Speichern", 305, 570, this.ButtonSave_Click);
            this.AddButton("buttonCheck", "Prüfen", 440, 570, this.ButtonCheck_Click);
            this.ClientSize = new System.Drawing.Size(584, 610);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Text = "FileWatcher Konfiguration";
            this.ResumeLayout(false);
        }
    }
}
