/*
 * Launches the built executables under mono from the test output folder, captures what the console
 * program prints, and builds settings files in the editor's XML layout. StandIn uses Start for the
 * SqlServer.exe process, and the tests use Import for their import runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Tests
{
    // Starts the built programs with mono, as a user does.
    internal static class Programs
    {
        internal static string Folder { get { return AppDomain.CurrentDomain.BaseDirectory; } }

        internal static Process Start(string exe, params string[] args)
        {
            // Each argument is wrapped in double quotes so a path with spaces stays one argument,
            // and the working folder is set so that relative paths such as data/sales.xlsx resolve
            // against the output folder.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Folder, exe) + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.WorkingDirectory = Folder;
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            return Process.Start(info);
        }

        // Runs the console program with standard input closed; returns what it printed on both streams.
        internal static string Import(params string[] args)
        {
            using (Process import = Start("ExcelToDatabase.exe", args))
            {
                import.StandardInput.Close();
                // Standard error is drained asynchronously while standard output is read to its
                // end, so neither pipe fills and blocks the child; the two texts are then joined,
                // output first, without their original interleaving.
                Task<string> errors = import.StandardError.ReadToEndAsync();
                string output = import.StandardOutput.ReadToEnd();
                import.WaitForExit();
                return output + errors.Result;
            }
        }

        // A settings file as the Connection Editor writes it.
        internal static string SettingsFile(params string[] settings)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<ExcelToDB_Settings><Versioning><Version>1.0.0.1</Version><Compatibility>1.0.0.1</Compatibility></Versioning><Settings>"
                + string.Concat(settings) + "</Settings></ExcelToDB_Settings>");
            return file;
        }

        internal static string Setting(string file, string server, string table, bool header, int startRow, int endRow, int sheet)
        {
            // Truncate is always True, authentication is by SQL login with a 30-second timeout,
            // and the password is written as plain text, unlike the files the editor saves.
            return "<Setting><Excel_File_Location>" + file + "</Excel_File_Location><Trucate>True</Trucate><SQLSettings><Server>" + server
                + "</Server><Database>Shop</Database><Table>" + table + "</Table><Authentication>Sql</Authentication><Username>" + StandIn.User
                + "</Username><Password>" + StandIn.Password + "</Password><Timeout>30</Timeout></SQLSettings><ExcelInfo><Header>" + header
                + "</Header><StartRow>" + startRow + "</StartRow><EndRow>" + endRow + "</EndRow><SheetNumber>" + sheet + "</SheetNumber></ExcelInfo></Setting>";
        }
    }
}
