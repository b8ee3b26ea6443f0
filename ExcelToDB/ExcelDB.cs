using System;
using System.Data;
using ExcelLibrary.SpreadSheet;
using System.IO;

namespace ExcelToDB {
    /// <summary>
    /// handles Excel information , 
    /// and inserts the information 
    /// into the selected database table
    /// </summary>
    public class ExcelDB  {
        /// <summary>
        /// Filter-string form for file dialogs, with extensions separated by ';'.
        /// </summary>
        public static string SupportedFileTypes {
            get { return "*.xls;*.xlsx"; }
        }
        /// <summary>
        /// The handler exposes two unrelated delegate types; subscribers see only these wrappers,
        /// never the underlying handler events.
        /// </summary>
        public delegate void MessageDelegate(ExcInfo_EventArgs args);
        public delegate void ExceptionDelegate(ExcError_EventArgs args);

        public event MessageDelegate MessageEvnt;
        public event ExceptionDelegate ExceptionEvnt;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName">The Excel File To Import Into The Database</param>
        /// <param name="ConnInfo">Database Connection Information</param>
        public ExcelDB(string FileName, ConnectionString ConnInfo)
            : this(FileName, ConnInfo, true) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName">The Excel File To Import Into The Database</param>
        /// <param name="ConnInfo">Database Connection Information</param>
        /// <param name="TrunctTBL">Removes All Records From The Destination Table</param>
        public ExcelDB(string FileName, ConnectionString ConnInfo, bool TrunctTBL)
            : this(FileName, ConnInfo, TrunctTBL, true) { }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName">The Excel File To Import Into The Database</param>
        /// <param name="ConnInfo">Database Connection Information</param>
        /// <param name="TrunctTBL">Removes All Records From The Destination Table</param>
        /// <param name="XHeader">The Excel Worksheet Starting Row, After The Header Rows</param>
        public ExcelDB(string FileName, ConnectionString ConnInfo, bool TrunctTBL, bool XHeader)
            : this(FileName, ConnInfo, TrunctTBL, XHeader, -1) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName">The Excel File To Import Into The Database</param>
        /// <param name="ConnInfo">Database Connection Information</param>
        /// <param name="TrunctTBL">Removes All Records From The Destination Table</param>
        /// <param name="XHeader">The Excel Worksheet Starting Row, After The Header Rows</param>
        /// <param name="X_EndRow">At What Excel Row should the import stop, at -1 means the entire worksheet is imported</param>
        public ExcelDB(string FileName, ConnectionString ConnInfo, bool TrunctTBL, bool XHeader, int X_EndRow)
            : this(FileName, ConnInfo, TrunctTBL, XHeader?2:1, X_EndRow) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName">The Excel File To Import Into The Database</param>
        /// <param name="ConnInfo">Database Connection Information</param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        public ExcelDB(string FileName, ConnectionString ConnInfo, int X_StartRow)
            : this(FileName, ConnInfo, true, X_StartRow, -1) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName">The Excel File To Import Into The Database</param>
        /// <param name="ConnInfo">Database Connection Information</param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        /// <param name="X_EndRow"></param>
        public ExcelDB(string FileName, ConnectionString ConnInfo, int X_StartRow, int X_EndRow)
            : this(FileName, ConnInfo, true, X_StartRow, X_EndRow) { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="FileName">The Excel File To Import Into The Database</param>
        /// <param name="ConnInfo">Database Connection Information</param>
        /// <param name="TrunctTBL">Removes All Records From The Destination Table</param>
        /// <param name="X_StartRow">Steps Into What Row Number To Import From The Excel Document</param>
        public ExcelDB(string FileName, ConnectionString ConnInfo, bool TrunctTBL, int X_StartRow, int X_EndRow) {
            //check to see which handler we will need to use
            switch(Path.GetExtension(FileName).ToLower()) {
                // The extension alone picks the reader, with case ignored; the file contents are
                // not inspected.
                case ".xls":
                    ExcelHandler = new Excel97to2003Handler(FileName, ConnInfo, TrunctTBL, X_StartRow, X_EndRow);
                    break;
                case ".xlsx":
                    ExcelHandler = new Excel2007UpHandler(FileName, ConnInfo, TrunctTBL, X_StartRow, X_EndRow);
                    break;
                default:
                    // Raised in the constructor, before any subscriber can be attached.
                    // ExcelHandler stays null, and ReadExcelIntoDatabase raises the error again.
                    WriteError(new NotSupportedException("This version ExcelToDB only Supports .xls and .xlsx files"));
                    return;
            }
            // Forwarding only the handler's events also covers SQLHandler events, since the
            // handler already re-raises those.
            ExcelHandler.ErrorEvent += new stctMessageHandler.ErrorHandler(Excel_ErrorEvent);
            ExcelHandler.MessageEvent += new stctMessageHandler.MessageHandler(Excel_MessageEvent);
        }

        /// <summary>
        /// for any error thrown from the handlers
        /// this method receives back for handling
        /// and passes on to anyone thats listening
        /// </summary>
        /// <param name="ExcMessage"></param>
        private void Excel_ErrorEvent(Exception ExcMessage) {
            WriteError(ExcMessage);
        }
        /// <summary>
        /// for any messages thrown from the handlers
        /// this method recieves back for handling
        /// and passes on to anyone thats listening
        /// </summary>
        /// <param name="Message"></param>
        private void Excel_MessageEvent(string Message) {
            WriteMessage(Message);
        }
        /// <summary>
        /// Sends Any Messages To Any Listener
        /// </summary>
        /// <param name="Message"></param>
        private void WriteMessage(string Message) {
            onMessage(new ExcInfo_EventArgs(Message));
        }

        /// <summary>
        /// Sends Any Errors To Any Listener
        /// </summary>
        /// <param name="Error"></param>
        private void WriteError(Exception Error) {
            onError(new ExcError_EventArgs(Error));
        }

        /// <summary>
        /// delegates messages to any listeners attached
        /// </summary>
        /// <param name="args">The object to pass, which contains the message and other information about the operation</param>
        internal virtual void onMessage(ExcInfo_EventArgs args) {
            // Events are raised on the calling thread, synchronously.
            if(MessageEvnt != null) MessageEvnt(args);
        }
        /// <summary>
        /// delegates errors to any listeners attached
        /// </summary>
        /// <param name="args"></param>
        internal virtual void onError(ExcError_EventArgs args) {
            if(ExceptionEvnt != null) ExceptionEvnt(args);
        }

        /// <summary>
        /// internal reference to our excel handler
        /// </summary>
        internal ExcelBaseHandler ExcelHandler = null;

        /// <summary>
        /// Executes The Order Of Operations
        /// </summary>
        public void ReadExcelIntoDatabase(int SheetNumber) {
            if(ExcelHandler == null) {
                WriteError(new NotSupportedException("This version ExcelToDB only Supports .xls and .xlsx files"));
                return;
            }
            // The schema query and the worksheet are read before the delete; an error in either
            // leaves the table as it was.
            bool readFailed = false;
            stctMessageHandler.ErrorHandler onReadError = exc => readFailed = true;
            ExcelHandler.ErrorEvent += onReadError;
            DataTable ExcelTable = ExcelHandler.TableFromExcelWorksheet(SheetNumber);
            ExcelHandler.ErrorEvent -= onReadError;
            if(readFailed) return;
            if(ExcelHandler.TrnctTBL) ExcelHandler.sqlHandler.TruncateSQLTable();
            ExcelHandler.sqlHandler.ReadExcelIntoDatabase(ExcelTable);
        }
    }

    /// <summary>
    /// a Interface Used For Excel Methods
    /// </summary>
    internal interface IExcel {
        /// <summary>
        /// Implemented by ExcelBaseHandler; overloads without a structure query the destination
        /// table for one.
        /// </summary>
        DataTable TableFromExcelWorksheet();
        DataTable TableFromExcelWorksheet(int SheetNumIndex);
        DataTable TableFromExcelWorksheet(DataTable tblStructure);
        DataTable TableFromExcelWorksheet(DataTable tblStructure, int SheetNumIndex);
        DataSet TablesFromExcelWorksheets(DataSet dsStructures);
    }
}
