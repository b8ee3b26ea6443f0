/*
 * Runs a console import of Excel data into a database table. Main parses the switches into
 * CmdArguments, stops after help or on failed validation, and then imports either one sheet
 * described by the switches or every entry from a settings XML file. Both paths pick one of three
 * ExcelDB constructors from the start and end rows, attach handlers that send its messages to
 * standard output and its exceptions to standard error, and call ReadExcelIntoDatabase with a
 * zero-based sheet index. Validation reports each problem through WriteError before Main prints
 * its summary line, and after an import the program waits for Enter.
 */
using System;
using ExcelToDB;
using System.IO;
using System.Xml;

namespace ExcelToDatabase
{
    public class Program
    {
        /// <summary>
        /// Returns early, without waiting for input, after help or a failed check; only a completed
        /// import reaches the final ReadLine.
        /// </summary>
        private static void Main(string[] args)
        {
            CmdArguments Arguments = ProcessArguments(args);
            if (Arguments.Help)
            {
                return;
            }
            if (!RequirementsValid(Arguments))
            {
                WriteMessage("Not all requirements were fulfilled, Exiting Import.");
                return;
            }

            // A settings file takes over entirely, and every single-sheet switch is ignored in
            // that mode. A blank one counts as absent, as in RequirementsValid.
            if (Arguments.XMLFile == null || Arguments.XMLFile.Trim() == string.Empty)
                ReadSingleFileToDatabase(Arguments);
            else
                ReadMultipleToDatabase(SettingData.Settings.SettingsFromXmlFile(Arguments.XMLFile));

            Console.WriteLine("Awaiting Input");
            Console.ReadLine();
        }

        private static void ReadSingleFileToDatabase(CmdArguments Arguments)
        {
            ExcelToDB.SvrDbInfo SvrInfo = new SvrDbInfo(Arguments.SVRName, Arguments.DBName, Arguments.TBLName);
            ExcelToDB.ConnectionString Conn =null ;
            // Only a null user name picks the constructor without credentials. A blank /USRName:
            // that passed ServerConnectionInfoValid with no password goes through the credentials
            // overload with an empty name and an empty or null password.
            if (Arguments.USRName == null)
                Conn = new ConnectionString(SvrInfo, 30);
            else
                Conn = new ConnectionString(SvrInfo, 30, Arguments.USRName, Arguments.Password);

            ExcelToDB.ExcelDB ExcelToDatabasecls = null ;
            // There are three cases by row bounds. Both below 1 reads with the header flag; start
            // below 1 and end above 1 adds the end row; anything else passes both rows and drops
            // XHeader. For example, start -1 with end 1 lands in the third branch as (-1, 1), and
            // start 5 with end -1 lands there as (5, -1).
            if (Arguments.X_StartRow < 1 && Arguments.X_EndRow < 1)
            {
                ExcelToDatabasecls = new ExcelToDB.ExcelDB(Arguments.FileName, Conn, Arguments.TrnctTBL, Arguments.XHeader);
            }
            else if (Arguments.X_StartRow < 1 && Arguments.X_EndRow > 1)
            {
                ExcelToDatabasecls = new ExcelToDB.ExcelDB(Arguments.FileName, Conn, Arguments.TrnctTBL, Arguments.XHeader, Arguments.X_EndRow);
            }
            else
            {
                ExcelToDatabasecls = new ExcelToDB.ExcelDB(Arguments.FileName, Conn, Arguments.TrnctTBL, Arguments.X_StartRow, Arguments.X_EndRow);
            }

            // Index 0: the single-sheet path always reads the first sheet.
            ReadIntoDatabase(ExcelToDatabasecls,0);
        }

        private static void ReadMultipleToDatabase(System.Collections.Generic.List<SettingData.Settings> Settings)
        {
            // Entries run one after another, each with a fresh ExcelDB and its own handlers. The
            // row bounds on this path are not checked by XStartEndRowValid.
            foreach (SettingData.Settings s in Settings)
            {
                ExcelToDB.ExcelDB ExcelToDatabasecls = null;
                // Same three-way choice as ReadSingleFileToDatabase, with TruncateTable and
                // HasHeader taken from the entry instead of from switches.
                if (s.SheetInfo.StartRow < 1 && s.SheetInfo.EndRow < 1)
                {
                    ExcelToDatabasecls = new ExcelToDB.ExcelDB(s.ExcelFile, s.ConnectionString, s.TruncateTable, s.SheetInfo.HasHeader);
                }
                else if (s.SheetInfo.StartRow < 1 && s.SheetInfo.EndRow  > 1)
                {
                    ExcelToDatabasecls = new ExcelToDB.ExcelDB(s.ExcelFile, s.ConnectionString, s.TruncateTable, s.SheetInfo.HasHeader, s.SheetInfo.EndRow);
                }
                else
                {
                    ExcelToDatabasecls = new ExcelToDB.ExcelDB(s.ExcelFile, s.ConnectionString, s.TruncateTable, s.SheetInfo.StartRow, s.SheetInfo.EndRow);
                }

                // SheetNumber is converted by subtracting 1, so SheetNumber 1 gives index 0, the
                // same index the single-sheet path uses.
                ReadIntoDatabase(ExcelToDatabasecls,s.SheetInfo.SheetNumber -1);
            }
        }

        /// <summary>
        /// Handlers are attached before ReadExcelIntoDatabase so that messages and errors raised
        /// during the read reach the console. Each call gets a new ExcelDB, so no instance is
        /// subscribed twice.
        /// </summary>
        private static void ReadIntoDatabase(ExcelDB ExcelToDatabasecls,int SheetNumberIndex)
        {
            ExcelToDatabasecls.ExceptionEvnt += new ExcelToDB.ExcelDB.ExceptionDelegate(ExcelToDatabasecls_ExceptionEvnt);
            ExcelToDatabasecls.MessageEvnt += new ExcelDB.MessageDelegate(ExcelToDatabasecls_MessageEvnt);
            ExcelToDatabasecls.ReadExcelIntoDatabase(SheetNumberIndex);
        }

        private static void ExcelToDatabasecls_MessageEvnt(ExcInfo_EventArgs args)
        {
            WriteMessage(args.Message);
        }

        private static void ExcelToDatabasecls_ExceptionEvnt(ExcError_EventArgs args)
        {
            WriteError(args.Error);
        }

        /// <summary>
        /// Validation builds exceptions without throwing them, so their StackTrace is null and only
        /// a blank line follows the message.
        /// </summary>
        private static void WriteError(Exception Exc)
        {
            Console.Error.WriteLine(Exc.Message);
            Console.Error.WriteLine(Exc.StackTrace);
        }

        private static void WriteMessage(string Message)
        {
            System.Console.WriteLine(Message);
        }

        #region Process Arguments

        /// <summary>
        /// Arguments are handled in order, so a repeated switch keeps its last value. Switch names
        /// match in any case and by substring, so the leading slash is optional and one argument
        /// sets every field whose key its name contains.
        /// </summary>
        private static CmdArguments ProcessArguments(string[] args)
        {
            CmdArguments CmdedArgs = new CmdArguments();
            foreach (string Arg in args)
            {
                string Arg_Upper = Arg.ToUpper();
                // /? must match exactly, and /HELP in any case. The first one found shows help and
                // returns at once, ignoring all other arguments.
                if (Arg == "/?" || (Arg_Upper == "/HELP"))
                {
                    CmdedArgs.Help = true;
                    DisplayHelp();
                    return CmdedArgs;
                }

                // The value starts after the first ':' or '=', whichever comes first. For example,
                // /FileName:C:\a.xls and /FileName=C:\a.xls yield C:\a.xls. With neither
                // character, StringPos stays 0 and the value is the whole argument minus its first
                // character.
                int StringPos = 0;
                if (Arg_Upper.Contains(":"))
                    StringPos = (Arg.IndexOf(":"));
                // Example: in /Password=a:b the ':' is at 11 and the '=' at 9, so StringPos
                // becomes 9 and the value is a:b.
                if (Arg_Upper.Contains("=") && (StringPos == 0 || Arg.IndexOf("=") < StringPos))
                    StringPos = (Arg.IndexOf("="));

                string Term_lcl = Arg.Substring(StringPos + 1, (Arg.Length - StringPos - 1));
                // Matching is by substring of the switch part alone, so a value that holds a
                // switch name sets nothing else.
                if (StringPos > 0)
                    Arg_Upper = Arg_Upper.Substring(0, StringPos);
                if (Arg_Upper.Contains("SVRNAME"))
                {
                    CmdedArgs.SVRName = Term_lcl;
                }

                if (Arg_Upper.Contains("DBNAME"))
                {
                    CmdedArgs.DBName = Term_lcl;
                }

                if (Arg_Upper.Contains("TBLNAME"))
                {
                    CmdedArgs.TBLName = Term_lcl;
                }

                if (Arg_Upper.Contains("FILENAME"))
                {
                    CmdedArgs.FileName = Term_lcl;
                }

                if (Arg_Upper.Contains("USRNAME"))
                {
                    CmdedArgs.USRName = Term_lcl;
                }

                if (Arg_Upper.Contains("PASSWORD"))
                {
                    CmdedArgs.Password = Term_lcl;
                }

                if (Arg_Upper.Contains("XHEADER"))
                {
                    // The value must be exactly an upper-case T; t, True or anything else turns
                    // the option off. A bare /XHeader with no separator yields the value XHeader
                    // and so also sets false.
                    CmdedArgs.XHeader = Term_lcl == "T";
                }

                if (Arg_Upper.Contains("TRNCTTBL"))
                {
                    // Same exact-T rule, so /TrnctTBL:t turns truncation off.
                    CmdedArgs.TrnctTBL = Term_lcl == "T";
                }

                if (Arg_Upper.Contains("XMLFILE"))
                {
                    CmdedArgs.XMLFile = Term_lcl;
                }

                // A non-numeric row value logs an error and marks the rows invalid, so parsing
                // continues and XStartEndRowValid stops the import.
                try
                {
                    // Empty or out-of-range values, such as /XStartRow: or /XStartRow:99999999999,
                    // also throw and land in the catch.
                    if (Arg_Upper.Contains("XSTARTROW"))
                    {
                        CmdedArgs.X_StartRow = Convert.ToInt32(Term_lcl);
                    }
                }
                catch
                {
                    WriteError(new ArgumentException("XStartRow is not a valid int32"));
                    CmdedArgs.X_RowNotNumeric = true;
                }

                // Kept in a separate try, so a bad XStartRow does not prevent XEndRow from being
                // read.
                try
                {
                    if (Arg_Upper.Contains("XENDROW"))
                    {
                        CmdedArgs.X_EndRow = Convert.ToInt32(Term_lcl);
                    }
                }
                catch
                {
                    WriteError(new ArgumentException("XEndRow is not a valid int32"));
                    CmdedArgs.X_RowNotNumeric = true;
                }
            }

            return CmdedArgs;
        }

        /// <summary>
        /// Prints text only. The stated TrnctTBL default of T matches the CmdArguments constructor,
        /// and the switch names shown must stay in line with the keys ProcessArguments searches
        /// for.
        /// </summary>
        private static void DisplayHelp()
        {
            Console.WriteLine("");
            Console.WriteLine("The application will use the Table structure (Number of Columns ");
            Console.WriteLine("and type) to Specify what columns to extract from the Excel Document");
            Console.WriteLine("The Names of the Columns will not need to match those in the Excel Document");
            Console.WriteLine("");
            Console.WriteLine("Displaying Help Information");
            Console.WriteLine("");
            Console.WriteLine("The following Commands are available for Command-Line Interface");
            Console.WriteLine("");
            // Tabs align the description column.
            string L1 = "\t";
            string L2 = L1 + L1;

            Console.WriteLine("/?" + L2 + L2 + "Displays the help information related to");
            Console.WriteLine(L2 + L2 + "the File" );
            
            Console.WriteLine("/Help" + L2 + L2 + "Displays the help information related to");
            Console.WriteLine(L2 + L2 + "the File");
            Console.WriteLine("");
            Console.WriteLine("Required Parameters - For Multiple Sheets");
            Console.WriteLine("/XMLFile:<XML File Location>" + L1 + "Required Parameter: The Settings XML");
            Console.WriteLine(L2 + L2 + "from which the information for the Excel file");
            Console.WriteLine(L2 + L2 + "will be retrieved");
            Console.WriteLine("");
            Console.WriteLine("Required Parameters - For Single Sheet");
            Console.WriteLine("/SVRName:<Server Name>" + L2 + "Required Parameter: The Server Name");
            Console.WriteLine(L2 + L2 + "to which the the information will be written to");
            Console.WriteLine("/DBName:<Database Name>" + L2 + "Required Parameter: The Database Name");
            Console.WriteLine(L2 + L2 + "to which the the information will be written to");
            Console.WriteLine("/TBLName:<Table Name>" + L2 + "Required Parameter: The Table Name");
            Console.WriteLine(L2 + L2 + "to which the the information will be written to");
            Console.WriteLine("/FileName:<FileName>" + L2 + "Required Parameter: The Location");
            Console.WriteLine(L2 + L2 + "of the Excel Document to Import");
            Console.WriteLine("");
            Console.WriteLine("Optional Parameters - These are only available for single sheet");
            Console.WriteLine("/USRName:<User Name>" + L2 + "Optional Parameter: The SQL Username to connect");
            Console.WriteLine(L2 + L2 + "to the Database with (SQL User account only)");
            Console.WriteLine("/Password:<Password>" + L2 + "Required Parameter (if USRName is specified)");
            Console.WriteLine(L2 + L2 + "The Password for the SQL Username specified in");
            Console.WriteLine(L2 + L2 + "the USRName parameter");
            Console.WriteLine("/TrnctTBL:<T/F>" + L2 + "\tOptional Parameter - Delete the previous");
            Console.WriteLine(L2 + L2 + "information from the SQL Table.");
            Console.WriteLine(L2 + L2 + "Default value is T");
            Console.WriteLine("/XHeader:<T/F>" + L2 + "\tOptional Parameter: True or False Value to");
            Console.WriteLine(L2 + L2 + "indicate if the Excel Document ");
            Console.WriteLine(L2 + L2 + "has the 1st Row as a Column Header");
            Console.WriteLine("/XStartRow:<RowValue>" + L1 + "\tOptional Parameter - Specify the 1st Row");
            Console.WriteLine(L2 + L2 + "in the Excel Document.");
            Console.WriteLine(L2 + L2 + "This will over-rule the XHeader parameter.");
            Console.WriteLine("/XEndRow:<RowValue>" + L1 + "\tOptional Parameter - Specify the last Row");
            Console.WriteLine(L2 + L2 + "in the Excel Document.");
            Console.WriteLine(L2 + L2 + "This will not over-rule the XHeader parameter.");
        }
        #endregion

        #region Valid Arguments

        private static bool RequirementsValid(CmdArguments Arguments)
        {
            // A settings file that is non-blank skips all single-sheet checks. A blank or
            // whitespace-only one falls through to them, and Main then imports the single sheet.
            if (!(Arguments.XMLFile == null || Arguments.XMLFile.Trim() == string.Empty))
                return XMLFileValid(Arguments.XMLFile);
            
            // The && chain stops at the first failing group, so a missing required parameter hides
            // any credential or row errors until it is fixed.
            return (RequiredParametersValid(Arguments) &&
                    ServerConnectionInfoValid(Arguments) &&
                    XStartEndRowValid(Arguments));
        }

        /// <summary>
        /// Accepts the file only if it exists and some Versioning element anywhere in it has a
        /// Compatibility child whose direct text equals SettingData.Settings.CurrentVersion.
        /// </summary>
        private static bool XMLFileValid(string File)
        {
            Console.WriteLine("");
            if (!System.IO.File.Exists(File))
            {
                WriteError(new FileNotFoundException("Settings XML File does not exist or access is denied."));
                return false;
            }

            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing. A load that fails, such as on malformed XML, is not caught here and ends
            // the run with that exception.
            FileStream XmlFileStream = new FileStream(File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            XmlDocument XmlFile = new XmlDocument();
            // A null resolver stops the load from fetching external DTDs or entities.
            XmlFile.XmlResolver = null;
            using (XmlFileStream)
                XmlFile.Load(XmlFileStream);
            XmlNodeList VersioningList = XmlFile.GetElementsByTagName("Versioning");
            bool VersioningIsValid = false;
            foreach (XmlNode VersioningNode in VersioningList)
            {
                foreach (XmlNode SubNodes in VersioningNode.ChildNodes)
                {
                    if (SubNodes.Name == "Compatibility")
                    {
                        foreach (XmlNode SubSubNodes in SubNodes.ChildNodes)
                        {
                            // Value is the text for text nodes and null for elements, so only text
                            // directly inside Compatibility can match. Several Compatibility
                            // entries are allowed, and any one match is enough.
                            if (SubSubNodes.Value == SettingData.Settings.CurrentVersion)
                                VersioningIsValid = true;
                        }
                    }
                }
            }

            if (!VersioningIsValid)
            {
                WriteError(new FileLoadException("XML Settings file is not compatible with this release of the Importer"));
                return false;
            }

            XmlFile = null;
            return true;
        }

        /// <summary>
        /// Checks every parameter before returning, so all missing ones are reported in one run.
        /// The Excel path is tested for existence only when it is given.
        /// </summary>
        private static bool RequiredParametersValid(CmdArguments Arguments)
        {
            bool Valid = true;
            if (string.IsNullOrEmpty(Arguments.SVRName))
            {
                WriteError(new ArgumentException("SVRName was not specified"));
                Valid = false;
            }

            if (string.IsNullOrEmpty(Arguments.DBName))
            {
                WriteError(new ArgumentException("DBName was not specified"));
                Valid = false;
            }

            if (string.IsNullOrEmpty(Arguments.TBLName))
            {
                WriteError(new ArgumentException("TBLName was not specified"));
                Valid = false;
            }

            if (string.IsNullOrEmpty(Arguments.FileName))
            {
                WriteError(new ArgumentException("FileName was not specified"));
                Valid = false;
            }
            else
            {
                if (!System.IO.File.Exists(Arguments.FileName))
                {
                    WriteError(new ArgumentException("Excel File does not exist in the Location"));
                    Valid = false;
                }
            }

            return Valid;
        }

        /// <summary>
        /// Reports nothing through WriteError, so a failure here shows only the summary line from
        /// Main.
        /// </summary>
        private static bool ServerConnectionInfoValid(CmdArguments Arguments)
        {
            bool Valid = true;
            // Checked whenever a user name is given; a missing password counts as empty.
            if (Arguments.USRName != null)
            {
                // A blank user name with a non-empty password fails, as does a user name with an
                // empty or missing password. Both blank passes.
                if (((Arguments.USRName.Trim() == string.Empty) && !string.IsNullOrEmpty(Arguments.Password)))
                    Valid = false;
                
                if ((Arguments.USRName.Trim() != string.Empty) && string.IsNullOrEmpty(Arguments.Password))
                    Valid = false;
            }

            return Valid;
        }

        private static bool XStartEndRowValid(CmdArguments Arguments)
        {
            bool Valid = true;
            // A non-numeric bound was reported while the switches were read.
            if (Arguments.X_RowNotNumeric)
                return false;

            // An absent bound skips both checks: start 10 with no end passes, and so does start -5
            // with no end.
            if (Arguments.X_EndRow == -1 || Arguments.X_StartRow == -1)
                return true;

            // Both failures below can be reported together: start -2 with end -5 fails both and
            // prints two errors. Start 0 passes here, and the import then treats it as unset.
            if (!(Arguments.X_StartRow <= Arguments.X_EndRow))
            {
                WriteError(new ArithmeticException("XStartRow cannot be greater than XEndRow"));
                Valid = false;
            }

            if (!(Arguments.X_StartRow >= 0))
            {
                WriteError(new ArithmeticException("XStartRow cannot be less than Zero"));
                Valid = false;
            }
            return Valid;
        }
        #endregion
    }
}
