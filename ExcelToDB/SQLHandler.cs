/*
 * Handles the SQL Server side of an import: it reads the destination table's columns, deletes the
 * table's rows, and bulk copies a filled DataTable into it. Each method builds its own
 * SqlConnection from the ConnectionString text and closes it in finally, so no connection is
 * shared between calls. Failures are caught and sent out through WriteError instead of being
 * thrown. In ExcelDB the structure is read and filled from a worksheet before the delete and the
 * copy run.
 */
using System;
using System.Linq;
using System.Data;

namespace ExcelToDB {
    /// <summary>
    /// Handlers SQL
    /// Database Specific Methods
    /// </summary>
    internal class SQLHandler : stctMessageHandler {
        public ConnectionString ConnInfo {
            get { return this.ConnInfo_; }
            set { this.ConnInfo_ = value; }
        }
        private ConnectionString ConnInfo_;

        /// <summary>
        /// Database Specific Methods
        /// </summary>
        /// <param name="ConnInfo"></param>
        public SQLHandler(ConnectionString ConnInfo) {
            this.ConnInfo = ConnInfo;
        }

        /// <summary>
        /// Splits a dotted name and brackets each part, doubling any ']' so it stays inside its
        /// brackets; for example "dbo.My]Tbl" becomes "[dbo].[My]]Tbl]".
        /// </summary>
        public static string GetSQLTableName(string TableName) {
            // A name holding any '[' is taken as already bracketed and returned unchanged.
            if(TableName.Contains('[')) return TableName;
            string rslt = string.Empty;
            string[] parts = TableName.Split('.');
            for(int i = 0; i < parts.Length; i++) {
                rslt += "[" + parts[i].Replace("]", "]]") + "]";
                if(i != parts.Length - 1) rslt += ".";
            }
            return rslt;
        }
        /// <summary>
        /// Gets the Table Structure For The Specified Table
        /// In SQL
        /// </summary>
        /// <returns>The SQL Table Meta Information</returns>
        public DataTable SQL_Get_TableStructure() {
            System.Data.SqlClient.SqlConnection sqlConn = new System.Data.SqlClient.SqlConnection(ConnInfo.ToString());
            System.Data.SqlClient.SqlDataAdapter sqlAdapter = new System.Data.SqlClient.SqlDataAdapter("",sqlConn);

            // TOP (1) returns at most one row; the DataTable's columns and types come from the
            // result, and the worksheet readers clear any returned row before filling.
            sqlAdapter.SelectCommand.CommandText = "SELECT TOP (1) * FROM " + GetSQLTableName(ConnInfo.D_Info.TBLName);
            sqlAdapter.SelectCommand.CommandTimeout = ConnInfo.Timeout;
            DataSet dSet = new DataSet();
            try {
                WriteMessage(string.Concat("Retrieving Table Information from Table \"", ConnInfo.D_Info.TBLName, "\""));
                WriteMessage(string.Concat("Connecting to Server: \"", ConnInfo.D_Info.SVRName, "\""));
                WriteMessage(string.Concat("Logging into Database: \"", ConnInfo.D_Info.DBName, "\""));
                WriteMessage(string.Concat("Using: \"", this.ConnInfo.TrustedConnection ? "Trusted Connection" : "SQL Login", "\""));
                // On a trusted connection the reported user is the Windows account running this
                // process, not UserName.
                WriteMessage(string.Concat("User: " + (this.ConnInfo.TrustedConnection ? System.Environment.UserDomainName + "\\" + System.Environment.UserName : this.ConnInfo.UserName)));
                sqlConn.Open();
                sqlAdapter.Fill(dSet);
            } catch(Exception exc) {
                WriteError(exc);
            } finally {
                // Close runs whether Open or Fill succeeded or threw.
                if(sqlConn != null) sqlConn.Close();
            }
            // A failed open or query leaves dSet without tables, so after WriteError the result is
            // null.
            if(dSet.Tables.Count > 0) {
                WriteMessage("Successfully retrieved table information");
                return dSet.Tables[0];
            } else {
                WriteMessage("No Table information was retrieved");
                return null;
            }
        }
    
        /// <summary>
        /// truncates the specified table
        /// </summary>
        public void TruncateSQLTable() {
            System.Data.SqlClient.SqlConnection sqlConn = new System.Data.SqlClient.SqlConnection(ConnInfo.ToString());
            // Removes every row in one DELETE statement, limited by the same Timeout as the
            // connection.
            System.Data.SqlClient.SqlCommand sqlComm = new System.Data.SqlClient.SqlCommand("DELETE FROM " + GetSQLTableName(ConnInfo.D_Info.TBLName),sqlConn);
            sqlComm.CommandTimeout = ConnInfo.Timeout;
            try {
                WriteMessage(string.Concat("Deleting Previous Information From Table \"", ConnInfo.D_Info.TBLName, "\""));
                sqlConn.Open();
                sqlComm.ExecuteNonQuery();
            } catch(Exception exc) {
                WriteMessage(string.Concat("Error deleting Previous Information From Table \"", ConnInfo.D_Info.TBLName, "\""));
                WriteError(exc);
            } finally {
                if(sqlConn != null) sqlConn.Close();
            }
        }

        /// <summary>
        /// Inserts excel tables into database
        /// </summary>
        /// <param name="Table">Already loaded .NET Data Table</param>
        public void ReadExcelIntoDatabase(DataTable Table) {
            if(this.ConnInfo == null) {
                WriteError(new NullReferenceException("ConnectionString is null, where instance of the object was required"));
                return;
            }
            // A null ConnInfo is caught above, because ToString here would otherwise throw before
            // the try block.
            System.Data.SqlClient.SqlConnection sqlConn = new System.Data.SqlClient.SqlConnection(ConnInfo.ToString());
            System.Data.SqlClient.SqlBulkCopy BulkInsert = null;
            try {
                WriteMessage("Processing Information from the Excel Document");
                sqlConn.Open();
                BulkInsert = new System.Data.SqlClient.SqlBulkCopy(sqlConn);
                // TBLName is used as given, without GetSQLTableName. SqlBulkCopy maps columns by
                // position by default, which matches the column order from the SELECT * structure.
                BulkInsert.DestinationTableName = this.ConnInfo.D_Info.TBLName;
                BulkInsert.WriteToServer(RowsFromCollection(Table.Rows));
                BulkInsert.Close();
                // The count is the rows held in the DataTable, reported only after WriteToServer
                // returns.
                WriteMessage(string.Concat("Successfully Processed [", Table.Rows.Count, "] Rows"));
            } catch(Exception exc) {
                WriteError(exc);
            } finally {
                // This covers the path where WriteToServer threw before the Close inside the try.
                if(BulkInsert != null) BulkInsert.Close();
                if(sqlConn != null) sqlConn.Close();
            }
        }

        /// <summary>
        /// Returns a Array of DataRows From a Datarow collection
        /// </summary>
        /// <param name="Collection"></param>
        /// <returns></returns>
        private DataRow[] RowsFromCollection(DataRowCollection Collection) {
            // Copies the rows into an array so that the DataRow[] overload of WriteToServer can
            // take them.
            DataRow[] DRA = new DataRow[Collection.Count];
            for(int i = 0; i < Collection.Count; i++)
                DRA[i] = Collection[i];
            return DRA;
        }
    }
}
