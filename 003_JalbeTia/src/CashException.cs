using System;
using System.Runtime.InteropServices;

namespace JalbeTia
{
    /// <summary>
    /// CashException class represent custom exception for class <see cref="EmbeddedCash"/>.
    /// </summary>
    [ProgId("Kelp.Galviren.POSManager.Exception")]
    [Guid("4E9E1F93-6AB6-3F9E-A89F-4898EC61EC0E")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class CashException : Exception
    {
        /// <summary>
        /// The setter accepts and ignores values. This exposes Message as a property through the
        /// dual COM interface while it keeps returning the base message.
        /// </summary>
        new public string Message
        {
            get { return base.Message; }
            set { }
        }

        /// <summary>
        /// Init a new instance of the CashException class.
        /// </summary>
        public CashException() : base()
        {
        }

        /// <summary>
        /// Init a new instance of the CashException class with
        /// a specified error <paramref name="message"/>.
        /// </summary>
        /// <param name="message">message</param>
        internal CashException(string message) : base(message)
        {
        }

        /// <summary>
        /// Init a new instance of the CashException class with a reference
        /// to the <paramref name="innerException"/> that is the cause of
        /// this exception.
        /// </summary>
        /// <param name="innerException">innerException</param>
        internal CashException(Exception innerException) : base(innerException.Message, innerException)
        {
        }

        /// <summary>
        /// Init a new instance of the CashException class with a specified error
        /// <paramref name="message"/> and a reference to the inner
        /// exception <paramref name="innerException"/> that is the cause of 
        /// this exception.
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="innerException">innerException</param>
        internal CashException(string message, Exception innerException) 
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Get the Message of the inner exception, or of this exception if there is none.
        /// </summary>
        public string InnerMessage
        {
            // Only the first level of InnerException is read; deeper nested causes are not
            // reported here.
            get
            {
                // COM clients read this property through the AutoDual interface, so it never
                // returns null: a missing message becomes a fixed placeholder text instead. The
                // inner exception wins over this one, so a wrapped error reports the cause, not
                // the wrapper's text.
                if (InnerException != null)
                    if (InnerException.Message != null)
                        return InnerException.Message;
                    else
                        return @"InnerMessage null";
                else
                    if (Message != null)
                        return Message;
                    else
                        return @"Message null";
                }
        }

        /// <summary>
        /// Get the StackTrace of the inner exception, or of this exception if there is none.
        /// </summary>
        public string InnerStackTrace
        {
            get
            {
                // StackTrace is null until the exception has been thrown, so an instance built but
                // never thrown falls through to the placeholder text rather than handing null to
                // the COM caller.
                if (InnerException != null)
                    if (InnerException.StackTrace != null)
                        return InnerException.StackTrace;
                    else
                        return @"InnerStackTrace null";
                else
                    if (StackTrace != null)
                        return StackTrace;
                    else
                        return @"StackTrace null";
            }
        }

        /// <summary>
        /// Get the Source of the inner exception, or of this exception if there is none.
        /// </summary>
        public string InnerSource
        {
            get
            {
                // Source is filled from the throwing assembly only once the exception is thrown;
                // an unthrown instance without a set Source yields the placeholder, keeping the
                // result non-null for COM.
                if (InnerException != null)
                    if (InnerException.Source != null)
                        return InnerException.Source;
                    else
                        return @"InnerSource null";
                else
                    if (Source != null)
                        return Source;
                    else
                        return @"Source null";
            }
        }
    }
}
