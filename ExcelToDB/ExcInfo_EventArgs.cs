using System;

namespace ExcelToDB {
    /// <summary>
    /// Notification Containing Execution Status
    /// </summary>
    public class ExcInfo_EventArgs : EventArgs {
        /// <summary>
        /// Read-only; an empty string unless the constructor received something else.
        /// </summary>
        public string Message {
            get { return _Message; }
        }
        private string _Message = string.Empty;

        /// <summary>
        /// Create an ExcInfo_EventArgs Object
        /// </summary>
        /// <param name="Message">The Message To Return To The User</param>
        public ExcInfo_EventArgs(string Message) {
            // A null message is kept as null, so ToString can return null.
            _Message = Message;
        }

        public override string ToString() {
            return Message;
        }
    }
}
