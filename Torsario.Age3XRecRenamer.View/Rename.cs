/*
 * Shows a dialog that renames recorded game files by a pattern built from a prefix, separators, a
 * suffix, an ordered list of fields that can be switched on or off, and options to include the
 * civilization and delete the old file. The application settings object is the shared state. Each
 * edit handler first writes its value into the settings and then calls UpdateNameFields, which
 * reads only the settings and asks the controller for a preview name. The paths come from the
 * open-file dialog. Load fills the controls from the settings and repairs a malformed field list,
 * and closing saves the settings only if every text box passes validation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torsario.Age3XRecRenamer.View
{
    public class Rename : Form
    {
        /// <summary>
        /// Placeholder shown in both the source and preview boxes when more than one file is
        /// selected, since no single preview name applies. It is not empty, so it also keeps the
        /// Rename button enabled.
        /// </summary>
        private const string _multipleFiles = "[Multiple files]";
        /// <summary>
        /// Expected number of entries in the field list. Saved label or value lists of any other
        /// length are replaced with the defaults on load.
        /// </summary>
        private const int fieldsCount = 3;

        private IContainer components;
        private Label fileNameLabel;
        private TextBox fileNameTextBox;
        private Label prefixLabel;
        private TextBox prefixTextBox;
        private Label fieldSeparatorLabel;
        private TextBox fieldSeparatorTextBox;
        private Label playerSeparatorLabel;
        private TextBox playerSeparatorTextBox;
        private Label teamSeparatorLabel;
        private TextBox teamSeparatorTextBox;
        private Label suffixLabel;
        private TextBox suffixTextBox;
        private CheckedListBox fieldsListBox;
        private Button moveUpButton;
        private Button moveDownButton;
        private CheckBox includeCivCheckBox;
        private Button openFileButton;
        private Button renameButton;
        private Button closeButton;
        private ErrorProvider invalidCharacterErrorProvider;
        private OpenFileDialog openRecordedGameDialog;
        private TextBox newNameTextBox;
        private Label newNameLabel;
        private CheckBox deleteOldFileCheckBox;

        /// <summary>
        /// Path passed in by the caller. Load replaces it with an empty string if the file does not
        /// exist.
        /// </summary>
        private string _fileName;

        /// <summary>
        /// Builds preview names, checks text for invalid file name characters and performs the
        /// actual renames.
        /// </summary>
        private Torsario.Age3XRecRenamer.Controller.Rename _controller =
            new Torsario.Age3XRecRenamer.Controller.Rename();

        public Rename(string fileName)
        {
            _fileName = fileName;
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // The container holds the error provider, so disposing it releases that component
                // with the form.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls and wires every event handler. Enter triggers Rename
        /// and Escape triggers Close. Close has CausesValidation off, so it works even while a text
        /// box holds invalid characters.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.fileNameLabel = new Label();
            this.fileNameTextBox = new TextBox();
            this.prefixLabel = new Label();
            this.prefixTextBox = new TextBox();
            this.fieldSeparatorLabel = new Label();
            this.fieldSeparatorTextBox = new TextBox();
            this.playerSeparatorLabel = new Label();
            this.playerSeparatorTextBox = new TextBox();
            this.teamSeparatorLabel = new Label();
            this.teamSeparatorTextBox = new TextBox();
            this.suffixLabel = new Label();
            this.suffixTextBox = new TextBox();
            this.fieldsListBox = new CheckedListBox();
            this.moveUpButton = new Button();
            this.moveDownButton = new Button();
            this.includeCivCheckBox = new CheckBox();
            this.openFileButton = new Button();
            this.renameButton = new Button();
            this.closeButton = new Button();
            this.invalidCharacterErrorProvider = new ErrorProvider(this.components);
            this.openRecordedGameDialog = new OpenFileDialog();
            this.newNameLabel = new Label();
            this.newNameTextBox = new TextBox();
            this.deleteOldFileCheckBox = new CheckBox();
            ((ISupportInitialize)(this.invalidCharacterErrorProvider)).BeginInit();
            this.SuspendLayout();
            //
            // fileNameLabel
            //
            this.fileNameLabel.AutoSize = true;
            this.fileNameLabel.Location = new Point(18, 15);
            this.fileNameLabel.Name = "fileNameLabel";
            this.fileNameLabel.Size = new Size(54, 13);
            this.fileNameLabel.TabIndex = 0;
            this.fileNameLabel.Text = "File Name";
            //
            // fileNameTextBox
            //
            this.fileNameTextBox.Location = new Point(103, 12);
            this.fileNameTextBox.Name = "fileNameTextBox";
            this.fileNameTextBox.ReadOnly = true;
            this.fileNameTextBox.Size = new Size(211, 20);
            this.fileNameTextBox.TabIndex = 1;
            //
            // prefixLabel
            //
            this.prefixLabel.AutoSize = true;
            this.prefixLabel.Location = new Point(12, 41);
            this.prefixLabel.Name = "prefixLabel";
            this.prefixLabel.Size = new Size(33, 13);
            this.prefixLabel.TabIndex = 3;
            this.prefixLabel.Text = "Prefix";
            //
            // prefixTextBox
            //
            this.prefixTextBox.Location = new Point(103, 38);
            this.prefixTextBox.Name = "prefixTextBox";
            this.prefixTextBox.Size = new Size(40, 20);
            this.prefixTextBox.TabIndex = 4;
            this.prefixTextBox.TextChanged += new EventHandler(this.prefixTextBox_TextChanged);
            this.prefixTextBox.Validating += new CancelEventHandler(this.prefixTextBox_Validating);
            //
            // fieldSeparatorLabel
            //
            this.fieldSeparatorLabel.AutoSize = true;
            this.fieldSeparatorLabel.Location = new Point(12, 66);
            this.fieldSeparatorLabel.Name = "fieldSeparatorLabel";
            this.fieldSeparatorLabel.Size = new Size(78, 13);
            this.fieldSeparatorLabel.TabIndex = 5;
            this.fieldSeparatorLabel.Text = "Field Separator";
            //
            // fieldSeparatorTextBox
            //
            this.fieldSeparatorTextBox.Location = new Point(103, 63);
            this.fieldSeparatorTextBox.Name = "fieldSeparatorTextBox";
            this.fieldSeparatorTextBox.Size = new Size(40, 20);
            this.fieldSeparatorTextBox.TabIndex = 6;
            this.fieldSeparatorTextBox.TextChanged += new EventHandler(this.fieldSeparatorTextBox_TextChanged);
            this.fieldSeparatorTextBox.Validating += new CancelEventHandler(this.fieldSeparatorTextBox_Validating);
            //
            // playerSeparatorLabel
            //
            this.playerSeparatorLabel.AutoSize = true;
            this.playerSeparatorLabel.Location = new Point(12, 92);
            this.playerSeparatorLabel.Name = "playerSeparatorLabel";
            this.playerSeparatorLabel.Size = new Size(85, 13);
            this.playerSeparatorLabel.TabIndex = 7;
            this.playerSeparatorLabel.Text = "Player Separator";
            //
            // playerSeparatorTextBox
            //
            this.playerSeparatorTextBox.Location = new Point(103, 89);
            this.playerSeparatorTextBox.Name = "playerSeparatorTextBox";
            this.playerSeparatorTextBox.Size = new Size(40, 20);
            this.playerSeparatorTextBox.TabIndex = 8;
            this.playerSeparatorTextBox.TextChanged += new EventHandler(this.playerSeparatorTextBox_TextChanged);
            this.playerSeparatorTextBox.Validating += new CancelEventHandler(this.playerSeparatorTextBox_Validating);
            //
            // teamSeparatorLabel
            //
            this.teamSeparatorLabel.AutoSize = true;
            this.teamSeparatorLabel.Location = new Point(12, 118);
            this.teamSeparatorLabel.Name = "teamSeparatorLabel";
            this.teamSeparatorLabel.Size = new Size(83, 13);
            this.teamSeparatorLabel.TabIndex = 9;
            this.teamSeparatorLabel.Text = "Team Separator";
            //
            // teamSeparatorTextBox
            //
            this.teamSeparatorTextBox.Location = new Point(103, 115);
            this.teamSeparatorTextBox.Name = "teamSeparatorTextBox";
            this.teamSeparatorTextBox.Size = new Size(40, 20);
            this.teamSeparatorTextBox.TabIndex = 10;
            this.teamSeparatorTextBox.TextChanged += new EventHandler(this.teamSeparatorTextBox_TextChanged);
            this.teamSeparatorTextBox.Validating += new CancelEventHandler(this.teamSeparatorTextBox_Validating);
            //
            // suffixLabel
            //
            this.suffixLabel.AutoSize = true;
            this.suffixLabel.Location = new Point(12, 144);
            this.suffixLabel.Name = "suffixLabel";
            this.suffixLabel.Size = new Size(33, 13);
            this.suffixLabel.TabIndex = 11;
            this.suffixLabel.Text = "Suffix";
            //
            // suffixTextBox
            //
            this.suffixTextBox.Location = new Point(103, 141);
            this.suffixTextBox.Name = "suffixTextBox";
            this.suffixTextBox.Size = new Size(40, 20);
            this.suffixTextBox.TabIndex = 12;
            this.suffixTextBox.TextChanged += new EventHandler(this.suffixTextBox_TextChanged);
            this.suffixTextBox.Validating += new CancelEventHandler(this.suffixTextBox_Validating);
            //
            // fieldsListBox
            //
            this.fieldsListBox.FormattingEnabled = true;
            this.fieldsListBox.Location = new Point(149, 38);
            this.fieldsListBox.Name = "fieldsListBox";
            this.fieldsListBox.Size = new Size(120, 49);
            this.fieldsListBox.TabIndex = 13;
            this.fieldsListBox.SelectedIndexChanged += new EventHandler(this.fieldsListBox_SelectedIndexChanged);
            this.fieldsListBox.ItemCheck += new ItemCheckEventHandler(this.fieldsListBox_ItemCheck);
            //
            // moveUpButton
            //
            this.moveUpButton.Location = new Point(275, 38);
            this.moveUpButton.Name = "moveUpButton";
            this.moveUpButton.Size = new Size(75, 23);
            this.moveUpButton.TabIndex = 14;
            this.moveUpButton.Text = "Move &Up";
            this.moveUpButton.UseVisualStyleBackColor = true;
            this.moveUpButton.Click += new EventHandler(this.moveUpButton_Click);
            //
            // moveDownButton
            //
            this.moveDownButton.Location = new Point(275, 66);
            this.moveDownButton.Name = "moveDownButton";
            this.moveDownButton.Size = new Size(75, 23);
            this.moveDownButton.TabIndex = 15;
            this.moveDownButton.Text = "Move &Down";
            this.moveDownButton.UseVisualStyleBackColor = true;
            this.moveDownButton.Click += new EventHandler(this.moveDownButton_Click);
            //
            // includeCivCheckBox
            //
            this.includeCivCheckBox.AutoSize = true;
            this.includeCivCheckBox.Location = new Point(149, 93);
            this.includeCivCheckBox.Name = "includeCivCheckBox";
            this.includeCivCheckBox.Size = new Size(113, 17);
            this.includeCivCheckBox.TabIndex = 16;
            this.includeCivCheckBox.Text = "Include Ci&vilization";
            this.includeCivCheckBox.UseVisualStyleBackColor = true;
            this.includeCivCheckBox.CheckedChanged += new EventHandler(this.includeCivCheckBox_CheckedChanged);
            //
            // openFileButton
            //
            this.openFileButton.Location = new Point(320, 10);
            this.openFileButton.Name = "openFileButton";
            this.openFileButton.Size = new Size(30, 23);
            this.openFileButton.TabIndex = 2;
            this.openFileButton.Text = "&...";
            this.openFileButton.UseVisualStyleBackColor = true;
            this.openFileButton.Click += new EventHandler(this.openFileButton_Click);
            //
            // renameButton
            //
            this.renameButton.Location = new Point(122, 194);
            this.renameButton.Name = "renameButton";
            this.renameButton.Size = new Size(75, 23);
            this.renameButton.TabIndex = 20;
            this.renameButton.Text = "&Rename";
            this.renameButton.UseVisualStyleBackColor = true;
            this.renameButton.Click += new EventHandler(this.renameButton_Click);
            //
            // closeButton
            //
            this.closeButton.CausesValidation = false;
            this.closeButton.DialogResult = DialogResult.Cancel;
            this.closeButton.Location = new Point(203, 194);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new Size(75, 23);
            this.closeButton.TabIndex = 21;
            this.closeButton.Text = "&Close";
            this.closeButton.UseVisualStyleBackColor = true;
            //
            // invalidCharacterErrorProvider
            //
            this.invalidCharacterErrorProvider.ContainerControl = this;
            //
            // openRecordedGameDialog
            //
            this.openRecordedGameDialog.DefaultExt = "age3Yrec";
            this.openRecordedGameDialog.Filter = "The Asian Dynasties Recorded Game Files|*.age3Yrec|" +
                "The WarChiefs Recorded Game Files|*.age3Xrec|" +
                "Age of Empires III Recorded Game Files|*.age3rec|All files|*.*";
            this.openRecordedGameDialog.Multiselect = true;
            //
            // newNameLabel
            //
            this.newNameLabel.AutoSize = true;
            this.newNameLabel.Location = new Point(12, 171);
            this.newNameLabel.Name = "newNameLabel";
            this.newNameLabel.Size = new Size(60, 13);
            this.newNameLabel.TabIndex = 18;
            this.newNameLabel.Text = "New Name";
            //
            // newNameTextBox
            //
            this.newNameTextBox.Location = new Point(103, 168);
            this.newNameTextBox.Name = "newNameTextBox";
            this.newNameTextBox.ReadOnly = true;
            this.newNameTextBox.Size = new Size(247, 20);
            this.newNameTextBox.TabIndex = 19;
            //
            // deleteOldFileCheckBox
            //
            this.deleteOldFileCheckBox.AutoSize = true;
            this.deleteOldFileCheckBox.Location = new Point(149, 116);
            this.deleteOldFileCheckBox.Name = "deleteOldFileCheckBox";
            this.deleteOldFileCheckBox.Size = new Size(95, 17);
            this.deleteOldFileCheckBox.TabIndex = 17;
            this.deleteOldFileCheckBox.Text = "&Delete Old File";
            this.deleteOldFileCheckBox.UseVisualStyleBackColor = true;
            this.deleteOldFileCheckBox.CheckedChanged += new EventHandler(this.deleteOldFileCheckBox_CheckedChanged);
            //
            // Rename
            //
            this.AcceptButton = this.renameButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.closeButton;
            this.ClientSize = new Size(362, 229);
            this.Controls.Add(this.deleteOldFileCheckBox);
            this.Controls.Add(this.newNameTextBox);
            this.Controls.Add(this.newNameLabel);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.renameButton);
            this.Controls.Add(this.includeCivCheckBox);
            this.Controls.Add(this.moveDownButton);
            this.Controls.Add(this.moveUpButton);
            this.Controls.Add(this.fieldsListBox);
            this.Controls.Add(this.suffixTextBox);
            this.Controls.Add(this.suffixLabel);
            this.Controls.Add(this.teamSeparatorTextBox);
            this.Controls.Add(this.teamSeparatorLabel);
            this.Controls.Add(this.playerSeparatorTextBox);
            this.Controls.Add(this.playerSeparatorLabel);
            this.Controls.Add(this.fieldSeparatorTextBox);
            this.Controls.Add(this.fieldSeparatorLabel);
            this.Controls.Add(this.prefixTextBox);
            this.Controls.Add(this.prefixLabel);
            this.Controls.Add(this.openFileButton);
            this.Controls.Add(this.fileNameTextBox);
            this.Controls.Add(this.fileNameLabel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Rename";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Rename";
            this.Load += new EventHandler(this.Rename_Load);
            this.FormClosing += new FormClosingEventHandler(this.Rename_FormClosing);
            ((ISupportInitialize)(this.invalidCharacterErrorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        // OnLoad
        private void Rename_Load(object sender, EventArgs e)
        {
            // Disable parameter move buttons.
            moveDownButton.Enabled = false;
            // Nothing is selected in the field list yet, so neither move has a valid target.
            moveUpButton.Enabled = false;

            // Load settings.
            Properties.Settings settings = Properties.Settings.Default;
            // Each assignment fires its TextChanged or CheckedChanged handler, which writes the
            // same value back and refreshes the preview. The dialog has no file yet at this point,
            // so the preview only clears.
            prefixTextBox.Text = settings.Prefix;
            fieldSeparatorTextBox.Text = settings.FieldSeparator;
            playerSeparatorTextBox.Text = settings.PlayerSeparator;
            teamSeparatorTextBox.Text = settings.TeamSeparator;
            suffixTextBox.Text = settings.Suffix;
            includeCivCheckBox.Checked = settings.IncludeCiv;
            deleteOldFileCheckBox.Checked = settings.DeleteOldFile;

            fieldsListBox.Items.Clear();
            // If either saved list does not have exactly three entries, both lists are reset
            // together. This keeps labels and values index-aligned for the loop below and for
            // UpdateSettings.
            int size = settings.ListBoxLabels.Count;
            if ((size != fieldsCount) || (settings.ListBoxValues.Count != fieldsCount))
            {
                // Settings needs to be reset to default.
                size = fieldsCount;
                settings.ListBoxLabels.Clear();
                settings.ListBoxValues.Clear();
                settings.ListBoxLabels.AddRange(new string[]{ "Teams", "Map", "Mode", });
                settings.ListBoxValues.AddRange(new bool[]{ true, true, true, });
            }

            for (int i = 0; i < size; ++i)
            {
                // Forcing every entry to bool also lets the later ToArray(typeof(bool)) casts
                // succeed.
                object value = settings.ListBoxValues[i];
                if (!(value is bool))
                {
                    /* HACK: The saving of this value fails because
                        settings.ListBoxValues[i] can be a function (not sure
                        to why). */
                    value = true;
                    settings.ListBoxValues[i] = true;
                }
                fieldsListBox.Items.Add(settings.ListBoxLabels[i], (bool)value);
            }

            // Validate file name.
            if (_fileName != "")
            {
                // A missing file is treated the same as no file: the name is cleared and Rename
                // stays disabled until the user picks one.
                if (!(File.Exists(_fileName)))
                {
                    _fileName = "";
                }
            }
            if (_fileName == "")
            {
                renameButton.Enabled = false;
            }
            else
            {
                // Seeding the dialog with the path lets UpdateNameFields read it back as the
                // selected file, the same way as after a pick.
                openRecordedGameDialog.FileName = _fileName;
                UpdateNameFields();
            }
        }

        // OnClose
        private void Rename_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Validate fields.
            if (this.Validate() == true)
            {
                // Settings are saved only when validation succeeds. If any text box is invalid,
                // the form still closes but the edits are not saved.
                UpdateSettings();

                // Save settings.
                Properties.Settings settings = Properties.Settings.Default;
                settings.Save();
            }
        }

        /// <summary>
        /// Copies every control value into the settings. The loop rewrites labels and values by
        /// list position, which records the current order after a move.
        /// </summary>
        private void UpdateSettings()
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.Prefix = prefixTextBox.Text;
            settings.FieldSeparator = fieldSeparatorTextBox.Text;
            settings.PlayerSeparator = playerSeparatorTextBox.Text;
            settings.TeamSeparator = teamSeparatorTextBox.Text;
            settings.Suffix = suffixTextBox.Text;
            settings.IncludeCiv = includeCivCheckBox.Checked;
            settings.DeleteOldFile = deleteOldFileCheckBox.Checked;
            for (int i = 0; i < fieldsListBox.Items.Count; ++i)
            {
                settings.ListBoxLabels[i] = fieldsListBox.GetItemText(
                    fieldsListBox.Items[i]);
                settings.ListBoxValues[i] = fieldsListBox.GetItemChecked(i);
            }
        }

        private void UpdateNameFields()
        {
            // With several files selected no single preview is possible, so both boxes show the
            // placeholder instead of a built name.
            if (openRecordedGameDialog.FileNames.Length > 1)
            {
                /* More than one file selected - cannot display valid new
                    multiple file names. */
                fileNameTextBox.Text = _multipleFiles;
                newNameTextBox.Text = _multipleFiles;
            }
            else
            {
                fileNameTextBox.Text = openRecordedGameDialog.FileName;
                if (fileNameTextBox.Text != "")
                {
                    // Build new file name.
                    Properties.Settings settings = Properties.Settings.Default;
                    // The labels and values are passed as parallel arrays in list order. For
                    // example, with the order Map, Teams, Mode and Teams unchecked, the controller
                    // receives labels {Map, Teams, Mode} and values {true, false, true}.
                    string[] labels = new string[settings.ListBoxLabels.Count];
                    settings.ListBoxLabels.CopyTo(labels, 0);
                    newNameTextBox.Text = _controller.BuildNewFileName(
                        fileNameTextBox.Text,
                        settings.Prefix,
                        settings.FieldSeparator,
                        settings.PlayerSeparator,
                        settings.TeamSeparator,
                        settings.Suffix,
                        settings.IncludeCiv,
                        labels,
                        (bool[])settings.ListBoxValues.ToArray(typeof(bool))
                        );
                }
                else
                {
                    // Clear new file name.
                    newNameTextBox.Text = "";
                }
            }
            // Rename is enabled whenever a source is shown, including the multiple-file
            // placeholder.
            if (fileNameTextBox.Text != "")
            {
                renameButton.Enabled = true;
            }
            else
            {
                renameButton.Enabled = false;
            }
        }

        private bool ValidateFileNameChar(Control ctrl)
        {
            bool ret;
            // An empty error string removes the indicator. Otherwise the message lists the
            // controller's invalid characters, joined into one string.
            if (_controller.ValidateFileNameChar(ctrl.Text) == true)
            {
                // Clear any old error.
                invalidCharacterErrorProvider.SetError(ctrl, "");
                ret = true;
            }
            else
            {
                // Assign error indicator.
                invalidCharacterErrorProvider.SetError(
                    ctrl,
                    "A file name cannot contain any of the following " +
                    "characters: " + new String(
                        Torsario.Age3XRecRenamer.Controller.Rename.invalidChars));
                ret = false;
            }
            return ret;
        }

        // Validate
        private void prefixTextBox_Validating(object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps focus in the box until its text contains no invalid file name
            // characters. The same rule applies to the four handlers below.
            if (ValidateFileNameChar(prefixTextBox) == false)
            {
                e.Cancel = true;
            }
        }

        private void fieldSeparatorTextBox_Validating(object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            if (ValidateFileNameChar(fieldSeparatorTextBox) == false)
            {
                e.Cancel = true;
            }
        }

        private void playerSeparatorTextBox_Validating(object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            if (ValidateFileNameChar(playerSeparatorTextBox) == false)
            {
                e.Cancel = true;
            }
        }

        private void teamSeparatorTextBox_Validating(object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            if (ValidateFileNameChar(teamSeparatorTextBox) == false)
            {
                e.Cancel = true;
            }
        }

        private void suffixTextBox_Validating(object sender,
            System.ComponentModel.CancelEventArgs e)
        {
            if (ValidateFileNameChar(suffixTextBox) == false)
            {
                e.Cancel = true;
            }
        }

        // OpenFile
        private void openFileButton_Click(object sender, EventArgs e)
        {
            if (openRecordedGameDialog.ShowDialog(this) == DialogResult.OK)
            {
                // Update name fields.
                UpdateNameFields();
            }
        }

        // Move fields
        private void fieldsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Validate movement buttons.
            moveUpButton.Enabled = true;
            moveDownButton.Enabled = true;

            // The first item cannot move up and the last cannot move down. With three items, index
            // 0 disables Up and index 2 disables Down.
            if (fieldsListBox.SelectedIndex == 0)
            {
                moveUpButton.Enabled = false;
            }
            if (fieldsListBox.SelectedIndex == fieldsListBox.Items.Count - 1)
            {
                moveDownButton.Enabled = false;
            }
        }

        private void moveUpButton_Click(object sender, EventArgs e)
        {
            // Move.
            Object selectedItem = fieldsListBox.SelectedItem;
            // The check state is captured before removal because removing and re-inserting the
            // item loses it. For example, moving Map from index 1 puts it at 0 and pushes Teams to
            // 1, keeping Map's check.
            int selectedIndex = fieldsListBox.SelectedIndex;
            System.Windows.Forms.CheckState checkState =
                fieldsListBox.GetItemCheckState(selectedIndex);
            fieldsListBox.Items.RemoveAt(selectedIndex);
            fieldsListBox.Items.Insert(selectedIndex - 1, selectedItem);
            fieldsListBox.SelectedIndex = selectedIndex - 1;
            fieldsListBox.SetItemCheckState(selectedIndex - 1, checkState);

            // Update name fields.
            UpdateSettings();
            UpdateNameFields();
        }

        private void moveDownButton_Click(object sender, EventArgs e)
        {
            // Move.
            Object selectedItem = fieldsListBox.SelectedItem;
            int selectedIndex = fieldsListBox.SelectedIndex;
            System.Windows.Forms.CheckState checkState =
                fieldsListBox.GetItemCheckState(selectedIndex);
            fieldsListBox.Items.RemoveAt(selectedIndex);
            fieldsListBox.Items.Insert(selectedIndex + 1, selectedItem);
            fieldsListBox.SelectedIndex = selectedIndex + 1;
            fieldsListBox.SetItemCheckState(selectedIndex + 1, checkState);

            // Update name fields.
            UpdateSettings();
            UpdateNameFields();
        }

        // Check box state update.
        private void fieldsListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            // ItemCheck fires before the list updates its own state, so the new state is taken
            // from e.NewValue rather than from the list.
            settings.ListBoxValues[e.Index] = (e.NewValue ==
                System.Windows.Forms.CheckState.Checked);
            UpdateNameFields();
        }

        // Text fields update.
        private void prefixTextBox_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            // The setting must be written before UpdateNameFields, because the preview is built
            // from the settings, not from the text box. The same order holds in the handlers
            // below.
            settings.Prefix = prefixTextBox.Text;
            UpdateNameFields();
        }

        private void fieldSeparatorTextBox_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.FieldSeparator = fieldSeparatorTextBox.Text;
            UpdateNameFields();
        }

        private void playerSeparatorTextBox_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.PlayerSeparator = playerSeparatorTextBox.Text;
            UpdateNameFields();
        }

        private void teamSeparatorTextBox_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.TeamSeparator = teamSeparatorTextBox.Text;
            UpdateNameFields();
        }

        private void suffixTextBox_TextChanged(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.Suffix = suffixTextBox.Text;
            UpdateNameFields();
        }

        // Civ check box.
        private void includeCivCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            settings.IncludeCiv = includeCivCheckBox.Checked;
            UpdateNameFields();
        }

        // Rename
        private void renameButton_Click(object sender, EventArgs e)
        {
            // Validate file name.
            if (newNameTextBox.Text != "")
            {
                // The previous cursor is kept so the finally block restores it whether the rename
                // succeeds or throws.
                Cursor currentCursor = this.Cursor;
                this.Cursor = Cursors.WaitCursor;
                try
                {
                    // Rename file.
                    Properties.Settings settings = Properties.Settings.Default;
                    string[] labels = new string[settings.ListBoxLabels.Count];
                    settings.ListBoxLabels.CopyTo(labels, 0);
                    // Every path from the dialog is passed, so a multiple selection renames all of
                    // the chosen files in one call. Any exception is reported in a message box
                    // rather than passed on.
                    _controller.RenameRecordedGames(
                        openRecordedGameDialog.FileNames,
                        settings.Prefix,
                        settings.FieldSeparator,
                        settings.PlayerSeparator,
                        settings.TeamSeparator,
                        settings.Suffix,
                        settings.IncludeCiv,
                        settings.DeleteOldFile,
                        labels,
                        (bool[])settings.ListBoxValues.ToArray(typeof(bool)));
                    MessageBox.Show(this, "Finished renaming files",
                        "Information", MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, "Error renaming file:\n" +
                        ex.Message, "Error", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                finally
                {
                    this.Cursor = currentCursor;
                }
            }
        }

        // Delete old file check box.
        private void deleteOldFileCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Properties.Settings settings = Properties.Settings.Default;
            // The option does not change the name, but the preview is refreshed the same way as
            // the other settings.
            settings.DeleteOldFile = deleteOldFileCheckBox.Checked;
            UpdateNameFields();
        }
    }
}
