using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SettingData;
using SettingsCreator;
using Xunit;

namespace Tests
{
    // Drives the Connection Editor's own handlers on paths that open no dialog or message box.
    public class EditorTests
    {
        const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static string RecoveryFile
        {
            get { return (string)typeof(frmCreator).GetProperty("TempXMLFile", Hidden).GetValue(null); }
        }

        static frmCreator NewForm()
        {
            File.Delete(RecoveryFile);
            return new frmCreator();
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        static void Call(Form form, string method, params object[] args)
        {
            typeof(frmCreator).GetMethod(method, Hidden).Invoke(form, args.Length > 0 ? args : new object[] { null, null });
        }

        static void AddEntry(Form form, string table, string sheet)
        {
            Call(form, "btnNew_Click");
            Find<TextBox>(form, "tbExcelFile").Text = "data/sales.xlsx";
            Find<TextBox>(form, "tbSvrName").Text = "127.0.0.1,1433";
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
                Call(form, "SaveXMLFile", file);
            }
            using (frmCreator form = NewForm())
            {
                Call(form, "OpenXMLFiles", new object[] { new[] { file } });
                Assert.Equal(new[] { "Sales", "Archive" }, Find<TreeView>(form, "tvSettings").Nodes.Cast<TreeNode>().Select(n => n.Text));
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
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Call(form, "tvSettings_AfterSelect");
                Assert.Equal("Sales", Find<TextBox>(form, "tbTableName").Text);
                Find<TextBox>(form, "tbTableName").Text = "SalesCopy";
                Call(form, "btnSave_Click");
                Assert.Equal(new[] { "SalesCopy", "Archive" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                Assert.Same(tree.Nodes[0], typeof(frmCreator).GetField("SelectedNode", Hidden).GetValue(form));
            }
        }
    }
}
