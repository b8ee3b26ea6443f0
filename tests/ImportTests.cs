/*
 * Runs real imports of the sample workbooks against a SqlServer.exe process and reads the rows
 * back with SqlClient to check what landed. The fixture starts that process once for the whole
 * ImportTests class, with every table the tests use created up front. Tables therefore keep their
 * rows from test to test, and each test writes to its own table. Imports go through the console
 * program, except for one test that reaches the .xlsx reader through reflection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExcelToDB;
using Xunit;

namespace Tests
{
    // The SQL Server stand-in from stubs/, started on a free loopback port.
    public class StandIn : IDisposable
    {
        internal const string User = "importer";
        internal const string Password = "Secret1";
        const string Columns = " (Id int, Name nvarchar(50), Amount float, Day datetime);\n";
        readonly Process server;

        public StandIn()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped so that
            // the server process can bind that port, and Server takes the host,port form that
            // SqlClient accepts.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Server = "127.0.0.1," + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string schema = Path.GetTempFileName();
            // One CREATE TABLE per name, all with the same four columns; the table Missing is not
            // among them, and the server-fault case relies on that.
            File.WriteAllText(schema, string.Concat(new[] { "XlsxSales", "XlsSales", "SheetTwo", "Rows", "Kept", "Locked", "Guarded" }.Select(t => "CREATE TABLE " + t + Columns)));
            server = Programs.Start("SqlServer.exe", Server.Split(',')[1], User, Password, schema);
            ManualResetEvent listening = new ManualResetEvent(false);
            // The handler is attached before BeginOutputReadLine, so the listening line cannot be
            // missed; a null Data marks the end of the output.
            server.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("listening")) listening.Set(); };
            server.BeginOutputReadLine();
            Assert.True(listening.WaitOne(20000), "the stand-in did not start");
        }

        internal string Server { get; private set; }

        internal string Import(string table, string file, params string[] more)
        {
            // Extra switches come after the defaults; the Locked case relies on its appended
            // /Password switch taking effect.
            return Programs.Import(new[] { "/SVRName:" + Server, "/DBName:Shop", "/TBLName:" + table, "/FileName:" + file,
                "/USRName:" + User, "/Password:" + Password }.Concat(more).ToArray());
        }

        internal DataTable Read(string table)
        {
            using (SqlConnection connection = new SqlConnection("Data Source=" + Server + "; Initial Catalog=Shop; User Id=" + User + "; Password=" + Password + ";"))
            {
                DataTable rows = new DataTable();
                new SqlDataAdapter("SELECT * FROM [" + table + "]", connection).Fill(rows);
                return rows;
            }
        }

        public void Dispose()
        {
            server.Kill();
        }
    }

    public class ImportTests : IClassFixture<StandIn>
    {
        readonly StandIn standIn;

        public ImportTests(StandIn standIn)
        {
            this.standIn = standIn;
        }

        static int[] Ids(DataTable rows)
        {
            return rows.Rows.Cast<DataRow>().Select(row => (int)row["Id"]).ToArray();
        }

        [Theory]
        [InlineData("XlsxSales", "data/sales.xlsx")]
        [InlineData("XlsSales", "data/sales.xls")]
        public void ASheetWithAHeaderLandsTyped(string table, string file)
        {
            Assert.Contains("Successfully Processed [3] Rows", standIn.Import(table, file));
            DataTable rows = standIn.Read(table);
            Assert.Equal(3, rows.Rows.Count);
            // Both formats must give the same rows: the header row is skipped, empty cells arrive
            // as DBNull and the Day column comes back as DateTime.
            Assert.Equal(new object[] { 1, "Alice", 3.5, new DateTime(2024, 1, 15) }, rows.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2, "Bob", DBNull.Value, new DateTime(2024, 2, 29) }, rows.Rows[1].ItemArray);
            Assert.Equal(new object[] { 3, DBNull.Value, 10.25, new DateTime(2023, 12, 31) }, rows.Rows[2].ItemArray);
        }

        [Fact]
        public void ASettingsFileImportsEverySetting()
        {
            // Worked case: the second setting has no header and asks for rows 3 to 4 of sheet 1,
            // and it gets Ids 2 and 3, so row numbers count the header row and the end row is
            // included; the first, with EndRow -1 from row 2 of sheet 2, gets Ids 10 and 11.
            string settings = Programs.SettingsFile(
                Programs.Setting("data/sales.xlsx", standIn.Server, "SheetTwo", true, 2, -1, 2),
                Programs.Setting("data/sales.xls", standIn.Server, "Rows", false, 3, 4, 1));
            Programs.Import("/XMLFile:" + settings);
            Assert.Equal(new[] { 10, 11 }, Ids(standIn.Read("SheetTwo")));
            Assert.Equal(new[] { 2, 3 }, Ids(standIn.Read("Rows")));
        }

        [Fact]
        public void WithoutTruncateTheOldRowsStay()
        {
            standIn.Import("Kept", "data/sales.xlsx");
            standIn.Import("Kept", "data/sales.xlsx", "/TrnctTBL:F");
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, Ids(standIn.Read("Kept")));
        }

        [Fact]
        public void AFailedReadLeavesTheTableAsItWas()
        {
            standIn.Import("Guarded", "data/sales.xlsx");
            // Sheet 9 does not exist, so the read fails; the setting asks for truncation, yet the
            // three earlier rows must remain.
            string output = Programs.Import("/XMLFile:" + Programs.SettingsFile(Programs.Setting("data/sales.xlsx", standIn.Server, "Guarded", true, 2, -1, 9)));
            Assert.Contains("Index was out of range", output);
            Assert.DoesNotContain("Successfully Processed", output);
            Assert.Equal(new[] { 1, 2, 3 }, Ids(standIn.Read("Guarded")));
        }

        [Fact]
        public void SeveralSheetsReadIntoOneDataSet()
        {
            Type reader = typeof(ExcelDB).Assembly.GetType("ExcelToDB.Excel2007UpHandler");
            // The handler type is reached by name and built through reflection; Clone further down
            // copies the table's columns without its rows.
            object handler = Activator.CreateInstance(reader, "data/sales.xlsx", new ConnectionString(new SvrDbInfo(standIn.Server, "Shop", "XlsxSales"), 30), true, 2, -1);
            DataSet structures = new DataSet();
            foreach (string name in new[] { "First", "Second" })
            {
                DataTable structure = standIn.Read("XlsxSales").Clone();
                structure.TableName = name;
                structures.Tables.Add(structure);
            }
            DataSet sheets = (DataSet)reader.GetMethod("TablesFromExcelWorksheets").Invoke(handler, new object[] { structures });
            // The returned tables take the sheet names, not the names given to the structures.
            Assert.Equal(new[] { "Sales", "More" }, sheets.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new[] { 10, 11 }, Ids(sheets.Tables[1]));
        }

        [Theory]
        [InlineData("Locked", "wrong", "Login failed for user 'importer'.")]
        [InlineData("Missing", StandIn.Password, "Invalid object name '[Missing]'.")]
        public void AServerFaultIsReportedAndNothingIsStored(string table, string password, string message)
        {
            string output = standIn.Import(table, "data/sales.xlsx", "/Password:" + password);
            Assert.Contains(message, output);
            Assert.DoesNotContain("Successfully Processed", output);
            Assert.Contains("Awaiting Input", output);
            // Locked is checked in both cases, and neither import may store rows in it.
            Assert.Empty(standIn.Read("Locked").Rows);
        }
    }
}
