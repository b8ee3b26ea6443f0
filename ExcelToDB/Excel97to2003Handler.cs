using System;
using System.Data;
using ExcelLibrary.SpreadSheet;

namespace ExcelToDB {
    /// <summary>
    /// For Excel 97 -> 2003
    /// 
    /// Excel 97 -> 2003 Specific Methods
    /// </summary>
    internal class Excel97to2003Handler : ExcelBaseHandler {

        /// <summary>
        /// Excel 97 -> 2003 Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        public Excel97to2003Handler(string FileName, ConnectionString ConnInfo)
            : this(FileName, ConnInfo, true) { }

        /// <summary>
        /// Excel 97 -> 2003 Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        public Excel97to2003Handler(string FileName, ConnectionString ConnInfo, bool TrunctTBL)
            : this(FileName, ConnInfo, TrunctTBL, true) { }

        /// <summary>
        /// Excel 97 -> 2003 Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        /// <param name="XHeader"></param>
        public Excel97to2003Handler(string FileName, ConnectionString ConnInfo, bool TrunctTBL, bool XHeader)
            : this(FileName, ConnInfo, TrunctTBL, XHeader, -1) { }

        /// <summary>
        /// Excel 97 -> 2003 Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        /// <param name="XHeader"></param>
        /// <param name="X_EndRow"></param>
        public Excel97to2003Handler(string FileName, ConnectionString ConnInfo, bool TrunctTBL, bool XHeader, int X_EndRow)
            : this(FileName, ConnInfo, TrunctTBL, XHeader?2:1, X_EndRow) { }

        /// <summary>
        /// Excel 97 -> 2003 Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        public Excel97to2003Handler(string FileName, ConnectionString ConnInfo, int X_StartRow)
            : this(FileName, ConnInfo, true, X_StartRow, -1) { }

        /// <summary>
        /// Excel 97 -> 2003 Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        /// <param name="X_EndRow"></param>
        public Excel97to2003Handler(string FileName, ConnectionString ConnInfo, int X_StartRow, int X_EndRow)
            : this(FileName, ConnInfo, true, X_StartRow, X_EndRow) { }

        /// <summary>
        /// Excel 97 -> 2003 Handler Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        public Excel97to2003Handler(string FileName, ConnectionString ConnInfo, bool TrunctTBL, int X_StartRow, int X_EndRow)
            : base(FileName, ConnInfo, TrunctTBL, X_StartRow, X_EndRow) { }

        /// <summary>
        /// 97 - 2003 Specfic Version Of Reading The Excel Document
        /// </summary>
        /// <param name="tblStructure"></param>
        /// <param name="SheetNumIndex"></param>
        /// <returns></returns>
        internal override DataTable SpecificVersion_TableFromExcel(DataTable tblStructure, int SheetNumIndex) {
            // A null template, which the schema query returns on failure, gives null instead of
            // throwing.
            if(tblStructure == null) return null;
            // Clears rows left by an earlier call on the same template; AcceptChanges discards
            // their deleted state.
            tblStructure.Rows.Clear();
            tblStructure.AcceptChanges();
            try {
                Workbook wks = Workbook.Open(FileName);
                if(SheetNumIndex < 0) {
                    throw new IndexOutOfRangeException("SheetNumIndex must be Zero [0] or greater");
                }
                // Worksheets here is 0-based, unlike the 2007+ reader, so the index is used as is.
                if(wks.Worksheets.Count - 1 < SheetNumIndex) {
                    throw new IndexOutOfRangeException("SheetNumIndex is greater than total Worksheets");
                }
                try {
                    Worksheet ws = wks.Worksheets[SheetNumIndex];
                    tblStructure.TableName = ws.Name;
                    // LastRowIndex is 0-based, and so is Cells[row, col] in this library.
                    int lastRow = ws.Cells.LastRowIndex;
                    int startRow = 1;
                    // The 1-based settings are shifted down by one. Example: start 2 and end 5
                    // read indexes 1 to 4, the same sheet rows as the 2007+ reader.
                    if(X_EndRow != -1)
                        lastRow = X_EndRow - 1;
                    if(X_StartRow != -1)
                        startRow = X_StartRow - 1;
                    for(int row = startRow; row < lastRow+1; row++) {
                        DataRow dr = tblStructure.NewRow();
                        for(int iCol = 0; iCol < tblStructure.Columns.Count; iCol++) {
                            // Missing cells give null here, where the 2007+ reader tests for an
                            // empty string instead.
                            if(ws.Cells[row, iCol].Value == null) dr[iCol] = DBNull.Value;
                            else {
                                if(tblStructure.Columns[iCol].DataType == typeof(DateTime)) {
                                    dr[iCol] = ws.Cells[row, iCol].DateTimeValue;
                                } else dr[iCol] = ws.Cells[row, iCol].Value;
                            }
                        }
                        tblStructure.Rows.Add(dr);
                    }
                    ws = null;
                    wks = null;
                } catch(Exception exc) {
                    WriteMessage(string.Concat("Error Processing Worksheet \"", tblStructure.TableName, "\""));
                    WriteError(exc);
                }
            } catch(Exception exc) {
                WriteMessage("Error Processing Excel Document");
                WriteError(exc);
            }
            return tblStructure;
        }
    }
}
