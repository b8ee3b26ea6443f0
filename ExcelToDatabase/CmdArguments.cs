/*
 * Carries the switch values parsed by Program.ProcessArguments as plain properties over private
 * fields. The validation methods and the import paths then read them, and the class holds no logic
 * beyond the defaults set in its constructor.
 */
namespace ExcelToDatabase
{
    public class CmdArguments
    {
        private bool _help;
        private string _SVRName;
        private string _DBName;
        private string _TBLName;
        private string _FileName;
        /// <summary>
        /// Only null selects the connection without credentials in ReadSingleFileToDatabase; any
        /// string given, even a blank one, is passed on together with Password.
        /// </summary>
        private string _USRName;
        private string _Password;
        private bool _XHeader;
        private bool _TrnctTBL;
        /// <summary>
        /// -1 marks a bound as not given. XStartEndRowValid skips its range checks when either
        /// bound is -1, and the import treats any start below 1 as unset.
        /// </summary>
        private int _X_StartRow;
        private int _X_EndRow;
        /// <summary>
        /// Set when an XStartRow or XEndRow value fails Convert.ToInt32, so that XStartEndRowValid
        /// rejects the run without printing a second error.
        /// </summary>
        private bool _X_RowNotNumeric;
        private string _XMLFile;

        public bool Help
        {
            get { return _help; }
            set { _help = value; }
        }

        public string SVRName
        {
            get { return _SVRName; }
            set { _SVRName = value; }
        }

        public string DBName
        {
            get { return _DBName; }
            set { _DBName = value; }
        }

        public string TBLName
        {
            get { return _TBLName; }
            set { _TBLName = value; }
        }

        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; }
        }

        public string USRName
        {
            get { return _USRName; }
            set { _USRName = value; }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public bool XHeader
        {
            get { return _XHeader; }
            set { _XHeader = value; }
        }

        public bool TrnctTBL
        {
            get { return _TrnctTBL; }
            set { _TrnctTBL = value; }
        }

        public int X_StartRow
        {
            get { return _X_StartRow; }
            set { _X_StartRow = value; }
        }

        public int X_EndRow
        {
            get { return _X_EndRow; }
            set { _X_EndRow = value; }
        }

        public bool X_RowNotNumeric
        {
            get { return _X_RowNotNumeric; }
            set { _X_RowNotNumeric = value; }
        }

        public string XMLFile
        {
            get { return _XMLFile; }
            set { _XMLFile = value; }
        }

        public CmdArguments()
        {
            _XHeader = true;
            _TrnctTBL = true;
            _X_StartRow = -1;
            _X_EndRow = -1;
        }
    }
}
