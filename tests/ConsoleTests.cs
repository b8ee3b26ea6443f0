/*
 * Runs the console program through Programs.Import and checks only its printed text for bad
 * switches, missing or unsupported files and unusable settings files. Cases that fail a
 * requirement check end with the exiting message and never print the awaiting-input prompt. An
 * unsupported file type passes those checks and does reach the prompt.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void HelpPrintsTheSwitchesAndStops()
        {
            // The extra /SVRName switch shows that help is printed and the run ends before any
            // requirement is checked.
            string output = Programs.Import("/?", "/SVRName:x");
            Assert.Contains("/XMLFile:<XML File Location>", output);
            Assert.DoesNotContain("DBName was not specified", output);
            Assert.DoesNotContain("Awaiting Input", output);
        }

        [Theory]
        [InlineData("/SVRName:x", "DBName was not specified|TBLName was not specified|FileName was not specified")]
        [InlineData("/SVRName:x /DBName:d /TBLName:t /FileName:data/none.xlsx", "Excel File does not exist in the Location")]
        [InlineData("/SVRName:x /DBName:d /TBLName:t /FileName:data/sales.xlsx /XStartRow:5 /XEndRow:2", "XStartRow cannot be greater than XEndRow")]
        [InlineData("/SVRName:x /DBName:d /TBLName:t /FileName:data/sales.xlsx /XEndRow:two", "XEndRow is not a valid int32")]
        public void AMistakeIsReportedAndTheImportStops(string args, string messages)
        {
            // Splitting on spaces gives one argument per switch; the first case passes only
            // /SVRName, so all three missing switches must be reported together in one run.
            string output = Programs.Import(args.Split(' '));
            foreach (string message in messages.Split('|'))
                Assert.Contains(message, output);
            Assert.Contains("Not all requirements were fulfilled, Exiting Import.", output);
            Assert.DoesNotContain("Awaiting Input", output);
        }

        [Fact]
        public void AFileOfAnotherTypeIsReported()
        {
            // A unique name with a .csv extension passes the file-exists check, so the run gets as
            // far as the file-type check and then the prompt.
            string file = Path.Combine(Path.GetTempPath(), "sales-" + System.Guid.NewGuid() + ".csv");
            File.WriteAllText(file, "Id,Name\n1,Alice\n");
            string output = Programs.Import("/SVRName:x", "/DBName:d", "/TBLName:t", "/FileName:" + file);
            Assert.Contains("This version ExcelToDB only Supports .xls and .xlsx files", output);
            Assert.Contains("Awaiting Input", output);
        }

        [Theory]
        [InlineData(null, "Settings XML File does not exist or access is denied.")]
        [InlineData("<ExcelToDB_Settings><Versioning><Version>0.9</Version><Compatibility>0.9</Compatibility></Versioning></ExcelToDB_Settings>",
            "XML Settings file is not compatible with this release of the Importer")]
        public void ASettingsFileThatCannotBeUsedIsRefused(string content, string message)
        {
            string file = Path.Combine(Path.GetTempPath(), "settings-" + System.Guid.NewGuid() + ".xml");
            // With no content the file is never written, so the unique path names no file at all.
            if (content != null)
                File.WriteAllText(file, content);
            string output = Programs.Import("/XMLFile:" + file);
            Assert.Contains(message, output);
            Assert.Contains("Not all requirements were fulfilled, Exiting Import.", output);
        }
    }
}
