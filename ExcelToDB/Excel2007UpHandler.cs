using System;
using System.IO;
using System.Data;
using System.Xml;
using OfficeOpenXml;

namespace ExcelToDB {
    /// <summary>
    /// For Excel 2007+
    /// 
    /// Excel 2007+ Specific Methods
    /// </summary>
    internal class Excel2007UpHandler : ExcelBaseHandler {

        /// <summary>
        /// Excel 2007+ Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        public Excel2007UpHandler(string FileName, ConnectionString ConnInfo)
            : this(FileName, ConnInfo, true) { }

        /// <summary>
        /// Excel 2007+ Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        public Excel2007UpHandler(string FileName, ConnectionString ConnInfo, bool TrunctTBL)
            : this(FileName, ConnInfo, TrunctTBL, true) { }

        /// <summary>
        /// Excel 2007+ Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        /// <param name="XHeader"></param>
        public Excel2007UpHandler(string FileName, ConnectionString ConnInfo, bool TrunctTBL, bool XHeader)
            : this(FileName, ConnInfo, TrunctTBL, XHeader, -1) { }

        /// <summary>
        /// Excel 2007+ Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        /// <param name="XHeader"></param>
        /// <param name="X_EndRow"></param>
        public Excel2007UpHandler(string FileName, ConnectionString ConnInfo, bool TrunctTBL, bool XHeader, int X_EndRow)
            : this(FileName, ConnInfo, TrunctTBL, XHeader?2:1, X_EndRow) { }

        /// <summary>
        /// Excel 2007+ Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        public Excel2007UpHandler(string FileName, ConnectionString ConnInfo, int X_StartRow)
            : this(FileName, ConnInfo, true, X_StartRow, -1) { }

        /// <summary>
        /// Excel 2007+ Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        /// <param name="X_EndRow"></param>
        public Excel2007UpHandler(string FileName, ConnectionString ConnInfo, int X_StartRow, int X_EndRow)
            : this(FileName, ConnInfo, true, X_StartRow, X_EndRow) { }

        /// <summary>
        /// Excel 2007+ Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        public Excel2007UpHandler(string FileName, ConnectionString ConnInfo, bool TrunctTBL, int X_StartRow, int X_EndRow)
            : base(FileName, ConnInfo, TrunctTBL, X_StartRow, X_EndRow) { }
        
        /// <summary>
        /// 2007+ Specfic Version Of Reading The Excel Document
        /// </summary>
        /// <param name="tblStructure"></param>
        /// <param name="SheetNumIndex"></param>
        /// <returns></returns>
        internal override DataTable SpecificVersion_TableFromExcel(DataTable tblStructure, int SheetNumIndex) {
            try {
                using(ExcelPackage excel = new ExcelPackage(new FileInfo(FileName))) {
                    try {
                        // The Worksheets collection in this library is 1-based, so the 0-based
                        // index gets + 1.
                        OfficeOpenXml.ExcelWorksheet ws = excel.Workbook.Worksheets[(SheetNumIndex + 1)];
                        // Drops the row the schema query brought back, as the 97-2003 reader does.
                        tblStructure.Rows.Clear();
                        // Renaming the template to the sheet name is also what
                        // TablesFromExcelWorksheets relies on to keep table names distinct.
                        tblStructure.TableName = ws.Name;
                        // Computed before the override so that X_EndRow, when set, replaces it
                        // entirely.
                        int lastRow = GetLastRow(ws);
                        int startRow = 1;
                        if(X_EndRow != -1)
                            lastRow = X_EndRow;
                        if(X_StartRow != -1)
                            startRow = X_StartRow;
                        // Both bounds are inclusive 1-based sheet rows. Example: start 2 and end 5
                        // read rows 2, 3, 4 and 5.
                        for(int row = startRow; row < lastRow+1; row++) {
                            DataRow dr = tblStructure.NewRow();
                            // Sheet column n fills DataTable column n-1; only as many sheet
                            // columns as the table has are read.
                            for(int iCol = 1; iCol <= tblStructure.Columns.Count; iCol++) {
                                OfficeOpenXml.ExcelCell Cell = ws.Cell(row, iCol);
                                // Empty cells become DBNull so they insert as SQL NULL.
                                if(Cell.Value == string.Empty) dr[iCol - 1] = DBNull.Value;
                                else {
                                    if(tblStructure.Columns[iCol - 1].DataType == typeof(DateTime)) {
                                        // Date cells hold OLE Automation serial numbers, which
                                        // FromOADate converts; a non-numeric text cell throws
                                        // here.
                                        dr[iCol - 1] = DateTime.FromOADate(Convert.ToDouble(ws.Cell(row, iCol).Value));
                                    } else dr[iCol - 1] = ws.Cell(row, iCol).Value;
                                }
                            }
                            tblStructure.Rows.Add(dr);
                        }
                        ws = null;
                    } catch(Exception exc) {
                        // Rows added before the failure stay in the returned table and still get
                        // inserted.
                        WriteMessage(string.Concat("Error Processing Worksheet \"", tblStructure.TableName, "\""));
                        WriteError(exc);
                    }
                }
            } catch(Exception exc) {
                WriteMessage("Error Processing Excel Document");
                WriteError(exc);
            }
            // Returned even after an error, so callers cannot tell a failure from a result.
            return tblStructure;
        }

        /// <summary>
        /// Get The Last Row of The Excel Worksheet
        /// </summary>
        /// <param name="worksheet"></param>
        /// <returns></returns>
        private int GetLastRow(OfficeOpenXml.ExcelWorksheet worksheet) {
            // The most reliable way to find the last row
            // is to get all the row elements and find the
            // maximum row index
            XmlDocument xmlDocument = worksheet.WorksheetXml;
            // Uses the highest 'r' attribute on row elements, 1-based. If the sheet has no row
            // elements the result is 0, and with the default start of 2 nothing is read.
            XmlNodeList rowNodes = xmlDocument.GetElementsByTagName("row");
            int i = 0;
            foreach(XmlNode node in rowNodes) { // get values of each child
                XmlAttributeCollection attributes = node.Attributes;
                foreach(XmlAttribute attribute in attributes)
                    if(attribute.Name == "r")
                        i = int.Parse(attribute.InnerText) > i ? int.Parse(attribute.InnerText) : i;

            }
            return i;
        }
    }
}
