/*
 * Exception carrying a ReceiverExceptionType; every constructor chains to the message-and-type
 * one, defaulting to an empty message and the Unknown type.
 */
using System;

namespace RemoteService.Model
{
    [Serializable]
    public class ReceiverException : Exception
    {
        public ReceiverExceptionType ExceptionType { get; set; }

        public ReceiverException()
            : this("", ReceiverExceptionType.Unknown)
        {
        }

        public ReceiverException(string message)
            : this(message, ReceiverExceptionType.Unknown)
        {
        }

        public ReceiverException(ReceiverExceptionType type)
            : this("", type)
        {
        }

        public ReceiverException(string message, ReceiverExceptionType type)
            : base (message)
        {
            ExceptionType = type;
        }

        public override string Message
        {
            get
            {
                // Appends the type name after a space, so message "timeout" with type Unknown
                // reads "timeout Unknown" and an empty message gives " Unknown".
                return base.Message + " " + ExceptionType.ToString();
            }
        }
    }
}
