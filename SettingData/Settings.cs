/*
 * Reads and writes a list of Excel-to-database import settings as XML, and shows each one as a
 * WinForms tree node. SettingsFromXmlFile loads the file and collects every Setting element.
 * SettingFromXmlNode turns each one into a Settings object holding a ConnectionString and an
 * ExcelSheetInfo. ToXml goes the other way, and ExcelSheetInfo.ToXml supplies the ExcelInfo child.
 * Reading matches exact element names, so the names ToXml writes must equal those
 * SettingFromXmlNode looks for. The SQL password passes through ProtectPassword on write and
 * UnprotectPassword on read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using ExcelToDB;

namespace SettingData
{
    /// <summary>
    /// Describes which worksheet to read and which rows of it, either as "has a header" or as an
    /// explicit row range.
    /// </summary>
    public class ExcelSheetInfo
    {
        private bool hasHeader;
        private int startRow;
        /// <summary>
        /// EndRow -1 is shown as "Max" by Settings.ToNode and StartRow -1 as "Min"; -1 is also what
        /// SettingFromXmlNode uses when the XML lacks them.
        /// </summary>
        private int endRow;
        private int sheetNumber;

        public bool HasHeader { get { return this.hasHeader; } set { this.hasHeader = value; } }
        public int StartRow { get { return this.startRow; } set { this.startRow = value; } }
        public int EndRow { get { return this.endRow; } set { this.endRow = value; } }
        public int SheetNumber { get { return this.sheetNumber; } set { this.sheetNumber = value; } }

        /// <summary>
        /// With a header the data starts on row 2, below the header row, otherwise on row 1, and
        /// the end row is -1; for example (true, 3) gives StartRow 2, EndRow -1, SheetNumber 3.
        /// </summary>
        public ExcelSheetInfo(bool HasHeader, int SheetNumber)
            : this(HasHeader, HasHeader ? 2 : 1, -1, SheetNumber) { }

        /// <summary>
        /// An explicit range always sets HasHeader to false, so a header can only be expressed
        /// through the other constructor.
        /// </summary>
        public ExcelSheetInfo(int StartRow, int EndRow, int SheetNumber)
            : this(false, StartRow, EndRow, SheetNumber) { }

        private ExcelSheetInfo(bool HasHeader, int StartRow, int EndRow, int SheetNumber)
        {
            this.HasHeader = HasHeader;
            this.StartRow = StartRow;
            this.EndRow = EndRow;
            this.SheetNumber = SheetNumber;
        }

        /// <summary>
        /// Values are written with ToString, so booleans become "True"/"False", which
        /// Convert.ToBoolean reads back. When Header is True, SettingFromXmlNode rebuilds the
        /// object through the header constructor, so a stored StartRow is replaced by 2 on reload.
        /// </summary>
        public XmlNode ToXml(XmlDocument Doc)
        {
            XmlNode ExcelInfoNode = Doc.CreateElement("ExcelInfo");

            XmlNode Header = Doc.CreateElement("Header");
            Header.AppendChild(Doc.CreateTextNode(this.HasHeader.ToString()));

            XmlNode StartRow = Doc.CreateElement("StartRow");
            StartRow.AppendChild(Doc.CreateTextNode(this.StartRow.ToString()));

            XmlNode EndRow = Doc.CreateElement("EndRow");
            EndRow.AppendChild(Doc.CreateTextNode(this.EndRow.ToString()));

            XmlNode SheetNumber = Doc.CreateElement("SheetNumber");
            SheetNumber.AppendChild(Doc.CreateTextNode(this.SheetNumber.ToString()));

            ExcelInfoNode.AppendChild(Header);
            ExcelInfoNode.AppendChild(StartRow);
            ExcelInfoNode.AppendChild(EndRow);
            ExcelInfoNode.AppendChild(SheetNumber);

            return ExcelInfoNode;
        }
    }

    public class Settings
    {
        private string excelFile;
        private bool truncateTable;
        private ExcelSheetInfo sheetInfo;
        private ConnectionString connectionString;

        /// <summary>
        /// Create a setting object from an XML node
        /// </summary>
        /// <param name="Node">XmlNode to create the setting object from</param>
        /// <returns>This function returns a new setting class from a given XML node</returns>
        private static Settings SettingFromXmlNode(XmlNode Node)
        {
            // Defaults apply when an element is missing: timeout 30, rows and sheet -1, and SQL
            // authentication with empty credentials.
            string file = String.Empty;
            bool trunc = false;
            string server = String.Empty;
            string db = String.Empty;
            string table = String.Empty;
            bool trusted = false;
            string username = String.Empty;
            string password = String.Empty;
            int timeout = 30;
            bool header = false;
            int startRow = -1;
            int endRow = -1;
            int sheet = -1;

            // Only direct children are matched, by exact case-sensitive name; unknown elements are
            // ignored, and if an element repeats, the last one wins.
            foreach (XmlNode parent in Node.ChildNodes)
            {
                if (parent.Name == "Excel_File_Location") file = parent.InnerText;
                // The name matches the element ToXml writes. Convert.ToBoolean throws
                // FormatException for text other than true/false, which stops the whole load.
                if (parent.Name == "Trucate") trunc = Convert.ToBoolean(parent.InnerText);
                if (parent.Name == "SQLSettings")
                {
                    foreach (XmlNode subNode in parent.ChildNodes)
                    {
                        if (subNode.Name == "Server") server = subNode.InnerText;
                        if (subNode.Name == "Database") db = subNode.InnerText;
                        if (subNode.Name == "Table") table = subNode.InnerText;
                        // Only the exact text "Trusted" selects Windows authentication; "Sql", any
                        // other text or a missing element gives SQL authentication.
                        if (subNode.Name == "Authentication") trusted = (subNode.InnerText == "Trusted");
                        if (subNode.Name == "Username") username = subNode.InnerText;
                        if (subNode.Name == "Password") password = UnprotectPassword(subNode.InnerText);
                        // Convert.ToInt32 throws for non-numeric text, as do the row and sheet
                        // reads below.
                        if (subNode.Name == "Timeout") timeout = Convert.ToInt32(subNode.InnerText);
                    }
                }
                if (parent.Name == "ExcelInfo")
                {
                    foreach (XmlNode subNode in parent.ChildNodes)
                    {

                        if (subNode.Name == "Header") header = Convert.ToBoolean(subNode.InnerText);
                        if (subNode.Name == "StartRow") startRow = Convert.ToInt32(subNode.InnerText);
                        if (subNode.Name == "EndRow") endRow = Convert.ToInt32(subNode.InnerText);
                        if (subNode.Name == "SheetNumber") sheet = Convert.ToInt32(subNode.InnerText);
                    }
                }
            }

            SvrDbInfo info = new SvrDbInfo(server, db, table);
            Settings s;
            // A trusted connection is built without username and password, even if the file holds
            // them.
            if (trusted)
            {
                s = new Settings(file, trunc, new ConnectionString(info, timeout));
            }
            else
            {
                s = new Settings(file, trunc, new ConnectionString(info, timeout, username, password));
            }
            // A true header discards the stored rows. For example, Header True, StartRow 5, EndRow
            // 40 loads as StartRow 2, EndRow -1. Without a header, the rows read from the file are
            // used as they are, or -1 when absent.
            if (header)
            {
                s.SheetInfo = new ExcelSheetInfo(header, sheet);
            }
            else
            {
                s.SheetInfo = new ExcelSheetInfo(startRow, endRow, sheet);
            }
            return s;
        }

        /// <summary>
        /// From a XMLNodeList create a list of settings info class
        /// </summary>
        /// <param name="xmlnode">A XmlNodeList that produces from a setting xml file</param>
        /// <returns>A list of settings info class</returns>
        public static List<Settings> SettingsFromXmlNodeList(XmlNodeList xmlnode)
        {
            List<Settings> temp = new List<Settings>();
            // Produces one Settings per node in list order; an empty list gives an empty result,
            // and one malformed node throws so that no list is returned.
            for (int i = 0; i < xmlnode.Count; i++)
            {
                temp.Add(SettingFromXmlNode(xmlnode[i]));
            }
            return temp;
        }

        /// <summary>
        /// Load in an xmlfile with all the settings.
        /// </summary>
        /// <param name="File">The xml file with settings</param>
        /// <returns>
        ///		Will return a list of setting classes
        /// </returns>
        public static List<Settings> SettingsFromXmlFile(string File)
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing; a missing file throws FileNotFoundException.
            FileStream fs = new FileStream(File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Create the new XML document.
            XmlDocument doc = new XmlDocument();
            // With no resolver, XmlDocument does not fetch external DTDs or entities referenced by
            // the file.
            doc.XmlResolver = null;
            // The using block disposes the stream after Load, even when Load throws.
            using (fs)
                doc.Load(fs);
            // GetElementsByTagName finds Setting elements at any depth in document order, so the
            // Versioning block written by VersionCompatibility is not read here.
            XmlNodeList nodes = doc.GetElementsByTagName("Setting");

            return SettingsFromXmlNodeList(nodes);
        }

        // The version of the Setting class
        public static string CurrentVersion { get { return "1.0.0.1"; } }

        // Versions for backward compatibility
        private static string Version1001 { get { return "1.0.0.1"; } }

        /// <summary>
        /// The password is written protected for the current user (DPAPI), never as plain text.
        /// </summary>
        private static string ProtectPassword(string Password)
        {
            // Null or empty input is returned unchanged, so an empty password is stored as an
            // empty element.
            if (string.IsNullOrEmpty(Password))
                return Password;
            // The UTF-8 bytes are protected with CurrentUser scope and then Base64-encoded to fit
            // in XML text; only the same Windows user account can unprotect them.
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Password), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// A file written before passwords were protected holds the plain password, which is read
        /// as it stands.
        /// </summary>
        private static string UnprotectPassword(string Text)
        {
            // FormatException means the text is not Base64. CryptographicException means it is
            // Base64 but cannot be unprotected by this user, which includes a plain password that
            // happens to be valid Base64. In both cases the text comes back unchanged.
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(Text), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException)
            {
                return Text;
            }
            catch (CryptographicException)
            {
                return Text;
            }
        }

        private static byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }

        /// <summary>
        /// Will encrypt a string and decrypt that same string
        /// </summary>
        /// <param name="str">String to encrpt/decrypt</param>
        /// <returns>the new string it has either encrypted or decrypted based on given string input</returns>
        private static string EncryptDecryptString(string str)
        {
            byte[] arraystr1 = StrToByteArray(str);
            byte[] arraystr2 = new byte[arraystr1.Length];

            for (int i = 0; i < arraystr1.Length; i++)
            {
                arraystr2[i] = arraystr1[i] == '\0' ? (byte)1 : (byte)0;
            }
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetChars(arraystr2).ToString();
        }

        /// <summary>
        /// VersionCompatibility is used to create an XmlNode which contains the version of the setting class
        /// used to write this setting file and the end of this code.
        /// </summary>
        /// <param name="Doc">The document you currently are constructing and the document to create the
        /// XmlNode from.</param>
        public static XmlNode VersionCompatibility(XmlDocument Doc)
        {
            // Version and Compatibility currently carry the same value, because CurrentVersion and
            // Version1001 both return it.
            XmlNode rootNode = Doc.CreateElement("Versioning");

            XmlNode version = Doc.CreateElement("Version");
            version.AppendChild(Doc.CreateTextNode(CurrentVersion));
            rootNode.AppendChild(version);

            XmlNode compat = Doc.CreateElement("Compatibility");
            compat.AppendChild(Doc.CreateTextNode(Version1001));
            rootNode.AppendChild(compat);

            return rootNode;
        }

        public string ExcelFile { get { return this.excelFile; } set { this.excelFile = value; } }
        public bool TruncateTable { get { return this.truncateTable; } set { this.truncateTable = value; } }
        public ExcelSheetInfo SheetInfo { get { return this.sheetInfo; } set { this.sheetInfo = value; } }
        public ConnectionString ConnectionString { get { return this.connectionString; } set { this.connectionString = value; } }

        public Settings(string ExcelFile, bool TruncateTable, ConnectionString ConnectionString)
        {
            this.ExcelFile = ExcelFile;
            this.TruncateTable = TruncateTable;
            this.ConnectionString = ConnectionString;
            // Defaults to header mode: StartRow 2, EndRow -1, sheet 1. SettingFromXmlNode replaces
            // this after construction.
            this.SheetInfo = new ExcelSheetInfo(true, 1);
        }

        /// <summary>
        /// ToNode is used to create a tree view of the settings class for easy generation and reviewing
        /// </summary>
        public TreeNode ToNode()
        {
            // The node text is the table name, and Tag holds this Settings object, so a selected
            // tree node leads back to it.
            TreeNode node = new TreeNode(this.ConnectionString.D_Info.TBLName);
            node.Tag = this;

            TreeNode SqlInfo = new TreeNode("SQL Connection");
            SqlInfo.Nodes.Add(this.ConnectionString.D_Info.SVRName);
            SqlInfo.Nodes.Add(this.ConnectionString.D_Info.DBName);
            SqlInfo.Nodes.Add(this.ConnectionString.Timeout.ToString());
            SqlInfo.Nodes.Add("Clear Table: " + this.TruncateTable.ToString());

            if (this.ConnectionString.TrustedConnection)
            {
                SqlInfo.Nodes.Add("Windows Authentication");
            }
            else
            {
                TreeNode Security = new TreeNode("SQL Authentication");
                Security.Nodes.Add(this.ConnectionString.UserName);
                // The password itself is never shown; the mask has a fixed length whatever the
                // password's length.
                Security.Nodes.Add("**********");
                SqlInfo.Nodes.Add(Security);
            }

            node.Nodes.Add(SqlInfo);

            TreeNode ExcelFile = new TreeNode("Excel File Info");
            // Only the file name is shown, without folder or extension; for example
            // C:\data\sales.xlsx shows as "sales".
            ExcelFile.Nodes.Add(Path.GetFileNameWithoutExtension(this.ExcelFile));
            ExcelFile.Nodes.Add("From: " + (this.SheetInfo.StartRow == -1 ? "Min" : this.SheetInfo.StartRow.ToString()));
            ExcelFile.Nodes.Add("To: " + (this.SheetInfo.EndRow == -1 ? "Max" : this.SheetInfo.EndRow.ToString()));
            // Sheet numbers below 10 are zero-padded, so 3 shows as "Sheet 03" and 12 as "Sheet
            // 12".
            ExcelFile.Nodes.Add("Sheet " + 
                (this.SheetInfo.SheetNumber < 10 ? "0" + this.SheetInfo.SheetNumber.ToString() : this.SheetInfo.SheetNumber.ToString()));

            node.Nodes.Add(ExcelFile);

            return node;
        }

        /// <summary>
        /// Creates an element named Text whose single child is a text node holding Value.
        /// </summary>
        private XmlNode NodeWithValue(XmlDocument Doc, string Text, string Value)
        {
            XmlNode newNode = Doc.CreateElement(Text);
            newNode.AppendChild(Doc.CreateTextNode(Value));
            return newNode;
        }

        private XmlNode NodeWithValue(XmlDocument Doc, string Text, string[] Values)
        {
            XmlNode newNode = Doc.CreateElement(Text);
            foreach(string value in Values)
            {
                newNode.AppendChild(NodeWithValue(Doc, Text, value));
            }
            return newNode;
        }

        /// <summary>
        /// ToXml is used to create an XmlNode to then be used in the full Xml document
        /// </summary>
        /// <param name="Doc">The document we are currently working on and the document we
        /// want to create the XmlNode from</param>
        public XmlNode ToXml(XmlDocument Doc)
        {
            // The reader does not depend on element order, only on the names matching those in
            // SettingFromXmlNode.
            XmlNode rootNode = Doc.CreateElement("Setting");

            rootNode.AppendChild(NodeWithValue(Doc, "Excel_File_Location", this.ExcelFile));

            rootNode.AppendChild(NodeWithValue(Doc, "Trucate", this.TruncateTable.ToString()));

            XmlNode SQLNode = Doc.CreateElement("SQLSettings");

            SQLNode.AppendChild(NodeWithValue(Doc, "Server", this.ConnectionString.D_Info.SVRName));
            SQLNode.AppendChild(NodeWithValue(Doc, "Database", this.ConnectionString.D_Info.DBName));
            SQLNode.AppendChild(NodeWithValue(Doc, "Table", this.ConnectionString.D_Info.TBLName));
            SQLNode.AppendChild(NodeWithValue(Doc, "Authentication", this.ConnectionString.TrustedConnection ? "Trusted" : "Sql"));
            // Username is written for trusted connections too, and the reader ignores it in that
            // case.
            SQLNode.AppendChild(NodeWithValue(Doc, "Username", this.ConnectionString.UserName));
            SQLNode.AppendChild(NodeWithValue(Doc, "Password", ProtectPassword(this.ConnectionString.Password)));
            SQLNode.AppendChild(NodeWithValue(Doc, "Timeout", this.ConnectionString.Timeout.ToString()));

            rootNode.AppendChild(SQLNode);

            // The ExcelInfo element comes from ExcelSheetInfo.ToXml and is appended last.
            rootNode.AppendChild(this.SheetInfo.ToXml(Doc));
            return rootNode;
        }
    }
}
