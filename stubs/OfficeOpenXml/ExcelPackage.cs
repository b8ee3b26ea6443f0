// Stand-in for OfficeOpenXml, the .xlsx library ExcelToDB was written against, which no registry
// serves. It holds only the members that Excel2007UpHandler calls and reads the workbook with the
// framework's zip and XML classes.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace OfficeOpenXml
{
    public class ExcelPackage : IDisposable
    {
        internal const string MainNs = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string RelNs = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private readonly ZipArchive zip;

        public ExcelWorkbook Workbook { get; private set; }

        /// <summary>
        /// A missing file throws here when OpenRead runs, unlike EPPlus, which creates a new empty
        /// package when the file does not exist.
        /// </summary>
        public ExcelPackage(FileInfo newFile)
        {
            zip = new ZipArchive(newFile.OpenRead());
            List<string> sharedStrings = new List<string>();
            XmlDocument strings = Load("xl/sharedStrings.xml");
            if (strings != null)
                foreach (XmlNode si in strings.GetElementsByTagName("si", MainNs))
                    sharedStrings.Add(si.InnerText);

            Dictionary<string, string> targets = new Dictionary<string, string>();
            foreach (XmlElement rel in Load("xl/_rels/workbook.xml.rels").GetElementsByTagName("Relationship", "*"))
                targets[rel.GetAttribute("Id")] = rel.GetAttribute("Target");

            Workbook = new ExcelWorkbook();
            foreach (XmlElement sheet in Load("xl/workbook.xml").GetElementsByTagName("sheet", MainNs))
            {
                string target = targets[sheet.GetAttribute("id", RelNs)];
                target = target.StartsWith("/") ? target.Substring(1) : "xl/" + target;
                Workbook.Worksheets.Add(new ExcelWorksheet(sheet.GetAttribute("name"), Load(target), sharedStrings));
            }
        }

        private XmlDocument Load(string path)
        {
            ZipArchiveEntry entry = zip.GetEntry(path);
            if (entry == null)
                return null;
            XmlDocument doc = new XmlDocument();
            using (Stream stream = entry.Open())
                doc.Load(stream);
            return doc;
        }

        public void Dispose()
        {
            zip.Dispose();
        }
    }

    public class ExcelWorkbook
    {
        private readonly ExcelWorksheets worksheets = new ExcelWorksheets();

        public ExcelWorksheets Worksheets { get { return worksheets; } }
    }

    public class ExcelWorksheets
    {
        private readonly List<ExcelWorksheet> sheets = new List<ExcelWorksheet>();

        internal void Add(ExcelWorksheet sheet)
        {
            sheets.Add(sheet);
        }

        // 1-based, as in the workbook's tab order.
        public ExcelWorksheet this[int PositionID]
        {
            get { return sheets[PositionID - 1]; }
        }
    }

    public class ExcelWorksheet
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string Name { get; private set; }
        public XmlDocument WorksheetXml { get; private set; }

        internal ExcelWorksheet(string name, XmlDocument xml, List<string> sharedStrings)
        {
            Name = name;
            WorksheetXml = xml;
            foreach (XmlElement c in xml.GetElementsByTagName("c", ExcelPackage.MainNs))
            {
                string type = c.GetAttribute("t");
                XmlElement v = type == "inlineStr" ? c["is", ExcelPackage.MainNs] : c["v", ExcelPackage.MainNs];
                if (v == null)
                    continue;
                values[c.GetAttribute("r")] = type == "s" ? sharedStrings[int.Parse(v.InnerText)] : v.InnerText;
            }
        }

        // row and col are 1-based; an empty cell has the value string.Empty.
        public ExcelCell Cell(int row, int col)
        {
            string name = string.Empty;
            for (int n = col; n > 0; n = (n - 1) / 26)
                name = (char)('A' + (n - 1) % 26) + name;
            string text;
            return new ExcelCell(values.TryGetValue(name + row, out text) ? text : string.Empty);
        }
    }

    public class ExcelCell
    {
        private readonly string value;

        internal ExcelCell(string value)
        {
            this.value = value;
        }

        // The cell's stored text: a number or a date serial as written in the file.
        public string Value { get { return value; } }
    }
}
