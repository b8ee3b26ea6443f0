/*
 * Drives the settings editor form frmCreator without showing it, reaching its private handlers,
 * fields and static recovery-file path through reflection, and filling its controls found by name.
 * AddEntry is the common path: New, fill the connection and sheet fields with a SQL login, then
 * Save. The tests then check the tree, the recovery file, a file written by SaveXMLFile and an
 * import from that file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SettingData;
using SettingsCreator;
using Xunit;

namespace Tests
{
    // Drives the Connection Editor's own handlers; message boxes are answered by Answering.
    public class EditorTests
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static string RecoveryFile
        {
            // TempXMLFile is static, so GetValue takes null as its target.
            get { return (string)typeof(frmCreator).GetProperty("TempXMLFile", Hidden).GetValue(null); }
        }

        static frmCreator NewForm()
        {
            // The recovery file is deleted before each form is created, so it holds no entries
            // from an earlier test; File.Delete does nothing when the file is absent.
            File.Delete(RecoveryFile);
            return new frmCreator();
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            // Searches nested controls as well and takes the first match; a name with no match
            // throws.
            return (T)form.Controls.Find(name, true)[0];
        }

        static void Call(Form form, string method, params object[] args)
        {
            // With no arguments the handler gets null for both sender and event args, matching an
            // event handler's two parameters.
            typeof(frmCreator).GetMethod(method, Hidden).Invoke(form, args.Length > 0 ? args : new object[] { null, null });
        }

        // Runs the action while a timer answers each message box it shows, in order; returns how
        // many it showed.
        static int Answering(Action action, params DialogResult[] answers)
        {
            Queue<DialogResult> queue = new Queue<DialogResult>(answers);
            int shown = 0;
            using (Timer timer = new Timer())
            {
                // The timer ticks on this thread only while a message loop is pumping, which here
                // is the modal loop of a shown box, so each tick answers the box that is blocking
                // the action.
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (box == null)
                        return;
                    shown++;
                    // Boxes beyond the given answers get Abort, and every box answered is counted
                    // whether or not an answer remained.
                    box.DialogResult = queue.Count > 0 ? queue.Dequeue() : DialogResult.Abort;
                };
                timer.Start();
                action();
            }
            return shown;
        }

        static void Select(Form form, int index)
        {
            TreeView tree = Find<TreeView>(form, "tvSettings");
            tree.SelectedNode = tree.Nodes[index];
            Call(form, "tvSettings_AfterSelect");
        }

        static string[] Entries(Form form)
        {
            return Find<TreeView>(form, "tvSettings").Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }

        /// <summary>
        /// Header and truncate are left at the form's defaults, and
        /// ANewEntryIsSavedToTheTreeAndTheRecoveryFile shows both to be on.
        /// </summary>
        static void AddEntry(Form form, string table, string sheet, string server = "127.0.0.1,1433")
        {
            Call(form, "btnNew_Click");
            Find<TextBox>(form, "tbExcelFile").Text = "data/sales.xlsx";
            Find<TextBox>(form, "tbSvrName").Text = server;
            Find<TextBox>(form, "tbDbName").Text = "Shop";
            Find<RadioButton>(form, "rbAuthSQL").Checked = true;
            Find<TextBox>(form, "tbUsername").Text = StandIn.User;
            Find<TextBox>(form, "tbPassword").Text = StandIn.Password;
            Find<TextBox>(form, "tbSheetNumber").Text = sheet;
            Find<TextBox>(form, "tbTableName").Text = table;
            Call(form, "btnSave_Click");
        }

        [Fact]
        public void TheFormStartsWithItsIconAndItsFieldsLockedUntilNew()
        {
            using (frmCreator form = NewForm())
            {
                Assert.Equal(16, form.Icon.Width);
                Assert.False(Find<Panel>(form, "pnlSettings").Enabled);
                Call(form, "btnNew_Click");
                Assert.True(Find<Panel>(form, "pnlSettings").Enabled);
            }
        }

        [Fact]
        public void ANewEntryIsSavedToTheTreeAndTheRecoveryFile()
        {
            using (frmCreator form = NewForm())
            {
                AddEntry(form, "Sales", "2");
                Assert.Equal("Sales", Find<TreeView>(form, "tvSettings").Nodes.Cast<TreeNode>().Single().Text);
                // The recovery file keeps the username and password, unlike the file SaveXMLFile
                // writes.
                Settings saved = Settings.SettingsFromXmlFile(RecoveryFile).Single();
                Assert.Equal("data/sales.xlsx", saved.ExcelFile);
                Assert.Equal(new[] { "127.0.0.1,1433", "Shop", "Sales" }, new[] { saved.ConnectionString.D_Info.SVRName, saved.ConnectionString.D_Info.DBName, saved.ConnectionString.D_Info.TBLName });
                Assert.False(saved.ConnectionString.TrustedConnection);
                Assert.Equal(StandIn.User + "/" + StandIn.Password, saved.ConnectionString.UserName + "/" + saved.ConnectionString.Password);
                Assert.True(saved.SheetInfo.HasHeader);
                Assert.Equal(2, saved.SheetInfo.SheetNumber);
                Assert.True(saved.TruncateTable);
            }
        }

        [Fact]
        public void ASavedFileOpensWithItsEntries()
        {
            string file = Path.GetTempFileName();
            using (frmCreator form = NewForm())
            {
                AddEntry(form, "Sales", "1");
                AddEntry(form, "Archive", "2");
                // SaveXMLFile takes the path as its only argument, so Call passes it in place of
                // the handler pair.
                Call(form, "SaveXMLFile", file);
                // The entry left open when the file replaces the tree is saved as a new one.
                Call(form, "OpenXMLFiles", new object[] { new[] { file } });
                Find<TextBox>(form, "tbTableName").Text = "Draft";
                // Saving now adds Draft as a third node; the second form, which reads the same
                // file, shows that Draft was never written to it.
                Call(form, "btnSave_Click");
                Assert.Equal(new[] { "Sales", "Archive", "Draft" }, Entries(form));
            }
            using (frmCreator form = NewForm())
            {
                Call(form, "OpenXMLFiles", new object[] { new[] { file } });
                Assert.Equal(new[] { "Sales", "Archive" }, Entries(form));
            }
        }

        [Fact]
        public void ASavedFileImportsWithItsPasswordKeptOut()
        {
            string file = Path.GetTempFileName();
            using (StandIn standIn = new StandIn())
            using (frmCreator form = NewForm())
            {
                // This test starts its own StandIn process, separate from the ImportTests fixture,
                // so its Kept table holds only this import's three rows.
                AddEntry(form, "Kept", "1", standIn.Server);
                Call(form, "SaveXMLFile", file);
                // The saved file must not hold the password as plain text, yet the import from it
                // still logs in and stores three rows.
                Assert.DoesNotContain(StandIn.Password, File.ReadAllText(file));
                Programs.Import("/XMLFile:" + file);
                Assert.Equal(3, standIn.Read("Kept").Rows.Count);
            }
        }

        [Fact]
        public void SavingAnEntryFromTheTreeUpdatesItsNode()
        {
            using (frmCreator form = NewForm())
            {
                AddEntry(form, "Sales", "1");
                AddEntry(form, "Archive", "2");
                TreeView tree = Find<TreeView>(form, "tvSettings");
                // A child node of the first entry is selected and loads that entry; saving renames
                // the top-level node and leaves the private SelectedNode field on that node rather
                // than on the child.
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Call(form, "tvSettings_AfterSelect");
                Assert.Equal("Sales", Find<TextBox>(form, "tbTableName").Text);
                Find<TextBox>(form, "tbTableName").Text = "SalesCopy";
                Call(form, "btnSave_Click");
                Assert.Equal(new[] { "SalesCopy", "Archive" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Same(tree.Nodes[0], typeof(frmCreator).GetField("SelectedNode", Hidden).GetValue(form));
            }
        }

        [Fact]
        public void SwitchingEntriesAsksToSaveEveryChange()
        {
            using (frmCreator form = NewForm())
            {
                AddEntry(form, "Sales", "1");
                AddEntry(form, "Archive", "2");
                Select(form, 0);
                // Unchecking truncate makes the open entry differ from its saved settings, so
                // moving to entry 1 raises exactly one save prompt.
                Find<CheckBox>(form, "cbTruncate").Checked = false;
                Assert.Equal(1, Answering(() => Select(form, 1), DialogResult.Yes));
                TreeView tree = Find<TreeView>(form, "tvSettings");
                // Answering Yes stored the change in the node's Settings tag before the selection
                // moved.
                Assert.False(((Settings)tree.Nodes[0].Tag).TruncateTable);
                Assert.Same(tree.Nodes[1], tree.SelectedNode);
            }
        }

        [Fact]
        public void AChangeThatFailsItsChecksKeepsItsEntryOpen()
        {
            using (frmCreator form = NewForm())
            {
                AddEntry(form, "Sales", "1");
                AddEntry(form, "Archive", "2");
                // Yes to saving the change, then OK to the message listing its problems.
                Find<TextBox>(form, "tbTableName").Text = string.Empty;
                // Two boxes in all; the failed save keeps Archive open instead of moving to entry
                // 0, so the next save renames it to Archive2.
                Assert.Equal(2, Answering(() => Select(form, 0), DialogResult.Yes, DialogResult.OK));
                Find<TextBox>(form, "tbTableName").Text = "Archive2";
                Call(form, "btnSave_Click");
                Assert.Equal(new[] { "Sales", "Archive2" }, Entries(form));

                Find<TextBox>(form, "tbTableName").Text = string.Empty;
                Find<TextBox>(form, "tbTimeout").Text = "abc";
                // A blank table name and a non-numeric timeout still give only two boxes, so both
                // problems share one message; New is refused and Archive2 stays open.
                Assert.Equal(2, Answering(() => Call(form, "btnNew_Click"), DialogResult.Yes, DialogResult.OK));
                Find<TextBox>(form, "tbTableName").Text = "Archive3";
                Find<TextBox>(form, "tbTimeout").Text = "30";
                Call(form, "btnSave_Click");
                // There are still two entries, because the save renamed Archive2 instead of adding
                // a new one.
                Assert.Equal(new[] { "Sales", "Archive3" }, Entries(form));
            }
        }
    }
}
