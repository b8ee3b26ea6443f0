using System;

namespace ExcelToDB {
    /// <summary>
    /// This class delegates messages back to the caller
    /// </summary>
    internal class stctMessageHandler {
        /// <summary>
        /// a event handler that passes back a Message to be captured
        /// </summary>
        /// <param name="Message">The message being sent back</param>
        public delegate void MessageHandler(string Message);

        /// <summary>
        /// a event handler that passes back a Exception to be captured
        /// </summary>
        /// <param name="ExcMessage">the exception being delegated back</param>
        public delegate void ErrorHandler(Exception ExcMessage);

        /// <summary>
        /// Backing delegates behind explicit add/remove accessors, so subscribers attach through
        /// the events while WriteMessage and WriteError invoke these fields directly.
        /// </summary>
        private MessageHandler MessageEvent_;
        private ErrorHandler ErrorEvent_;

        //create a Event Trigger for Notification
        public event MessageHandler MessageEvent {
            add { MessageEvent_ += value; }
            remove { MessageEvent_ -= value; }
        }

        //create a Error Trigger for Notification
        public event ErrorHandler ErrorEvent {
            add { ErrorEvent_ += value; }
            remove { ErrorEvent_ -= value; }
        }

        /// <summary>
        /// Any message comming out of this libary
        /// will be passed back to the caller of this class
        /// </summary>
        /// <param name="Message"></param>
        internal void WriteMessage(string Message) {
            // With no subscriber the message is dropped silently; nothing is thrown.
            if(MessageEvent_ != null) MessageEvent_(Message);
        }

        /// <summary>
        /// any error comming out of this class
        /// will be sent back to the caller of this class
        /// </summary>
        /// <param name="Exc"></param>
        internal void WriteError(Exception Exc) {
            // With no subscriber the exception is dropped, so callers that skip ErrorEvent never
            // learn of a failure.
            if(ErrorEvent_ != null) ErrorEvent_(Exc);
        }
    }
}
