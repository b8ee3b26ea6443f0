using System;
using System.Linq;

namespace ExcelToDB {
    /// <summary>
    /// The exception that was raised from within the
    /// Excel to DataBase framework
    /// </summary>
    public class ExcError_EventArgs {
        /// <summary>
        /// Read-only; the exception is fixed when the args object is created.
        /// </summary>
        public Exception Error {
            get { return _Error; }
        }
        private Exception _Error = null;

        /// <summary>
        /// signals framework raised a exception
        /// </summary>
        /// <param name="Error">The exception that was caught to notify the Caller</param>
        public ExcError_EventArgs(Exception Error) {
            _Error = Error;
        }

        public override string ToString() {
            // Throws NullReferenceException if the args were built with a null exception.
            return Error.Message;
        }
    }
}
