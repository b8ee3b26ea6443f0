using System;
using System.Data;

namespace ExcelToDB {
    /// <summary>
    /// Shared row range, truncate flag and SQL access; subclasses supply only the format-specific
    /// sheet reading.
    /// </summary>
    internal abstract class ExcelBaseHandler : stctMessageHandler, IExcel {
        /// <summary>
        /// Steps Into Row Start Of Excel Worksheet
        /// </summary>
        public int X_StartRow {
            get { return _X_StartRow; }
            set { _X_StartRow = value; }
        }
        /// <summary>
        /// Row numbers are 1-based, as on the sheet. -1 is treated as unset by the readers; the
        /// default 2 skips one header row.
        /// </summary>
        private int _X_StartRow = 2;
        /// <summary>
        /// Steps Into Row End Of Excel Worksheet
        /// </summary>
        public int X_EndRow {
            get { return _X_EndRow; }
            set { _X_EndRow = value; }
        }
        /// <summary>
        /// -1 means read to the last used row of the sheet.
        /// </summary>
        private int _X_EndRow = -1;

        public string FileName {
            get { return FileName_; }
            set { FileName_ = value; }
        }
        private string FileName_;

        public bool TrnctTBL {
            get { return TrnctTBL_; }
            set { TrnctTBL_ = value; }
        }
        private bool TrnctTBL_;

        /// <summary>
        /// internal reference so that database specific methods
        /// can be called.
        /// </summary>
        internal SQLHandler sqlHandler = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="ConnInfo"></param>
        /// <param name="TrunctTBL"></param>
        /// <param name="X_StartRow"></param>
        /// <param name="X_EndRow"></param>
        public ExcelBaseHandler(string FileName, ConnectionString ConnInfo, bool TrunctTBL, int X_StartRow, int X_EndRow) {
            sqlHandler = new SQLHandler(ConnInfo);
            this.FileName = FileName;
            this.TrnctTBL = TrunctTBL;
            this.X_StartRow = X_StartRow;
            this.X_EndRow = X_EndRow;

            // Re-raises the SQL handler's messages and errors through this object, so one
            // subscription on the handler sees both.
            sqlHandler.MessageEvent += new MessageHandler(sqlHandler_MessageEvent);
            sqlHandler.ErrorEvent += new ErrorHandler(sqlHandler_ErrorEvent);
        }

        private void sqlHandler_ErrorEvent(Exception ExcMessage) {
            WriteError(ExcMessage);
        }

        private void sqlHandler_MessageEvent(string Message) {
            WriteMessage(Message);
        }

        /// <summary>
        /// Will Read The Worksheet That is First In Order.
        /// Opens Connection To SQL,Selects top record,
        /// compares the data types and sizes from sql -> excel
        /// 
        /// then returns the excel worksheet into the created data table
        /// </summary>
        /// <returns>First Excel Worksheet created in .NET Datatable</returns>
        public DataTable TableFromExcelWorksheet() {
            // Without a table structure this reads sheet 0. If the schema query fails, null is
            // passed on to the reader.
            return TableFromExcelWorksheet(this.sqlHandler.SQL_Get_TableStructure());
        }
        /// <summary>
        /// Will Read The Worksheet That is specified by
        /// the SheetNumIndex. (starts at Worksheet 0)
        /// 
        /// opens the connection to SQL, Selects top record, compares the
        /// data types and sizes from sql -> excel
        /// 
        /// then returns the excel worksheet into the created data table
        /// </summary>
        /// <param name="SheetNumIndex">integer value of the Excel Worksheet number</param>
        /// <returns>The created data table from the excel worksheet index</returns>
        public DataTable TableFromExcelWorksheet(int SheetNumIndex) {
            return TableFromExcelWorksheet(this.sqlHandler.SQL_Get_TableStructure(), SheetNumIndex);
        }
        /// <summary>
        /// Will Read The Worksheet That is First In Order.
        /// compares the data types
        /// and sizes from tblStructure -> excel
        /// 
        /// then returns the excel worksheet into the created data table
        /// </summary>
        /// <param name="tblStructure">The Available Table Information Needed To Load Information into the To Be Exported DataTable</param>
        /// <returns>The created data table from the excel worksheet index</returns>
        public DataTable TableFromExcelWorksheet(DataTable tblStructure) {
            return TableFromExcelWorksheet(tblStructure, 0);
        }
        /// <summary>
        /// Will Read The Worksheet That is specified by
        /// the SheetNumIndex. (starts at Worksheet 0)
        /// 
        /// compares the data types
        /// and sizes from tblStructure -> excel
        /// 
        /// then returns the excel worksheet into the created data table
        /// </summary>
        /// <param name="tblStructure">The Available Table Information Needed To Load Information into the To Be Exported DataTable</param>
        /// <param name="SheetNumIndex">integer value of the Excel Worksheet number</param>
        /// <returns>The created data table from the excel worksheet index</returns>
        public DataTable TableFromExcelWorksheet(DataTable tblStructure, int SheetNumIndex) {
            return SpecificVersion_TableFromExcel(tblStructure, SheetNumIndex);
        }

        /// <summary>
        /// Reads The Excel Document
        /// </summary>
        /// <param name="dsStructures">Already acquired SQL Table Structures, for how the excel information will be loaded into the database</param>
        /// <returns></returns>
        public DataSet TablesFromExcelWorksheets(DataSet dsStructures) {
            DataSet ExcDataSet = new DataSet();
            for(int i = 0; i < dsStructures.Tables.Count; i++) {
                // The structure at position i is paired with worksheet i. Any non-null result is
                // added, including tables filled only partly after an error.
                // A copy is read into, since a table still in dsStructures cannot join ExcDataSet.
                DataTable tblTemp = TableFromExcelWorksheet(dsStructures.Tables[i].Copy(),i);
                // DataSet.Add throws if two sheets share a name.
                if(tblTemp != null) ExcDataSet.Tables.Add(tblTemp);
            }
            return ExcDataSet;
        }

        /// <summary>
        /// This Method should be overwritten in inheritter class
        /// to allow for xls and xlsx specific Methods
        /// </summary>
        /// <param name="tblStructure"></param>
        /// <param name="SheetNumIndex"></param>
        /// <returns></returns>
        internal abstract DataTable SpecificVersion_TableFromExcel(DataTable tblStructure, int SheetNumIndex);

        /// <summary>
        /// Inserts excel tables into database
        /// </summary>
        /// <param name="Table">Already loaded .NET Data Table</param>
        public virtual void ReadExcelIntoDatabase(DataTable ExcelTable) {
            // Delete must come first so the new rows are not removed as well.
            if(TrnctTBL) sqlHandler.TruncateSQLTable();
            sqlHandler.ReadExcelIntoDatabase(ExcelTable);
        }
    }
}
