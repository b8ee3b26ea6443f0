using System;
using System.Linq;
using System.Text;

namespace ExcelToDB {
    /// <summary>
    /// The Database Connection String To Use
    /// </summary>
    public class ConnectionString {

        /// <summary>
        /// Private alias over the same field as D_Info; both properties read and write one value.
        /// </summary>
        private SvrDbInfo _D_Info {
            get { return this.D_Info_; }
            set { this.D_Info_ = value; }
        }
        private SvrDbInfo D_Info_;
        /// <summary>
        /// Database Information concerning the Connection
        /// </summary>
        public SvrDbInfo D_Info {
            get {
                return _D_Info;
            }
            set {
                _D_Info = value;
            }
        }

        /// <summary>
        /// Specify the Username for the SQL Connection
        /// </summary>
        public string UserName {
            get { return _UserName; }
            set {
                // Setting a login, even to an empty string, switches to SQL authentication
                // permanently; no setter switches back to a trusted connection.
                IsTrusted = false;
                _UserName = value;
            }
        }

        private string _UserName = string.Empty;

        /// <summary>
        /// Specify the Password for the SQL Connection
        /// </summary>
        public string Password {
            get { return _Password; }
            set {
                IsTrusted = false;
                _Password = value;
            }
        }

        private string _Password = string.Empty;

        /// <summary>
        /// Specify the Timeout for the Connection
        /// </summary>
        public int Timeout {
            get { return _Timeout; }
            set { _Timeout = value; }
        }
        /// <summary>
        /// Used both as the connection Timeout and as the command timeout in SQLHandler, in
        /// seconds.
        /// </summary>
        private int _Timeout = 30;

        /// <summary>
        /// Defines the type of authentication for the connection string
        /// </summary>
        public bool TrustedConnection {
            // Read-only; it is true only until a user name or password is supplied.
            get { return IsTrusted; }
        }

        private bool IsTrusted = true;

        /// <summary>
        /// Create Connection String Object
        /// </summary>
        /// <param name="D_Info"></param>
        public ConnectionString(SvrDbInfo D_Info)
            : this(D_Info, 30, string.Empty, string.Empty) { }

        /// <summary>
        /// Create Connection String Object
        /// </summary>
        /// <param name="D_Info"></param>
        public ConnectionString(SvrDbInfo D_Info, int Timeout)
            : this(D_Info, Timeout, string.Empty, string.Empty) { }

        /// <summary>
        /// Create Connection String Object
        /// SQL Connection
        /// </summary>
        /// <param name="D_Info">SVR Information</param>
        /// <param name="Username">SQL UserName</param>
        /// <param name="Password">SQL Password</param>
        public ConnectionString(SvrDbInfo D_Info, int Timeout,string Username, string Password) {
            _D_Info = D_Info;
            _Timeout = Timeout;

            _UserName = Username;
            _Password = Password;

            // Windows authentication is kept only when both login values are empty. A null user
            // name or password also counts as non-empty here, which selects SQL authentication.
            if (this._UserName != string.Empty || this._Password != string.Empty)
                IsTrusted = false;
        }
    
        /// <summary>
        /// Get The Connection String
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Values are appended without escaping, so a ';' inside a name or password changes the
            // parsed keywords. Example output: "Data Source=S; Initial Catalog=D; Integrated
            // Security=SSPI; Timeout=30;".
            StringBuilder sb = new StringBuilder("Data Source=");
            sb.Append(this.D_Info.SVRName);
            sb.Append(";");
            sb.Append(" ");
            sb.Append("Initial Catalog=");
            sb.Append(this.D_Info.DBName);
            sb.Append(";");
            sb.Append(" ");
            if (IsTrusted) {
                sb.Append("Integrated Security=SSPI;");
                sb.Append(" ");
            } else {
                sb.Append("User Id=");
                sb.Append(UserName);
                sb.Append(";");
                sb.Append(" ");
                sb.Append("Password=");
                sb.Append(Password);
                sb.Append(";");
                sb.Append(" ");
            }
            // "Timeout" is the connect timeout in seconds.
            sb.Append("Timeout=");
            sb.Append(Timeout);
            sb.Append(";");
            return sb.ToString();
        }
    }
}
