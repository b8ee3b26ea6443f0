using System;

namespace ExcelToDB {
    /// <summary>
    /// Used to build the Connection String 
    /// </summary>
    public class SvrDbInfo {
        /// <summary>
        /// Name of the SQL Server you would like to use
        /// </summary>
        public string SVRName {
            // Plain holder with no validation; a null or empty name only fails later, when the
            // connection string is used.
            get { return SVRName_; }
            set { SVRName_ = value; }
        }
        private string SVRName_;

        /// <summary>
        /// Name of the SQL database you would like to use
        /// </summary>
        public string DBName {
            get { return DBName_; }
            set { DBName_ = value; }
        }
        private string DBName_;

        /// <summary>
        /// The table name the excel information will be uploaded into
        /// </summary>
        public string TBLName {
            // Used both bracket-quoted in SQL text and raw as the bulk copy destination, so it may
            // carry a schema prefix such as "dbo.Orders".
            get { return TBLName_; }
            set { TBLName_ = value; }
        }
        private string TBLName_;

        /// <summary>
        /// Class Container for the Database Information to be Loaded Into
        /// </summary>
        /// <param name="SVRName">The Servers Name</param>
        /// <param name="DBName">Database Name On Sever</param>
        /// <param name="TBLName">The Table Name The Excel Information Will Be Loaded Into</param>
        public SvrDbInfo(string SVRName, string DBName,string TBLName) {
            // Values are stored as given; nothing is trimmed or checked here.
            this.SVRName = SVRName;
            this.DBName = DBName;
            this.TBLName = TBLName;
        }
    }
}
