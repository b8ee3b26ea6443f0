///This is the form for amending the settings for you database

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.IO;
using System.Windows.Forms;

namespace SettingsCreator
{
    public partial class frmCreator : Form
    {
        private IContainer components = null;

        /// <summary>
        /// The setting being edited, or null when none is open. When it comes from a tree node it
        /// is that node's Tag object itself, so Save changes the object the tree and SaveXMLFile
        /// read.
        /// </summary>
        SettingData.Settings CurrentSetting = null;
        /// <summary>
        /// Top-level node of the entry being edited. It is null for a setting made by New that has
        /// not been saved yet, and after the tree is reloaded. Save uses it to choose between
        /// refreshing a node and adding one.
        /// </summary>
        TreeNode SelectedNode = null;
        /// <summary>
        /// Set by HasChanged and cleared by OpenSetting and by a successful Save. OpenSetting reads
        /// it to decide whether to offer a save before switching.
        /// </summary>
        bool requiresSave = false;
        /// <summary>
        /// True while OpenSetting fills the fields, so HasChanged ignores the change events that
        /// the filling fires.
        /// </summary>
        bool isOpening = false;

        /// <summary>
        /// AssignChangedHandler must run after InitializeComponent, because the controls do not
        /// exist before it. OpenSetting(null) then starts the form with an empty, disabled editor
        /// and Save and Remove turned off. requiresSave is still false at that point, so no prompt
        /// appears.
        /// </summary>
        public frmCreator()
        {
            InitializeComponent();
            AssignChangedHandler();
            OpenSetting(null);
        }
        
        #region Variables
        /// <summary>
        /// Folder of the running executable. The recovery file is kept here.
        /// </summary>
        private static string DefaultLocation
        {
            get
            {
                return Path.GetDirectoryName(Application.ExecutablePath);
            } 
        }

        /// <summary>
        /// Fixed file name, so the next run's frmCreator_Load can find the file that an unclosed
        /// session left behind.
        /// </summary>
        private static string TempXMLFile
        {
            get
            {
                return DefaultLocation + @"\_currentopen.xml";
            }
        }
        
        #endregion
        #region Set up
        /// <summary>
        /// Only one radio of each pair is hooked. Switching within a pair changes both radios'
        /// Checked, so one handler still sees every switch.
        /// </summary>
        void AssignChangedHandler()
        {
            tbExcelFile.TextChanged += new EventHandler(HasChanged);
            tbSvrName.TextChanged += new EventHandler(HasChanged);
            tbDbName.TextChanged += new EventHandler(HasChanged);
            rbAuthWindows.CheckedChanged += new EventHandler(HasChanged);
            cbTruncate.CheckedChanged += new EventHandler(HasChanged);
            tbUsername.TextChanged += new EventHandler(HasChanged);
            tbPassword.TextChanged += new EventHandler(HasChanged);
            tbSheetNumber.TextChanged += new EventHandler(HasChanged);
            tbTableName.TextChanged += new EventHandler(HasChanged);
            tbTimeout.TextChanged += new EventHandler(HasChanged);
            rbRows.CheckedChanged += new EventHandler(HasChanged);
            tbRowStart.TextChanged += new EventHandler(HasChanged);
            tbRowEnd.TextChanged += new EventHandler(HasChanged);
        }

        /// <summary>
        /// Resets the text boxes to the same defaults the designer gives them: row start 2, end Max
        /// and timeout 30. Radios and the truncate box are left alone, and OpenSetting sets them
        /// afterwards for a non-null setting.
        /// </summary>
        void Clear()
        {
            tbSvrName.Text = string.Empty;
            tbExcelFile.Text = string.Empty;
            tbDbName.Text = string.Empty;
            tbUsername.Text = string.Empty;
            tbPassword.Text = string.Empty;
            tbRowStart.Text = "2";
            tbRowEnd.Text = RowEndMax;
            tbTimeout.Text = "30";
            tbTableName.Text = string.Empty;
        }

        void OpenSetting(SettingData.Settings Setting)
        {
            if (requiresSave)
            {
                // Answering No drops the edits. The stored Settings object is not touched, because
                // only a successful Save writes to it. Answering Yes when validation fails returns
                // here, and CurrentSetting stays as it was.
                if (MessageBox.Show("Do you want to save changes to current setting?", "Save changes", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    if (!Save())
                        return;
            }
            // Saved or declined, the changes are settled once another setting opens.
            requiresSave = false;
            
            // While this flag is set, HasChanged ignores the text and radio changes that loading
            // fires, so opening a setting does not mark it as needing a save.
            isOpening = true;
            
            // Set before Clear so that with a null setting the form holds no current entry and the
            // early return leaves the panel disabled.
            CurrentSetting = Setting;

            // Runs while isOpening is true, so these resets do not mark anything as changed.
            Clear();

            // Save and Remove are enabled only while a setting is open.
            btnSave.Enabled = !(Setting == null);
            btnRemove.Enabled = !(Setting == null);
            
            pnlSettings.Enabled = !(Setting == null);
            // A null setting leaves the fields cleared and the panel disabled. isOpening is not
            // reset on this path, so later edits do not set requiresSave until a non-null setting
            // is opened.
            if (Setting == null)
                return;

            // Server, database and table come from the connection string's D_Info part.
            tbExcelFile.Text = Setting.ExcelFile;
            tbSvrName.Text = Setting.ConnectionString.D_Info.SVRName;
            tbDbName.Text = Setting.ConnectionString.D_Info.DBName;
            
            // Windows-authenticated settings can carry a null user name or password; an empty
            // string keeps the text boxes from receiving null.
            tbUsername.Text = Setting.ConnectionString.UserName == null ? "" : Setting.ConnectionString.UserName;
            tbPassword.Text = Setting.ConnectionString.Password == null ? "" : Setting.ConnectionString.Password;


            // Only one of these is set; the other radio in the same panel is cleared by the group
            // behaviour, which also fires SQLAuthentication_CheckedChanged to enable or disable
            // the login panel.
            if (Setting.ConnectionString.TrustedConnection)
                rbAuthWindows.Checked = true;
            else
                rbAuthSQL.Checked = true;

            // Setting a row radio fires RowHeader_CheckedChanged, which overwrites tbRowStart. The
            // row start is written after this for that reason.
            if (Setting.SheetInfo.HasHeader)
                rbHeader.Checked = true;
            else
                rbRows.Checked = true;

            cbTruncate.Checked = Setting.TruncateTable;
            // Always a number here, so DataCorrect accepts the timeout unless the user edits it.
            tbTimeout.Text = Setting.ConnectionString.Timeout.ToString();
            
            // -1 means no sheet chosen yet, as created by btnNew_Click, so the box is left empty
            // and DataCorrect will ask for it.
            tbSheetNumber.Text = Setting.SheetInfo.SheetNumber == -1 ? string.Empty : Setting.SheetInfo.SheetNumber.ToString();
            tbTableName.Text = Setting.ConnectionString.D_Info.TBLName;

            // -1 is shown as the keyword, which DataCorrect and Save both map back to -1. For
            // example, StartRow -1 shows "Min" and EndRow 25 shows "25".
            tbRowStart.Text = Setting.SheetInfo.StartRow == -1 ? "Min" : Setting.SheetInfo.StartRow.ToString();
            // RowEndMax rather than a literal, so the text matches the keyword that DataCorrect
            // and Save compare against.
            tbRowEnd.Text = Setting.SheetInfo.EndRow == -1 ? RowEndMax : Setting.SheetInfo.EndRow.ToString();

            // From here on, user edits set requiresSave.
            isOpening = false;
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Compared case-insensitively, so "max", "MAX" and "Max" all mean no end row, stored as
        /// -1.
        /// </summary>
        string RowEndMax
        {
            get { return "Max"; }
        }
        /// <summary>
        /// Shown when switching to explicit rows. It is a literal "1", not the "Min" keyword, so it
        /// is stored as row 1, not -1.
        /// </summary>
        string RowStartMin
        {
            get { return "1"; }
        }
        /// <summary>
        /// Builds a fresh connection string from the current fields. A non-numeric timeout, which
        /// only New can pass here unchecked, gives the default of 30; Save validates it first
        /// through DataCorrect.
        /// </summary>
        ExcelToDB.ConnectionString ConnectionString()
        {
            // Fresh objects are built on every call, so a caller can change the result without
            // touching the connection string of any stored setting.
            ExcelToDB.SvrDbInfo dbinfo = new ExcelToDB.SvrDbInfo(tbSvrName.Text, tbDbName.Text, tbTableName.Text);
            int timeout;
            if (!int.TryParse(tbTimeout.Text, out timeout))
                timeout = 30;

            // With Windows authentication the overload without credentials is used, so text left
            // in the user and password boxes is dropped.
            if (rbAuthWindows.Checked)
                return new ExcelToDB.ConnectionString(dbinfo, timeout);
            else
                return new ExcelToDB.ConnectionString(dbinfo, timeout, tbUsername.Text, tbPassword.Text);
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Walks up to the top-level node. Only top-level nodes carry a Settings object in Tag;
        /// child nodes made by ToNode are display only.
        /// </summary>
        TreeNode GetParentNode(TreeNode selectedNode)
        {
            // Recursion depth equals the node's depth in the tree. The argument is dereferenced at
            // once, so callers must pass a node.
            if (selectedNode.Parent == null)
                return selectedNode;
            else
                return GetParentNode(selectedNode.Parent);
        }
        #endregion

        #region Private Event Handler
        /// <summary>
        /// Does not compare old and new values, so typing and then undoing still marks the setting
        /// as changed.
        /// </summary>
        void HasChanged(object sender, EventArgs e)
        {
            if (isOpening)
                return;
            
            requiresSave = true;
        }

        /// <summary>
        /// Fires for both radios on each switch. Header mode resets the start row to "2" so the
        /// header row is skipped; rows mode starts at "1".
        /// </summary>
        void RowHeader_CheckedChanged(object sender, EventArgs e)
        {
            // The row boxes can be edited only in explicit-row mode.
            pnlRowCount.Enabled = rbRows.Checked;
            tbRowStart.Text = rbRows.Checked ? RowStartMin : "2";
        }

        void SQLAuthentication_CheckedChanged(object sender, EventArgs e)
        {
            // Fires for both radios on a switch, and both calls read rbAuthSQL, so they agree.
            // With Windows authentication the login panel is disabled.
            pnlAuthSQL.Enabled = rbAuthSQL.Checked;
        }

        /// <summary>
        /// Collects every problem into one message instead of stopping at the first. Returns false
        /// after showing it. Each failing parse or value below 1 falls into its catch. For example,
        /// a sheet of "0" or "abc" gives the sheet message.
        /// </summary>
        bool DataCorrect()
        {
            StringBuilder sb = new StringBuilder();
            int currentvalue;
            // Fields are trimmed, so a value of only spaces counts as empty.
            if (tbExcelFile.Text.Trim() == string.Empty)
                sb.AppendLine("Excel File Location is Required");

            if (tbSvrName.Text.Trim() == string.Empty)
                sb.AppendLine("SQL Server Name is required");

            if (tbDbName.Text.Trim() == string.Empty)
                sb.AppendLine("Database Name is required");

            // Credentials are required only for SQL Server authentication.
            if (rbAuthSQL.Checked)
            {
                if (tbUsername.Text.Trim() == string.Empty)
                    sb.AppendLine("SQL Authentication selected. Please specify username");

                if (tbPassword.Text.Trim() == string.Empty)
                    sb.AppendLine("SQL Authentication selected. Please specify password");
            }

            // An empty sheet number fails here and again in the parse below, so the user sees two
            // messages for it.
            if (tbSheetNumber.Text.Trim() == string.Empty)
                sb.AppendLine("Excel Sheet Number is required");

            try
            {
                // int.Parse throws on non-numeric text and on values outside the int range, and
                // the catch below handles both. For example, "7" passes and "-3" is rejected.
                currentvalue = int.Parse(tbSheetNumber.Text);
                if (currentvalue < 1)
                    throw new IndexOutOfRangeException();
            }
            catch
            {
                sb.AppendLine("Excel Sheet Number is invalid (value must be between 1 and 65536)");
            }

            if (tbTableName.Text.Trim() == string.Empty)
                sb.AppendLine("Table Name is required");

            try
            {
                // The same check as the sheet number. For example, "0" and "30s" both fail, and
                // "30" passes.
                currentvalue = int.Parse(tbTimeout.Text);
                if (currentvalue < 1)
                    throw new IndexOutOfRangeException();
            }
            catch
            {
                sb.AppendLine("The Timeout value is invalid (value must be between 1 and 65536)");
            }

            // Row limits are checked only in explicit-row mode; in header mode their text is
            // ignored by Save.
            if (rbRows.Checked)
            {
                try
                {
                    // Starts at -1 so that the keyword branch, which skips the parse, counts as
                    // valid.
                    currentvalue = -1;
                    // "MIN" and the RowEndMax keyword map to -1, which is allowed even though it
                    // is below 1.
                    if (tbRowStart.Text.ToUpper() != "MIN")
                        currentvalue = int.Parse(tbRowStart.Text);

                    if (currentvalue < 1 && currentvalue != -1)
                        throw new IndexOutOfRangeException();
                }
                catch
                {
                    sb.AppendLine("The Row Start value is invalid (value must be between 1 and 65536)");
                }

                try
                {
                    currentvalue = -1;
                    // Both sides are upper-cased, so "max" and "MAX" match the keyword. Any other
                    // text must parse as 1 or more.
                    if (tbRowEnd.Text.ToUpper() != RowEndMax.ToUpper())
                        currentvalue = int.Parse(tbRowEnd.Text);

                    if (currentvalue < 1 && currentvalue != -1)
                        throw new IndexOutOfRangeException();
                }
                catch
                {
                    sb.AppendLine("The Row End value is invalid (value must be between 1 and 65536)");
                }
            }

            // Each problem was added with AppendLine, so the message box shows one problem per
            // line.
            if (sb.Length > 0)
            {
                MessageBox.Show(sb.ToString());
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Writes the form into CurrentSetting, refreshes the tree and writes the recovery file. It
        /// returns false without changing anything when validation fails, and OpenSetting then
        /// cancels the switch.
        /// </summary>
        private bool Save()
        {
            // Nothing is written unless every field passes, so CurrentSetting is never left half
            // updated.
            if (!DataCorrect())
                return false;

            // Replaces the whole connection string with a new one rather than editing the old one.
            CurrentSetting.ConnectionString = ConnectionString();
            CurrentSetting.ExcelFile = tbExcelFile.Text;

            // Header mode stores only the sheet number. The row range is kept only when rows are
            // specified, with keywords turned into -1.
            if (rbHeader.Checked)
                CurrentSetting.SheetInfo = new SettingData.ExcelSheetInfo(true, int.Parse(tbSheetNumber.Text));
            else
                CurrentSetting.SheetInfo = new SettingData.ExcelSheetInfo(tbRowStart.Text.ToUpper().Trim() == "MIN" ? -1 : int.Parse(tbRowStart.Text)
                    , tbRowEnd.Text.ToUpper().Trim() == RowEndMax.ToUpper() ? -1 : int.Parse(tbRowEnd.Text)
                    , int.Parse(tbSheetNumber.Text));

            CurrentSetting.TruncateTable = cbTruncate.Checked;

            // An existing node is refreshed in place. Selection events are held off meanwhile, so
            // removing a selected child node does not open the setting again mid-save.
            if (SelectedNode != null)
            {
                // Detached before the node's children are replaced, because a selected child being
                // removed would otherwise fire tvSettings_AfterSelect.
                tvSettings.AfterSelect -= tvSettings_AfterSelect;
                // Only a selection within this entry goes back to its node; a click on another
                // entry that asked for this save keeps that entry selected.
                bool selectedWithin = tvSettings.SelectedNode != null && GetParentNode(tvSettings.SelectedNode) == SelectedNode;
                // The built node is used only for its text and children. SelectedNode keeps its
                // own Tag.
                TreeNode updated = CurrentSetting.ToNode();
                SelectedNode.Text = updated.Text;
                SelectedNode.Nodes.Clear();
                foreach (TreeNode child in updated.Nodes)
                    SelectedNode.Nodes.Add((TreeNode)child.Clone());
                if (selectedWithin)
                    tvSettings.SelectedNode = SelectedNode;
                // Reattached so that later user selections open settings again.
                tvSettings.AfterSelect += tvSettings_AfterSelect;
            }
            else
            {
                // A setting with no node yet, made by New, is added to the tree as a new top-level
                // entry.
                SelectedNode = CurrentSetting.ToNode();
                // The new top-level node becomes SelectedNode, so later saves of this setting
                // refresh it instead of adding another.
                tvSettings.Nodes.Add(SelectedNode);
            }

            // The recovery file holds every top-level setting after each successful save, so an
            // unclean exit can be reloaded by frmCreator_Load.
            SaveXMLFile(TempXMLFile);

            // Cleared only after the tree and recovery file are updated, so a failed validation
            // keeps the setting marked as changed.
            requiresSave = false;
            return true;
        }
        #endregion

        #region Form events
        /// <summary>
        /// Seeds the new entry from the current file, connection and truncate values so repeated
        /// jobs against the same server need less typing. The table is blanked and the sheet set to
        /// -1, so both must be filled in before saving.
        /// </summary>
        private void btnNew_Click(object sender, EventArgs e)
        {
            // ConnectionString() builds new objects, so blanking the table below does not touch
            // the setting that is open now.
            SettingData.Settings newsetting = new SettingData.Settings(tbExcelFile.Text
                , cbTruncate.Checked
                , ConnectionString());

            newsetting.ConnectionString.D_Info.TBLName = string.Empty;
            // Header mode with sheet -1. OpenSetting shows the -1 as an empty sheet box.
            newsetting.SheetInfo = new SettingData.ExcelSheetInfo(true, -1);

            // Can offer to save the current setting. If that save fails, CurrentSetting stays the
            // old one and the new setting is dropped.
            OpenSetting(newsetting);

            // Cleared after OpenSetting so that the next Save adds a new node instead of treating
            // this as the selected entry. A cancelled open keeps the old entry and its node.
            if (CurrentSetting == newsetting)
                SelectedNode = null;
        }
        
        private void btnSave_Click(object sender, EventArgs e)
        {
            // The result is not needed: on failure DataCorrect has already shown its message, and
            // on success the tree is updated.
            Save();
        }

        private void tvSettings_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Any click inside a setting's subtree opens that setting's top-level node.
            TreeNode selNode = GetParentNode(tvSettings.SelectedNode);

            if (selNode != null)
                OpenSetting(selNode.Tag as SettingData.Settings);

            // A cancelled open keeps the setting being edited, and so its node.
            if (CurrentSetting == selNode.Tag)
                SelectedNode = selNode;
        }

        private void btnExcelFileLocation_Click(object sender, EventArgs e)
        {
            // Filter is "Excel Files|" followed by the pattern list from ExcelToDB.ExcelDB. Only
            // one file can be picked.
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "Excel Files|" + ExcelToDB.ExcelDB.SupportedFileTypes;
            fileDialog.Multiselect = false;
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                // Setting the text fires HasChanged, so a chosen file marks the setting as
                // changed.
                tbExcelFile.Text = fileDialog.FileName;
            }
            // Disposed on both OK and cancel.
            fileDialog.Dispose();
        }
        
        /// <summary>
        /// Replaces, not merges, the whole tree with the settings from all chosen files, in order.
        /// </summary>
        private void btnOpenFile_Click(object sender, EventArgs e)
        {
            // The confirmation is shown only when the tree has entries to lose.
            if (tvSettings.Nodes.Count > 0)
            {
                if (MessageBox.Show("Opening a file will remove current entries, are you sure you want to continue?", "Clear Contents", MessageBoxButtons.YesNo) == DialogResult.No)
                    return;
            }

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "XML Files|*.xml";
            fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            fileDialog.Multiselect = true;

            if (fileDialog.ShowDialog() != DialogResult.OK)
                return;

            // Several files may be chosen, and their settings are combined in the order of
            // FileNames.
            OpenXMLFiles(fileDialog.FileNames);
        }

        private void btnSaveFile_Click(object sender, EventArgs e)
        {
            // Refuses to write a file with no settings.
            if (tvSettings.Nodes.Count == 0)
            {
                MessageBox.Show("Please enter in details for the file to import");
                return;
            }

            SaveFileDialog fileDialog = new SaveFileDialog();
            fileDialog.AddExtension = true;
            fileDialog.Filter = "XML Files|*.Xml";
            fileDialog.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
            // Default name comes from the form caption, for example "Connection Editor.xml".
            fileDialog.FileName = this.Text + ".xml";

            if (fileDialog.ShowDialog() != DialogResult.OK)
                return;

            // Only saved entries reach the file, because SaveXMLFile reads the node Tags and not
            // the editor fields.
            SaveXMLFile(fileDialog.FileName);
        }

        /// <summary>
        /// Removing the last entry closes the editor panel. Otherwise the panel keeps showing the
        /// removed setting.
        /// </summary>
        private void btnRemove_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove the current entry?", "Remove Entry", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // SelectedNode is null for a setting from New that was never saved, so nothing is
                // removed from the tree then.
                if (SelectedNode != null)
                    SelectedNode.Remove();

                // Checks the count after removal. For example, removing one of three entries
                // leaves two, and the editor stays open.
                if (tvSettings.Nodes.Count == 0)
                {
                    OpenSetting(null);
                    // Reset after OpenSetting, so the next Save adds a node instead of refreshing
                    // the removed one.
                    SelectedNode = null;
                }
            }
        }
        #endregion

        /// <summary>
        /// The root holds a version-compatibility element followed by a Settings element. Nodes
        /// whose Tag is not a Settings are skipped.
        /// </summary>
        private void SaveXMLFile(string FileLocation)
        {
            // A new document is built on every call, so the file holds exactly the tree's current
            // top-level settings.
            System.Xml.XmlDocument xmldoc = new System.Xml.XmlDocument();
            System.Xml.XmlNode _mainRoot = xmldoc.CreateElement("ExcelToDB_Settings");

            // The version element is added before the Settings element, and the order matters to
            // the file layout.
            _mainRoot.AppendChild(SettingData.Settings.VersionCompatibility(xmldoc));

            System.Xml.XmlNode _settingsRoot = xmldoc.CreateElement("Settings");
            foreach (TreeNode node in tvSettings.Nodes)
            {
                SettingData.Settings val = node.Tag as SettingData.Settings;
                if (val == null)
                    continue;

                // Settings are written in tree order, which is the order OpenXMLFiles later adds
                // them back.
                _settingsRoot.AppendChild(val.ToXml(xmldoc));
            }
            _mainRoot.AppendChild(_settingsRoot);

            xmldoc.AppendChild(_mainRoot);
            // Creates the file, or overwrites it if it exists.
            xmldoc.Save(FileLocation);
        }

        private void OpenXMLFiles(string[] FileLocations)
        {
            // Clears the tree before reading anything, so the result holds only the settings from
            // FileLocations.
            tvSettings.Nodes.Clear();
            // The open setting's node went with the tree, so its next Save adds it anew.
            SelectedNode = null;

            foreach (string filename in FileLocations)
            {
                List<SettingData.Settings> settings = SettingData.Settings.SettingsFromXmlFile(filename);
                foreach (SettingData.Settings Val in settings)
                {
                    // Each setting becomes a top-level node, in file order and then in list order
                    // within each file.
                    TreeNode node = Val.ToNode();
                    tvSettings.Nodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Deleting the recovery file only on a confirmed close is what lets frmCreator_Load detect
        /// an unclean exit. Delete failures are ignored so closing never stops.
        /// </summary>
        private void frmCreator_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Declining cancels the close. Unsaved edits in the editor are not offered for saving
            // here.
            if (MessageBox.Show("Are you sure you want to close " + this.Text + "?", "Closing " + this.Text, MessageBoxButtons.YesNo) == DialogResult.No)
            {
                e.Cancel = true;
                return;
            }

            //Delete the emergency file
            try
            {
                // File.Delete does not throw when the file is absent, so a session that saved
                // nothing also closes quietly.
                File.Delete(TempXMLFile);
            }
            catch { }
        }

        /// <summary>
        /// The recovery file exists only if the last session saved a setting and did not close
        /// normally.
        /// </summary>
        private void frmCreator_Load(object sender, EventArgs e)
        {
            // Load runs after the constructor, so the editor is already empty and disabled when
            // the tree is refilled.
            if (!File.Exists(TempXMLFile))
                return;

            if (MessageBox.Show(this.Text + " was not shut down correctly. " + Environment.NewLine + "Do you want to reload the last work?", "Reload Last List", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // The recovery file stays on disk after reloading. It is replaced by the next
                // successful Save and deleted on a confirmed close.
                OpenXMLFiles(new string[] { TempXMLFile });
            }
        }

        #region Component Initialization
        /// <summary>
        /// Controls created and placed by InitializeComponent. Radio and button handlers are wired
        /// there, and AssignChangedHandler adds change tracking on top.
        /// </summary>
        private Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbDbName;
        private System.Windows.Forms.TextBox tbSheetNumber;
        private System.Windows.Forms.TextBox tbTableName;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox tbExcelFile;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.RadioButton rbAuthWindows;
        private System.Windows.Forms.RadioButton rbAuthSQL;
        private System.Windows.Forms.Panel pnlSQLServerDetails;
        private System.Windows.Forms.TreeView tvSettings;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Panel pnlSettings;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.Button btnExcelFileLocation;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox tbSvrName;
        private System.Windows.Forms.RadioButton rbRows;
        private System.Windows.Forms.RadioButton rbHeader;
        private System.Windows.Forms.CheckBox cbTruncate;
        private System.Windows.Forms.Button btnSaveFile;
        private System.Windows.Forms.Button btnOpenFile;
        private System.Windows.Forms.Panel pnlRowCount;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox tbRowEnd;
        private System.Windows.Forms.TextBox tbRowStart;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Panel pnlAuthSQL;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox tbUsername;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox tbTimeout;

        /// <summary>
        /// Disposes the components container only when disposing is true and the container exists,
        /// then lets the base class dispose the form and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Sets the starting state that Clear and OpenSetting rely on: Windows authentication and
        /// header mode checked, the login and row panels disabled, truncate checked, timeout "30",
        /// and rows "2" to "Max". Both radios of each pair get the same CheckedChanged handler.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCreator));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tbDbName = new System.Windows.Forms.TextBox();
            this.tbSheetNumber = new System.Windows.Forms.TextBox();
            this.tbTableName = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.tbExcelFile = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.rbAuthWindows = new System.Windows.Forms.RadioButton();
            this.rbAuthSQL = new System.Windows.Forms.RadioButton();
            this.pnlSQLServerDetails = new System.Windows.Forms.Panel();
            this.pnlAuthSQL = new System.Windows.Forms.Panel();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.tbUsername = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.tvSettings = new System.Windows.Forms.TreeView();
            this.btnNew = new System.Windows.Forms.Button();
            this.pnlSettings = new System.Windows.Forms.Panel();
            this.label10 = new System.Windows.Forms.Label();
            this.tbTimeout = new System.Windows.Forms.TextBox();
            this.pnlRowCount = new System.Windows.Forms.Panel();
            this.label9 = new System.Windows.Forms.Label();
            this.tbRowEnd = new System.Windows.Forms.TextBox();
            this.tbRowStart = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cbTruncate = new System.Windows.Forms.CheckBox();
            this.rbRows = new System.Windows.Forms.RadioButton();
            this.rbHeader = new System.Windows.Forms.RadioButton();
            this.label7 = new System.Windows.Forms.Label();
            this.tbSvrName = new System.Windows.Forms.TextBox();
            this.btnExcelFileLocation = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.btnSaveFile = new System.Windows.Forms.Button();
            this.btnOpenFile = new System.Windows.Forms.Button();
            this.pnlSQLServerDetails.SuspendLayout();
            this.pnlAuthSQL.SuspendLayout();
            this.pnlSettings.SuspendLayout();
            this.pnlRowCount.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(0, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(69, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Server Name";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(247, 26);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(84, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Database Name";
            // 
            // tbDbName
            // 
            this.tbDbName.Location = new System.Drawing.Point(250, 42);
            this.tbDbName.Name = "tbDbName";
            this.tbDbName.Size = new System.Drawing.Size(218, 20);
            this.tbDbName.TabIndex = 3;
            // 
            // tbSheetNumber
            // 
            this.tbSheetNumber.Location = new System.Drawing.Point(90, 125);
            this.tbSheetNumber.Name = "tbSheetNumber";
            this.tbSheetNumber.Size = new System.Drawing.Size(101, 20);
            this.tbSheetNumber.TabIndex = 5;
            // 
            // tbTableName
            // 
            this.tbTableName.Location = new System.Drawing.Point(268, 125);
            this.tbTableName.Name = "tbTableName";
            this.tbTableName.Size = new System.Drawing.Size(197, 20);
            this.tbTableName.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(197, 122);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Table Name";
            // 
            // tbExcelFile
            // 
            this.tbExcelFile.Location = new System.Drawing.Point(88, 3);
            this.tbExcelFile.Name = "tbExcelFile";
            this.tbExcelFile.Size = new System.Drawing.Size(347, 20);
            this.tbExcelFile.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(-1, 6);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(83, 13);
            this.label4.TabIndex = 6;
            this.label4.Text = "Excel File Name";
            // 
            // rbAuthWindows
            // 
            this.rbAuthWindows.AutoSize = true;
            this.rbAuthWindows.Checked = true;
            this.rbAuthWindows.Location = new System.Drawing.Point(6, 8);
            this.rbAuthWindows.Name = "rbAuthWindows";
            this.rbAuthWindows.Size = new System.Drawing.Size(140, 17);
            this.rbAuthWindows.TabIndex = 0;
            this.rbAuthWindows.TabStop = true;
            this.rbAuthWindows.Text = "Windows Authentication";
            this.rbAuthWindows.UseVisualStyleBackColor = true;
            this.rbAuthWindows.CheckedChanged += new System.EventHandler(this.SQLAuthentication_CheckedChanged);
            // 
            // rbAuthSQL
            // 
            this.rbAuthSQL.AutoSize = true;
            this.rbAuthSQL.Location = new System.Drawing.Point(6, 29);
            this.rbAuthSQL.Name = "rbAuthSQL";
            this.rbAuthSQL.Size = new System.Drawing.Size(151, 17);
            this.rbAuthSQL.TabIndex = 1;
            this.rbAuthSQL.Text = "SQL Server Authentication";
            this.rbAuthSQL.UseVisualStyleBackColor = true;
            this.rbAuthSQL.CheckedChanged += new System.EventHandler(this.SQLAuthentication_CheckedChanged);
            // 
            // pnlSQLServerDetails
            // 
            this.pnlSQLServerDetails.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pnlSQLServerDetails.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlSQLServerDetails.Controls.Add(this.pnlAuthSQL);
            this.pnlSQLServerDetails.Controls.Add(this.rbAuthWindows);
            this.pnlSQLServerDetails.Controls.Add(this.rbAuthSQL);
            this.pnlSQLServerDetails.Location = new System.Drawing.Point(4, 68);
            this.pnlSQLServerDetails.Name = "pnlSQLServerDetails";
            this.pnlSQLServerDetails.Size = new System.Drawing.Size(463, 51);
            this.pnlSQLServerDetails.TabIndex = 4;
            // 
            // pnlAuthSQL
            // 
            this.pnlAuthSQL.Controls.Add(this.tbPassword);
            this.pnlAuthSQL.Controls.Add(this.label6);
            this.pnlAuthSQL.Controls.Add(this.tbUsername);
            this.pnlAuthSQL.Controls.Add(this.label5);
            this.pnlAuthSQL.Enabled = false;
            this.pnlAuthSQL.Location = new System.Drawing.Point(163, 3);
            this.pnlAuthSQL.Name = "pnlAuthSQL";
            this.pnlAuthSQL.Size = new System.Drawing.Size(294, 46);
            this.pnlAuthSQL.TabIndex = 10;
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(152, 21);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(133, 20);
            this.tbPassword.TabIndex = 1;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(149, 5);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(53, 13);
            this.label6.TabIndex = 16;
            this.label6.Text = "Password";
            // 
            // tbUsername
            // 
            this.tbUsername.Location = new System.Drawing.Point(13, 21);
            this.tbUsername.Name = "tbUsername";
            this.tbUsername.Size = new System.Drawing.Size(133, 20);
            this.tbUsername.TabIndex = 0;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 5);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(55, 13);
            this.label5.TabIndex = 14;
            this.label5.Text = "Username";
            // 
            // tvSettings
            // 
            this.tvSettings.Location = new System.Drawing.Point(12, 231);
            this.tvSettings.Name = "tvSettings";
            this.tvSettings.Size = new System.Drawing.Size(473, 259);
            this.tvSettings.TabIndex = 6;
            this.tvSettings.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvSettings_AfterSelect);
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(12, 3);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(75, 23);
            this.btnNew.TabIndex = 0;
            this.btnNew.Text = "New";
            this.btnNew.UseVisualStyleBackColor = true;
            this.btnNew.Click += new System.EventHandler(this.btnNew_Click);
            // 
            // pnlSettings
            // 
            this.pnlSettings.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlSettings.Controls.Add(this.label10);
            this.pnlSettings.Controls.Add(this.tbTimeout);
            this.pnlSettings.Controls.Add(this.pnlRowCount);
            this.pnlSettings.Controls.Add(this.cbTruncate);
            this.pnlSettings.Controls.Add(this.rbRows);
            this.pnlSettings.Controls.Add(this.rbHeader);
            this.pnlSettings.Controls.Add(this.label7);
            this.pnlSettings.Controls.Add(this.tbSvrName);
            this.pnlSettings.Controls.Add(this.btnExcelFileLocation);
            this.pnlSettings.Controls.Add(this.label4);
            this.pnlSettings.Controls.Add(this.label1);
            this.pnlSettings.Controls.Add(this.label2);
            this.pnlSettings.Controls.Add(this.pnlSQLServerDetails);
            this.pnlSettings.Controls.Add(this.tbDbName);
            this.pnlSettings.Controls.Add(this.tbExcelFile);
            this.pnlSettings.Controls.Add(this.tbSheetNumber);
            this.pnlSettings.Controls.Add(this.label3);
            this.pnlSettings.Controls.Add(this.tbTableName);
            this.pnlSettings.Location = new System.Drawing.Point(12, 32);
            this.pnlSettings.Name = "pnlSettings";
            this.pnlSettings.Size = new System.Drawing.Size(473, 195);
            this.pnlSettings.TabIndex = 1;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(197, 147);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(45, 13);
            this.label10.TabIndex = 32;
            this.label10.Text = "Timeout";
            // 
            // tbTimeout
            // 
            this.tbTimeout.Location = new System.Drawing.Point(268, 147);
            this.tbTimeout.Name = "tbTimeout";
            this.tbTimeout.Size = new System.Drawing.Size(101, 20);
            this.tbTimeout.TabIndex = 7;
            this.tbTimeout.Text = "30";
            // 
            // pnlRowCount
            // 
            this.pnlRowCount.Controls.Add(this.label9);
            this.pnlRowCount.Controls.Add(this.tbRowEnd);
            this.pnlRowCount.Controls.Add(this.tbRowStart);
            this.pnlRowCount.Controls.Add(this.label8);
            this.pnlRowCount.Enabled = false;
            this.pnlRowCount.Location = new System.Drawing.Point(129, 165);
            this.pnlRowCount.Name = "pnlRowCount";
            this.pnlRowCount.Size = new System.Drawing.Size(337, 28);
            this.pnlRowCount.TabIndex = 11;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(166, 8);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(51, 13);
            this.label9.TabIndex = 32;
            this.label9.Text = "End Row";
            // 
            // tbRowEnd
            // 
            this.tbRowEnd.Location = new System.Drawing.Point(223, 5);
            this.tbRowEnd.Name = "tbRowEnd";
            this.tbRowEnd.Size = new System.Drawing.Size(101, 20);
            this.tbRowEnd.TabIndex = 1;
            this.tbRowEnd.Text = "Max";
            // 
            // tbRowStart
            // 
            this.tbRowStart.Location = new System.Drawing.Point(62, 5);
            this.tbRowStart.Name = "tbRowStart";
            this.tbRowStart.Size = new System.Drawing.Size(101, 20);
            this.tbRowStart.TabIndex = 0;
            this.tbRowStart.Text = "2";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(2, 8);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(54, 13);
            this.label8.TabIndex = 29;
            this.label8.Text = "Start Row";
            // 
            // cbTruncate
            // 
            this.cbTruncate.AutoSize = true;
            this.cbTruncate.Checked = true;
            this.cbTruncate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbTruncate.Location = new System.Drawing.Point(375, 147);
            this.cbTruncate.Name = "cbTruncate";
            this.cbTruncate.Size = new System.Drawing.Size(93, 17);
            this.cbTruncate.TabIndex = 8;
            this.cbTruncate.Text = "Trucate Table";
            this.cbTruncate.UseVisualStyleBackColor = true;
            // 
            // rbRows
            // 
            this.rbRows.AutoSize = true;
            this.rbRows.Location = new System.Drawing.Point(4, 174);
            this.rbRows.Name = "rbRows";
            this.rbRows.Size = new System.Drawing.Size(119, 17);
            this.rbRows.TabIndex = 10;
            this.rbRows.Text = "Specify Read Rows";
            this.rbRows.UseVisualStyleBackColor = true;
            this.rbRows.CheckedChanged += new System.EventHandler(this.RowHeader_CheckedChanged);
            // 
            // rbHeader
            // 
            this.rbHeader.AutoSize = true;
            this.rbHeader.Checked = true;
            this.rbHeader.Location = new System.Drawing.Point(4, 151);
            this.rbHeader.Name = "rbHeader";
            this.rbHeader.Size = new System.Drawing.Size(104, 17);
            this.rbHeader.TabIndex = 9;
            this.rbHeader.TabStop = true;
            this.rbHeader.Text = "Contains Header";
            this.rbHeader.UseVisualStyleBackColor = true;
            this.rbHeader.CheckedChanged += new System.EventHandler(this.RowHeader_CheckedChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(1, 125);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(75, 13);
            this.label7.TabIndex = 21;
            this.label7.Text = "Sheet Number";
            // 
            // tbSvrName
            // 
            this.tbSvrName.Location = new System.Drawing.Point(4, 42);
            this.tbSvrName.Name = "tbSvrName";
            this.tbSvrName.Size = new System.Drawing.Size(240, 20);
            this.tbSvrName.TabIndex = 2;
            // 
            // btnExcelFileLocation
            // 
            this.btnExcelFileLocation.Location = new System.Drawing.Point(441, 3);
            this.btnExcelFileLocation.Name = "btnExcelFileLocation";
            this.btnExcelFileLocation.Size = new System.Drawing.Size(27, 20);
            this.btnExcelFileLocation.TabIndex = 0;
            this.btnExcelFileLocation.Text = "...";
            this.btnExcelFileLocation.UseVisualStyleBackColor = true;
            this.btnExcelFileLocation.Click += new System.EventHandler(this.btnExcelFileLocation_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(93, 3);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(75, 23);
            this.btnSave.TabIndex = 2;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(410, 3);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(75, 23);
            this.btnRemove.TabIndex = 5;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // btnSaveFile
            // 
            this.btnSaveFile.Location = new System.Drawing.Point(410, 496);
            this.btnSaveFile.Name = "btnSaveFile";
            this.btnSaveFile.Size = new System.Drawing.Size(75, 23);
            this.btnSaveFile.TabIndex = 3;
            this.btnSaveFile.Text = "Save File";
            this.btnSaveFile.UseVisualStyleBackColor = true;
            this.btnSaveFile.Click += new System.EventHandler(this.btnSaveFile_Click);
            // 
            // btnOpenFile
            // 
            this.btnOpenFile.Location = new System.Drawing.Point(12, 496);
            this.btnOpenFile.Name = "btnOpenFile";
            this.btnOpenFile.Size = new System.Drawing.Size(75, 23);
            this.btnOpenFile.TabIndex = 4;
            this.btnOpenFile.Text = "Open File";
            this.btnOpenFile.UseVisualStyleBackColor = true;
            this.btnOpenFile.Click += new System.EventHandler(this.btnOpenFile_Click);
            // 
            // frmCreator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(491, 524);
            this.Controls.Add(this.btnOpenFile);
            this.Controls.Add(this.btnSaveFile);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.pnlSettings);
            this.Controls.Add(this.btnNew);
            this.Controls.Add(this.tvSettings);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreator";
            this.Text = "Connection Editor";
            this.Load += new System.EventHandler(this.frmCreator_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCreator_FormClosing);
            this.pnlSQLServerDetails.ResumeLayout(false);
            this.pnlSQLServerDetails.PerformLayout();
            this.pnlAuthSQL.ResumeLayout(false);
            this.pnlAuthSQL.PerformLayout();
            this.pnlSettings.ResumeLayout(false);
            this.pnlSettings.PerformLayout();
            this.pnlRowCount.ResumeLayout(false);
            this.pnlRowCount.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
        #endregion
    }
}
